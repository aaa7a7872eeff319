// Stand-in for the device library's firmware versions of a device, one entry per firmware
// destination; the stand-in device has its main destination only.
namespace Branelor.Usb
{
    public class DriverVersionNet
    {
        private readonly string version;

        internal DriverVersionNet(string version)
        {
            this.version = version;
        }

        public uint GetNumEntries() => 1;

        public string GetDestinationName(uint index) => CFirmwareDestinationNet.FIRMWARE_DESTINATION_DL.ToString();

        public string GetVersionString(uint index) => version;

        public string GetVersionString(CFirmwareDestinationNet destination) =>
            destination == CFirmwareDestinationNet.FIRMWARE_DESTINATION_DL ? version : string.Empty;
    }
}

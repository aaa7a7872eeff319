// Stand-in for the device library's entry of the USB device list (the device side, not rebuilt):
// describes one device found on the bus.
namespace Branelor.Usb
{
    public class CBranelorUsbListEntryNet
    {
        internal CBranelorUsbListEntryNet(NamedDevice device)
        {
            Device = device;
            DeviceId = new CUsbDeviceIdNet(device);
        }

        public CUsbDeviceIdNet DeviceId { get; }

        public string DeviceName => Device.DeviceName;

        public string Manufacturer => Device.Manufacturer;

        public string Product => Device.Product;

        public string SerialNumber => Device.SerialNumber;

        public string HwVersion => Device.HwVersion;

        internal NamedDevice Device { get; }
    }
}

// Stand-in for the device library's channel group selection of an MEA device (the device side,
// not rebuilt): the stand-in lists no groups.
namespace Branelor.Usb
{
    public class CDacqGroupChannelSelectionNet
    {
        private readonly CBranelorUsbNet device;

        public CDacqGroupChannelSelectionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public CDeviceGroupChannelInfoNet[] GetDeviceGroupChannelInfos(uint virtualDevice)
        {
            device.CheckConnected();
            return new CDeviceGroupChannelInfoNet[0];
        }
    }
}

// Stand-in for the device library's channel group selection of the W2100 (the device side, not
// rebuilt): the selection is taken and not kept, and the stand-in lists no groups.
namespace Branelor.Usb
{
    using System.Collections.Generic;

    public class CW2100DacqGroupChannelSelectionNet
    {
        private readonly CBranelorUsbNet device;

        public CW2100DacqGroupChannelSelectionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public void EnableChannelsInGroup(W2100DacqGroupChannelEnumNet group, List<bool> enable) => device.CheckConnected();

        public CDeviceGroupChannelInfoW2100Net[] GetDeviceGroupChannelInfos(uint virtualDevice)
        {
            device.CheckConnected();
            return new CDeviceGroupChannelInfoW2100Net[0];
        }
    }
}

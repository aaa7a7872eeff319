// Stand-in for the device library's channel group selection of the signal collector unit (the
// device side, not rebuilt): with no headstage attached every group is empty.
namespace Branelor.Usb
{
    using System.Collections.Generic;

    public class CSCUDacqGroupChannelSelectionNet
    {
        private readonly CBranelorUsbNet device;

        public CSCUDacqGroupChannelSelectionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public uint GetGroupNumberOfChannels(SCUDacqGroupChannelEnumNet group, uint instance)
        {
            device.CheckConnected();
            return 0;
        }

        public void EnableChannelsInGroup(SCUDacqGroupChannelEnumNet group, List<bool> enable, uint virtualDevice) => device.CheckConnected();

        public CDeviceGroupChannelInfoSCUNet[] GetDeviceGroupChannelInfos(uint virtualDevice)
        {
            device.CheckConnected();
            return new CDeviceGroupChannelInfoSCUNet[0];
        }
    }
}

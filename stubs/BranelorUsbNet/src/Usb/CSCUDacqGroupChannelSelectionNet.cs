// Stand-in for the device library's channel group selection of the signal collector unit (the
// device side, not rebuilt): the electrode group n (CHANNELS_NCK = 0 on) counts the electrodes of
// the headstage on connector n, and enabling channels in the impedance group of type A, B, C or F
// (internal or external) makes the unit deliver the headstage of connector 0, 1, 2 or 3; other
// selections are taken and not kept.
namespace Branelor.Usb
{
    using System.Collections.Generic;
    using System.Linq;

    public class CSCUDacqGroupChannelSelectionNet
    {
        private readonly CBranelorUsbNet device;

        public CSCUDacqGroupChannelSelectionNet(CBranelorUsbNet device)
        {
            this.device = device;
        }

        public uint GetGroupNumberOfChannels(SCUDacqGroupChannelEnumNet group, uint instance)
        {
            return (uint)device.CheckConnected().ScuHeadstages.Where(headstage => headstage.Connector == (uint)group).Sum(headstage => headstage.AnalogChannels);
        }

        public void EnableChannelsInGroup(SCUDacqGroupChannelEnumNet group, List<bool> enable, uint virtualDevice)
        {
            HashSet<uint> enabled = device.CheckConnected().ScuConnectorsEnabled;
            if (group >= SCUDacqGroupChannelEnumNet.Group_TypeA_Int_Impedance && group <= SCUDacqGroupChannelEnumNet.Group_TypeF_Ext_Impedance)
            {
                uint connector = (uint)(group - SCUDacqGroupChannelEnumNet.Group_TypeA_Int_Impedance) % 4;
                if (enable.Contains(true))
                {
                    enabled.Add(connector);
                }
                else
                {
                    enabled.Remove(connector);
                }
            }
        }

        public CDeviceGroupChannelInfoSCUNet[] GetDeviceGroupChannelInfos(uint virtualDevice)
        {
            device.CheckConnected();
            return new CDeviceGroupChannelInfoSCUNet[0];
        }
    }
}

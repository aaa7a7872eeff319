/*
 * Builds the per-headstage channel lists of a multi-linear layout. Every serial gets a list. Only
 * serials that pass the ME2100 headstage serial check get channelsPerHs channels, with hardware
 * IDs laid out in fixed blocks that start at offset.
 */
using System.Collections.Generic;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition
    {
        private partial class DacqChannelStateMapHelper
        {
            /// <summary>
            /// 创建MultiLinearLayoutInfo
            /// </summary>
            private void CreateMultiLinearLayoutInfo(MultiLinearLayoutInfo multiLinearForSidebands, List<string> headStageSerials, int offset, string channelName, int channelsPerHs)
            {
                for(int i = 0; i < headStageSerials.Count; i++)
                {
                    // The list is registered before the serial check, so a serial that fails the
                    // check still appears in the layout with an empty channel list.
                    multiLinearForSidebands.MultiLinear.Add(headStageSerials[i], new List<MultiLinearLayoutInfo.MultiLinearChannel>());

                    if (!Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(headStageSerials[i]))
                    {
                        // Index i still advances for a skipped serial, so later headstages keep
                        // their block position and a gap of channelsPerHs IDs is left.
                        continue;
                    }

                    for (int j = 0; j < channelsPerHs; j++)
                    {
                        MultiLinearLayoutInfo.MultiLinearChannel previewLinearChannel = new MultiLinearLayoutInfo.MultiLinearChannel();

                        // Each headstage owns a block of channelsPerHs IDs. For example, offset
                        // 32, channelsPerHs 16, i 1, j 3 gives 32 + 16 + 3 = 51.
                        previewLinearChannel.HwID = offset + i * channelsPerHs + j;
                        previewLinearChannel.Offset = offset;
                        // The suffix is the index within the headstage, so the same names, such as
                        // "name 0", repeat on every headstage.
                        previewLinearChannel.ChannelName = string.Format("{0} {1}", channelName, j);
                        multiLinearForSidebands.MultiLinear[headStageSerials[i]].Add(previewLinearChannel);
                    }
                }
            }
        }
    }
}

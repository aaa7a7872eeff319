using System.Collections.Generic;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;

namespace BranelorUserControls
{
    /// <summary>
    /// The electrode selection shown by a <see cref="MultiwellLayout"/>: the MEA, the selected array
    /// and the state of each electrode button, keyed by hardware ID.
    /// </summary>
    public class MultiwellLayoutSettings
    {
        public MultiwellLayoutSettings()
        {
            MeaButtonStates = new Dictionary<int, ButtonPanelItem>();
        }

        public string MeaID { get; set; }

        public int SelecteArrayRow { get; set; }

        public int SelecteArrayColumn { get; set; }

        public int SelectedArrayIndex { get; set; }

        public string Title { get; set; }

        public Dictionary<int, ButtonPanelItem> MeaButtonStates { get; set; }

        public Dictionary<int, ButtonPanelItem> GetMeaButtonStates()
        {
            return MeaButtonStates;
        }

        /// <summary>
        /// Makes a button for every electrode of the layout. Channels that the state map holds and
        /// does not select start not selected; all others start in <paramref name="defaultState"/>.
        /// </summary>
        public void InitButtonStates(MeaLayout layout, ChannelStateMap stateMap, ButtonPanelItem.EnMeaButtonState defaultState)
        {
            MeaButtonStates = new Dictionary<int, ButtonPanelItem>();
            for (int arrayIndex = 0; arrayIndex < layout.GetNumberOfArrays(); arrayIndex++)
            {
                foreach (int hardwareID in layout.GetHardwareIDsForArray(arrayIndex))
                {
                    var state = defaultState;
                    if (stateMap != null && stateMap.ChannelIDs.TryGetValue(hardwareID, out var channelState) && channelState != ChannelStateMap.EnChannelState.Selected)
                    {
                        state = ButtonPanelItem.EnMeaButtonState.NotSelected;
                    }

                    MeaButtonStates[hardwareID] = new ButtonPanelItem(hardwareID, layout.GetElectrodeFromHardwareID(hardwareID)?.Name, state);
                }
            }
        }
    }
}

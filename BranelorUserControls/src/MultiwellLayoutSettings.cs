using System;
using System.Collections.Generic;
using System.Linq;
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
        public string MeaID { get; set; }

        public int SelecteArrayRow { get; set; }

        public int SelecteArrayColumn { get; set; }

        public int SelectedArrayIndex { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Null while no states are kept, which tells the acquisition to make them.
        /// </summary>
        public Dictionary<int, ButtonPanelItem> MeaButtonStates { get; set; }

        public Dictionary<int, ButtonPanelItem> GetMeaButtonStates()
        {
            return MeaButtonStates ?? (MeaButtonStates = new Dictionary<int, ButtonPanelItem>());
        }

        /// <summary>
        /// Makes a button for every electrode of the layout. Channels that the state map holds and
        /// does not select start not selected; all others start in <paramref name="defaultState"/>.
        /// </summary>
        public void InitButtonStates(MeaLayout layout, ChannelStateMap stateMap = null, ButtonPanelItem.EnMeaButtonState defaultState = ButtonPanelItem.EnMeaButtonState.Selected)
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

                    MeaButtonStates[hardwareID] = new ButtonPanelItem(hardwareID, layout.GetElectrodeFromHardwareID(hardwareID)?.Name, state)
                    {
                        ElectrodeID = layout.GetElectrodeIDForArray(arrayIndex, hardwareID),
                        MultiwellArrayIndex = arrayIndex,
                        ArrayIndex = arrayIndex
                    };
                }
            }
        }
    
        /// <summary>
        /// Sets the state of the button of electrode <paramref name="electrodeID"/> of array
        /// <paramref name="arrayIndex"/>.
        /// </summary>
        public void SetMeaButtonState(int arrayIndex, int electrodeID, ButtonPanelItem.EnMeaButtonState buttonState)
        {
            foreach (ButtonPanelItem button in GetMeaButtonStates().Values.Where(b => b.MultiwellArrayIndex == arrayIndex && b.ElectrodeID == electrodeID))
            {
                button.ButtonState = buttonState;
            }
        }

        /// <summary>
        /// Sets the button of the electrode selected or not, as the channel state says.
        /// </summary>
        public void SetMeaButtonState(int arrayIndex, int electrodeID, ChannelStateMap.EnChannelState channelState)
        {
            SetMeaButtonState(arrayIndex, electrodeID, channelState == ChannelStateMap.EnChannelState.Selected
                ? ButtonPanelItem.EnMeaButtonState.Selected
                : ButtonPanelItem.EnMeaButtonState.NotSelected);
        }

        /// <summary>
        /// The button states of the electrodes of an array, by electrode ID; null if the states
        /// cannot be read.
        /// </summary>
        public Dictionary<int, MeaButtonStateInfo> GetMeaButtonElectrodeIDStatesForArrayCatchException(int arrayIndex)
        {
            try
            {
                return GetMeaButtonStates().Values.Where(b => b.MultiwellArrayIndex == arrayIndex)
                    .ToDictionary(b => b.ElectrodeID, b => new MeaButtonStateInfo(b.ElectrodeID, b.ButtonState));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}

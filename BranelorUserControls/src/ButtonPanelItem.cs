using WpfTools.MVVM;

namespace BranelorUserControls
{
    /// <summary>
    /// One electrode button of a button panel: the hardware ID of its channel, its label and its
    /// state.
    /// </summary>
    public class ButtonPanelItem : ViewModelBase
    {
        /// <summary>
        /// The state of an electrode button. The acquisition casts the state of an electrode's
        /// channel (<c>ChannelStateMap.EnChannelState</c>) to it, so the values line up: None,
        /// Default, Selected, Deselected, Reference and Disabled are Unused, Enabled, Selected,
        /// NotSelected, Pressed and Unselectable.
        /// </summary>
        public enum EnMeaButtonState
        {
            Unused,
            Enabled,
            Selected,
            NotSelected,
            StimActive = 5,
            SelectedBlack,
            Pressed,
            Unselectable
        }

        private EnMeaButtonState buttonState;
        private EnMeaButtonState stateBeforeClick;
        private bool buttonClickSucceeded = true;

        public ButtonPanelItem()
        {
        }

        public ButtonPanelItem(int hardwareID, string label, EnMeaButtonState buttonState)
        {
            HardwareID = hardwareID;
            Label = label;
            this.buttonState = buttonState;
        }

        public int HardwareID { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// The electrode of the button: its ID, the array (well) of the multiwell MEA it belongs
        /// to, that array's index in the displayed arrays, and the serial number of its headstage.
        /// </summary>
        public int ElectrodeID { get; set; }

        public int MultiwellArrayIndex { get; set; }

        public int ArrayIndex { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// False when the channel could not take the state the user clicked; the button then
        /// returns to its state before the click.
        /// </summary>
        [YAXLib.YAXDontSerialize]
        public bool ButtonClickSucceeded
        {
            get => buttonClickSucceeded;
            set
            {
                buttonClickSucceeded = value;
                if (!value)
                {
                    ButtonState = stateBeforeClick;
                }
            }
        }

        /// <summary>
        /// The user clicked the button and so set it to <paramref name="newState"/>.
        /// </summary>
        public void Click(EnMeaButtonState newState)
        {
            stateBeforeClick = ButtonState;
            buttonClickSucceeded = true;
            ButtonState = newState;
        }

        public EnMeaButtonState ButtonState
        {
            get => buttonState;
            set
            {
                buttonState = value;
                OnChanged();
            }
        }
    }
}

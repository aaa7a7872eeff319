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
        /// The state of an electrode button.
        /// </summary>
        public enum EnMeaButtonState
        {
            NotSelected,
            Selected,
            Enabled,
            Unselectable
        }

        private EnMeaButtonState buttonState;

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

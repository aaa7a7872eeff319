namespace BranelorUserControls
{
    /// <summary>
    /// Tells that the button of a channel changed its state: the channel's hardware ID and the new
    /// state of its button.
    /// </summary>
    public class ButtonChangedEventArgs
    {
        public ButtonChangedEventArgs(int hardwareID, ButtonPanelItem.EnMeaButtonState buttonState)
        {
            HardwareID = hardwareID;
            HardwareIDWithoutOffset = hardwareID;
            ButtonState = buttonState;
        }

        /// <summary>
        /// The button of a channel of a headstage: its hardware ID in the whole device and within
        /// the headstage, and the headstage's serial number.
        /// </summary>
        public ButtonChangedEventArgs(int hardwareID, int hardwareIDWithoutOffset, string serialNumber, ButtonPanelItem.EnMeaButtonState buttonState)
            : this(hardwareID, buttonState)
        {
            HardwareIDWithoutOffset = hardwareIDWithoutOffset;
            SerialNumber = serialNumber;
        }

        public int HardwareID { get; }

        public int HardwareIDWithoutOffset { get; }

        public string SerialNumber { get; }

        public ButtonPanelItem.EnMeaButtonState ButtonState { get; }

        /// <summary>
        /// Whether the channel could take the new state; the handler clears it if not, and the
        /// button then returns to its former state.
        /// </summary>
        public bool StateChangeSucceeded { get; set; } = true;
    }
}

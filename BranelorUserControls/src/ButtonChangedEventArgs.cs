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
            ButtonState = buttonState;
        }

        public int HardwareID { get; }

        public ButtonPanelItem.EnMeaButtonState ButtonState { get; }
    }
}

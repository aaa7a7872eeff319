namespace BranelorUserControls.BitmaskButtonPanel
{
    /// <summary>
    /// Tells that the button of a bit got a new state (a <see cref="BitMaskButtonState"/> value).
    /// </summary>
    public class BitMaskButtonPanelChangedEventArgs
    {
        public BitMaskButtonPanelChangedEventArgs(int buttonIndex, int buttonState)
        {
            ButtonIndex = buttonIndex;
            ButtonState = buttonState;
        }

        public int ButtonIndex { get; }

        public int ButtonState { get; }
    }
}

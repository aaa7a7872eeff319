namespace BranelorUserControls
{
    /// <summary>
    /// The state of the button of one electrode of an array, as the layout settings keep it.
    /// </summary>
    public class MeaButtonStateInfo
    {
        public MeaButtonStateInfo(int electrodeID, ButtonPanelItem.EnMeaButtonState buttonState)
        {
            ElectrodeID = electrodeID;
            ButtonState = buttonState;
        }

        public int ElectrodeID { get; }

        public ButtonPanelItem.EnMeaButtonState ButtonState { get; set; }
    }
}

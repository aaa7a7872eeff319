namespace BranelorUserControls.BitmaskButtonPanel
{
    /// <summary>
    /// What the button of one bit asks for: the bit is not looked at, its rise (ENTER) or its fall
    /// (SUPPRESS) is an event. A bit's state is kept as the number of its value.
    /// </summary>
    public enum BitMaskButtonState
    {
        IGNORE = 0,
        ENTER = 1,
        SUPPRESS = 2
    }
}

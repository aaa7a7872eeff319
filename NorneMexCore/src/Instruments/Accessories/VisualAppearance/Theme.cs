namespace NorneMex.Core.Instruments.Accessories.VisualAppearance
{
    /// <summary>
    /// The color themes of the program's windows.
    /// </summary>
    public enum Theme
    {
        Standard,
        StandardDark,
        RedLight,
        BlueTheme,
    }
}

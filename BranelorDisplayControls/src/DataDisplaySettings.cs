namespace BranelorDisplayControls
{
    /// <summary>
    /// The settings of a raw data display, kept with the instrument's settings.
    /// </summary>
    public class DataDisplaySettings
    {
    }
}

namespace BranelorDisplayControls
{
    /// <summary>
    /// The settings of the data acquisition's display, kept with the instrument's settings.
    /// </summary>
    public class DaqDisplaySettings
    {
    }
}

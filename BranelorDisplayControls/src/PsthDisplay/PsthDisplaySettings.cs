namespace BranelorDisplayControls.PsthDisplay
{
    /// <summary>
    /// The settings of the PSTH display, kept with the PSTH instrument's settings.
    /// </summary>
    public class PsthDisplaySettings
    {
    }
}

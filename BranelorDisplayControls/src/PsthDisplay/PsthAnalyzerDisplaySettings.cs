namespace BranelorDisplayControls.PsthDisplay
{
    /// <summary>
    /// The settings of the PSTH analyzer display, kept with the PSTH analyzer's settings.
    /// </summary>
    public class PsthAnalyzerDisplaySettings
    {
    }
}

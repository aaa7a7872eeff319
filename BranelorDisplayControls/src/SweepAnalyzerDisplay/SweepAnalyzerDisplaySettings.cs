namespace BranelorDisplayControls.SweepAnalyzerDisplay
{
    /// <summary>
    /// The settings of the sweep analyzer's sweep display, kept with its settings.
    /// </summary>
    public class SweepAnalyzerDisplaySettings
    {
    }
}

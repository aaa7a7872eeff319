namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// The settings of the burst display, kept with the burst analyzer's settings.
    /// </summary>
    public class BurstAnalyzerDisplaySettings
    {
    }
}

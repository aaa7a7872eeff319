namespace BranelorDisplayControls.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// The settings of the burst parameter display, kept with the burst analyzer's settings.
    /// </summary>
    public class BurstAnalyzerParameterDisplaySettings
    {
    }
}

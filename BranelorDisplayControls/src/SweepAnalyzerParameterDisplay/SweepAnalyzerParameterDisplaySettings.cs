namespace BranelorDisplayControls.SweepAnalyzerParameterDisplay
{
    /// <summary>
    /// The settings of the sweep parameter display, kept with the sweep analyzer's settings.
    /// </summary>
    public class SweepAnalyzerParameterDisplaySettings
    {
    }
}

namespace BranelorDisplayControls.SpikeAnalyzerDisplay
{
    /// <summary>
    /// The settings of a spike analyzer display, kept with the spike analyzer's settings.
    /// </summary>
    public class SpikeAnalyzerDisplaySettings
    {
    }
}

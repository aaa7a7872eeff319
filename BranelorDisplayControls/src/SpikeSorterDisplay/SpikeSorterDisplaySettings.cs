namespace BranelorDisplayControls.SpikeSorterDisplay
{
    /// <summary>
    /// The settings of the spike sorter's displays, kept with the spike sorter's settings.
    /// </summary>
    public class SpikeSorterDisplaySettings : AnalyzerOverviewZoomDisplaySettings
    {
    }
}

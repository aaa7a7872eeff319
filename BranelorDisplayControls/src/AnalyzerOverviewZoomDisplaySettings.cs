using ExampleUserControls.Utilities;

namespace BranelorDisplayControls
{
    /// <summary>
    /// The ranges of an overview and zoom display: the time range of a trace and the voltage range.
    /// </summary>
    public class AnalyzerOverviewZoomDisplaySettings
    {
        public AnalyzerOverviewZoomDisplaySettings()
        {
            TimeRangeInterval = new TimeRangeInterval { ActualValueInMicroSeconds = 1000000 };
            VoltageResolutionInterval = new VoltageResolutionInterval();
        }

        public TimeRangeInterval TimeRangeInterval { get; set; }

        public VoltageResolutionInterval VoltageResolutionInterval { get; set; }
    }
}

namespace BranelorDisplayControls.FilterDisplay
{
    /// <summary>
    /// The settings of the filter display: the time range of its overview.
    /// </summary>
    public class FilterDisplaySettings
    {
        public FilterDisplaySettings()
        {
            OverviewDisplayTimeResolutionInterval = new TimeRangeInterval { ActualValueInMicroSeconds = 1000000 };
        }

        public TimeRangeInterval OverviewDisplayTimeResolutionInterval { get; set; }
    }
}

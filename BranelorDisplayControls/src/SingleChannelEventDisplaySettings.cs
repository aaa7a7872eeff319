namespace BranelorDisplayControls
{
    /// <summary>
    /// The settings of a single channel event display: the time range it shows.
    /// </summary>
    public class SingleChannelEventDisplaySettings
    {
        public const long DefaultTimeRangeInMicroSeconds = 10000000;

        public SingleChannelEventDisplaySettings()
        {
            TimeRangeInMicroSeconds = DefaultTimeRangeInMicroSeconds;
        }

        public long TimeRangeInMicroSeconds { get; set; }
    }
}

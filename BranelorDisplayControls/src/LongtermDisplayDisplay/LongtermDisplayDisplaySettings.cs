namespace BranelorDisplayControls.LongtermDisplayDisplay
{
    /// <summary>
    /// The settings of the long-term display: the time range it shows.
    /// </summary>
    public class LongtermDisplayDisplaySettings
    {
        public const long DefaultTimeRangeInMicroSeconds = 60000000;

        public LongtermDisplayDisplaySettings()
        {
            SetDefaultValuesIfNull();
        }

        public TimeRangeInterval TimeRangeInterval { get; set; }

        /// <summary>
        /// Gives settings that were read without a value their default.
        /// </summary>
        public void SetDefaultValuesIfNull()
        {
            if (TimeRangeInterval == null)
            {
                TimeRangeInterval = new TimeRangeInterval { ActualValueInMicroSeconds = DefaultTimeRangeInMicroSeconds };
            }
        }
    }
}

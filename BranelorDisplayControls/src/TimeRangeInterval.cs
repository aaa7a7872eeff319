namespace BranelorDisplayControls
{
    /// <summary>
    /// The time range a display shows, and the longest range it offers (0: no limit).
    /// </summary>
    public class TimeRangeInterval
    {
        public long ActualValueInMicroSeconds { get; set; }

        public int MaxSecondsLimit { get; set; }
    }
}

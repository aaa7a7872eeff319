namespace BranelorDisplayControls
{
    /// <summary>
    /// The time range a display shows.
    /// </summary>
    public class TimeRangeInterval
    {
        public long ActualValueInMicroSeconds { get; set; }
    }
}

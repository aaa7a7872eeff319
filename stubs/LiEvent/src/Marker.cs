// Stand-in for the LiEvent library's marker (see Events.cs).
namespace LiEvent
{
    /// <summary>
    /// One occurrence of a named event
    /// </summary>
    public class Marker
    {
        private readonly Events events;

        internal Marker(Events events, string name, long startTime, long duration)
        {
            this.events = events;
            Name = name;
            StartTime = startTime;
            Duration = duration;
        }

        public string Name { get; }
        public long StartTime { get; }
        public long Duration { get; }

        /// <summary>
        /// The start time on the clock of Events.CorrectionDuration
        /// </summary>
        public long StartTimeScaled => events.Scale(StartTime);

        /// <summary>
        /// The duration on the clock of Events.CorrectionDuration
        /// </summary>
        public long DurationScaled => events.Scale(Duration);
    }
}

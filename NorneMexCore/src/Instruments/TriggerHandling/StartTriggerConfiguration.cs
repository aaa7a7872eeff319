using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// What starts the work of an instrument, such as a recorder: nothing (by hand), a timer, an
    /// event of an event stream or a TTL signal.
    /// </summary>
    public class StartTriggerConfiguration
    {
        public StartTriggerConfiguration()
        {
            TriggerMode = EnTriggerMode.NONE;
            EventEntityIDStart = -1;
        }

        public EnTriggerMode TriggerMode { get; set; }

        /// <summary>
        /// For a timer start, the time from the start of data processing, in nanoseconds.
        /// </summary>
        public long StartTime { get; set; }

        public StreamID EventStreamIDStart { get; set; }

        public int EventEntityIDStart { get; set; }

        public EnTriggerMode GetTriggerMode()
        {
            return TriggerMode;
        }
    }
}

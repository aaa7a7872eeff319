using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// What stops the work of an instrument, such as a recorder: nothing (by hand), a timer, an
    /// event of an event stream or a TTL signal.
    /// </summary>
    public class StopTriggerConfiguration
    {
        public StopTriggerConfiguration()
        {
            TriggerMode = EnTriggerMode.NONE;
            EventEntityIDStop = -1;
        }

        public EnTriggerMode TriggerMode { get; set; }

        /// <summary>
        /// For a timer or TTL stop, the time from the start, in nanoseconds.
        /// </summary>
        public long StopTime { get; set; }

        public StreamID EventStreamIDStop { get; set; }

        public int EventEntityIDStop { get; set; }

        public EnTriggerMode GetTriggerMode()
        {
            return TriggerMode;
        }
    }
}

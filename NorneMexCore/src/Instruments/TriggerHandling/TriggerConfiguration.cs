using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Which events trigger an instrument and what interval each trigger gives: the event stream
    /// and entity of the start (and stop) events, the trigger type and the times before and after
    /// a trigger that belong to its interval.
    /// </summary>
    public class TriggerConfiguration
    {
        public TriggerConfiguration()
        {
            Name = string.Empty;
            EventEntityIDStart = -1;
            EventEntityIDStop = -1;
            TriggerMode = EnTriggerMode.Timer;
        }

        public TriggerConfiguration(string name, EnTriggerType triggerType, StreamID eventStreamIDStart, StreamID eventStreamIDStop, long postTriggerTimeMilliSec, int preTriggerTimeMilliSec)
            : this()
        {
            Name = name;
            TriggerType = triggerType;
            EventStreamIDStart = eventStreamIDStart;
            EventStreamIDStop = eventStreamIDStop;
            PostTriggerTimeMilliSec = postTriggerTimeMilliSec;
            PreTriggerTimeMilliSec = preTriggerTimeMilliSec;
        }

        public string Name { get; set; }

        public EnTriggerType TriggerType { get; set; }

        /// <summary>
        /// How the triggers are taken: with Timer they come as timestamped events that are matched
        /// against the progress of the data; with Event they come from an event stream; NONE: none.
        /// </summary>
        public EnTriggerMode TriggerMode { get; set; }

        public StreamID EventStreamIDStart { get; set; }

        /// <summary>
        /// The event (entity) of the start stream that triggers; -1 for every event.
        /// </summary>
        public int EventEntityIDStart { get; set; }

        public StreamID EventStreamIDStop { get; set; }

        public int EventEntityIDStop { get; set; }

        /// <summary>
        /// The description of the events of the start stream, null if unknown.
        /// </summary>
        public InfoStreamEvent InfoEventStart { get; set; }

        public int PreTriggerTimeMilliSec { get; set; }

        public long PostTriggerTimeMilliSec { get; set; }

        public TriggerConfiguration Copy()
        {
            return (TriggerConfiguration)MemberwiseClone();
        }

        /// <summary>
        /// Takes over every setting of <paramref name="other"/>.
        /// </summary>
        public void Copy(TriggerConfiguration other)
        {
            Name = other.Name;
            TriggerType = other.TriggerType;
            TriggerMode = other.TriggerMode;
            EventStreamIDStart = other.EventStreamIDStart;
            EventEntityIDStart = other.EventEntityIDStart;
            EventStreamIDStop = other.EventStreamIDStop;
            EventEntityIDStop = other.EventEntityIDStop;
            InfoEventStart = other.InfoEventStart;
            PreTriggerTimeMilliSec = other.PreTriggerTimeMilliSec;
            PostTriggerTimeMilliSec = other.PostTriggerTimeMilliSec;
        }

        public EnTriggerMode GetTriggerMode()
        {
            return TriggerMode;
        }

        /// <summary>
        /// Whether the event <paramref name="eventID"/> of the stream <paramref name="streamID"/> is a start trigger.
        /// </summary>
        public bool IsStartTrigger(StreamID streamID, int eventID)
        {
            return EventStreamIDStart != null && EventStreamIDStart.Equals(streamID) && (EventEntityIDStart == -1 || EventEntityIDStart == eventID);
        }

        /// <summary>
        /// Whether the event <paramref name="eventID"/> of the stream <paramref name="streamID"/> is a stop trigger.
        /// </summary>
        public bool IsStopTrigger(StreamID streamID, int eventID)
        {
            return EventStreamIDStop != null && EventStreamIDStop.Equals(streamID) && (EventEntityIDStop == -1 || EventEntityIDStop == eventID);
        }

        public override string ToString()
        {
            return Name + " (" + TriggerType + ", " + TriggerMode + ", pre " + PreTriggerTimeMilliSec + " ms, post " + PostTriggerTimeMilliSec + " ms)";
        }
    }
}

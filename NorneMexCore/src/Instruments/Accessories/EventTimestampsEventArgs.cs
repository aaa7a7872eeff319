/*
 * Carries a single event downstream. GetEndTimestamp is not overridden, so the start and end
 * timestamps are both the event's TimeStamp.
 */
using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// An event of an event stream.
    /// </summary>
    public class EventTimestampsEventArgs : DataEventArgs
    {
        public EventTimestampsEventArgs(StreamID streamID, DataEvent<int> dataEvent)
            : base(streamID)
        {
            Event = dataEvent;
        }

        public DataEvent<int> Event { get; private set; }

        public override long GetTimestamp()
        {
            return Event.TimeStamp;
        }
    }
}

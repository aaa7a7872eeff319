using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// A trigger event; the instruments that wait for triggers turn it into a TriggerEventArgs.
    /// </summary>
    public class TriggerTimestampsEventArgs : DataEventArgs
    {
        public TriggerTimestampsEventArgs(StreamID streamID, DataEvent<int> dataEvent)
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

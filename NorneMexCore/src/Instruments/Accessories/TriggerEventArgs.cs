using System;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// A trigger that reached an instrument: when, from which stream, which event, and the Guid
    /// that the event's info carried.
    /// </summary>
    public class TriggerEventArgs : EventArgs
    {
        public TriggerEventArgs(long timestamp, StreamID streamID, int eventID, Guid? guidFromEventInfo)
        {
            Timestamp = timestamp;
            StreamID = streamID;
            EventID = eventID;
            GuidFromEventInfo = guidFromEventInfo;
        }

        public long Timestamp { get; private set; }

        public StreamID StreamID { get; private set; }

        public int EventID { get; private set; }

        public Guid? GuidFromEventInfo { get; private set; }
    }
}

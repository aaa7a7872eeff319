using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Marks the end of a stream: no more data follows on it.
    /// </summary>
    public class StopPacketEventsArgs : DataEventArgs
    {
        public StopPacketEventsArgs(StreamID streamID, long timestamp)
            : base(streamID)
        {
            Timestamp = timestamp;
        }

        /// <summary>
        /// The timestamp up to which the stream delivered data.
        /// </summary>
        public long Timestamp { get; private set; }

        public override long GetTimestamp()
        {
            return Timestamp;
        }
    }
}

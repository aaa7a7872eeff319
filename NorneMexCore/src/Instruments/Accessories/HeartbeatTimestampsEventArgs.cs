/*
 * Carries one heartbeat timestamp downstream, queued by its From value. GetEndTimestamp is not
 * overridden, so the end timestamp is From as well.
 */
using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// The heartbeat timestamps found in a time range.
    /// </summary>
    public class HeartbeatTimestampsEventArgs : DataEventArgs
    {
        public HeartbeatTimestampsEventArgs(StreamID streamID, DataTimeStamp timestamp)
            : base(streamID)
        {
            Timestamp = timestamp;
        }

        public DataTimeStamp Timestamp { get; private set; }

        public override long GetTimestamp()
        {
            return Timestamp.From;
        }
    }
}

/*
 * Wraps a stream's time range, given as a DataTimeStamp, in a data event: GetTimestamp reports
 * where the range starts (From) and GetEndTimestamp reports where it ends (To).
 */
using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// The spike timestamps found in a time range.
    /// </summary>
    public class SpikeTimestampsEventArgs : DataEventArgs
    {
        public SpikeTimestampsEventArgs(StreamID streamID, DataTimeStamp timestamp)
            : base(streamID)
        {
            Timestamp = timestamp;
        }

        public DataTimeStamp Timestamp { get; private set; }

        public override long GetTimestamp()
        {
            return Timestamp.From;
        }

        /// <summary>
        /// Overridden so that the event reports the end of its range as well as its start.
        /// </summary>
        public override long GetEndTimestamp()
        {
            return Timestamp.To;
        }
    }
}

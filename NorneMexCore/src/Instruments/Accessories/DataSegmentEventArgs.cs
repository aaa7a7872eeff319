using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// A data segment (a cutout around an event) of one channel.
    /// </summary>
    public class DataSegmentEventArgs : DataEventArgs
    {
        public DataSegmentEventArgs(StreamID streamID, DataSegment<int> segment)
            : base(streamID)
        {
            Segment = segment;
        }

        public DataSegment<int> Segment { get; private set; }

        public override long GetTimestamp()
        {
            return Segment.TimeStamp;
        }
    }
}

/*
 * Carries one averaged result downstream and gives the average's From and To as the packet's start
 * and end, so the packet is queued by the span it covers.
 */
using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// An average of sweeps of one channel.
    /// </summary>
    public class DataAverageEventArgs : DataEventArgs
    {
        public DataAverageEventArgs(StreamID streamID, DataAverage<int> average)
            : base(streamID)
        {
            Average = average;
        }

        public DataAverage<int> Average { get; private set; }

        public override long GetTimestamp()
        {
            return Average.From;
        }

        public override long GetEndTimestamp()
        {
            return Average.To;
        }
    }
}

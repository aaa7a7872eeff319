/*
 * Wraps a raw multichannel packet so that it can travel between ports.
 */
using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// A packet of sampled data of several channels.
    /// </summary>
    public class DataPacketEventArgs : DataEventArgs
    {
        public DataPacketEventArgs(StreamID streamID, RawDataPacket<int> dataPacket)
            : base(streamID)
        {
            DataPacket = dataPacket;
        }

        public RawDataPacket<int> DataPacket { get; private set; }

        public override long GetTimestamp()
        {
            return DataPacket.From;
        }

        /// <summary>
        /// The end comes from the packet's own To, so a packet spanning time has an end later than
        /// its start.
        /// </summary>
        public override long GetEndTimestamp()
        {
            return DataPacket.To;
        }
    }
}

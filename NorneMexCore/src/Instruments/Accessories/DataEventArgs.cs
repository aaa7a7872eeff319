using System;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Base of the packets that flow from a data out port to the connected in ports: the stream
    /// they belong to and the timestamp by which they are queued.
    /// </summary>
    public abstract class DataEventArgs : EventArgs
    {
        protected DataEventArgs(StreamID streamID)
        {
            StreamID = streamID;
        }

        public StreamID StreamID { get; protected set; }

        /// <summary>
        /// The timestamp of the first data in the packet, in microseconds.
        /// </summary>
        public abstract long GetTimestamp();

        /// <summary>
        /// The timestamp up to which the packet holds data, in microseconds; for a packet of one
        /// point in time its timestamp.
        /// </summary>
        public virtual long GetEndTimestamp()
        {
            return GetTimestamp();
        }
    }
}

using System;

namespace NorneMex.Core.Streams
{
    /// <summary>
    /// Tells that a stream delivered all its data up to a timestamp.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(long timestampTo, StreamID streamID)
        {
            TimestampTo = timestampTo;
            StreamID = streamID;
        }

        /// <summary>
        /// The timestamp, in microseconds, up to which the stream is complete.
        /// </summary>
        public long TimestampTo { get; private set; }

        public StreamID StreamID { get; private set; }
    }
}

using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

namespace CommonInstruments
{
    /// <summary>
    /// The progress of the streams an analyzer receives, queued behind the packets sent before it:
    /// when the analyzer takes it from its queue, it has handled all data up to the progress.
    /// </summary>
    public class ProgressPacketEventArgs : DataEventArgs
    {
        public ProgressPacketEventArgs(StreamID streamID, long progress)
            : base(streamID)
        {
            Progress = progress;
        }

        /// <summary>
        /// The time, in µs, up to which the streams are complete.
        /// </summary>
        public long Progress { get; }

        public override long GetTimestamp()
        {
            return Progress;
        }
    }
}

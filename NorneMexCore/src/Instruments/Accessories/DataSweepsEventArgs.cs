/*
 * Carries the sweeps found in a time range, keyed by channel number, and reports that range as its
 * start and end timestamps.
 */
using System.Collections.Generic;
using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// The sweeps (data segments) of several channels found in a time range, by channel.
    /// </summary>
    public class DataSweepsEventArgs : DataEventArgs
    {
        /// <summary>
        /// The range is passed in rather than taken from the sweeps, so an empty dictionary still
        /// reports the requested From and To.
        /// </summary>
        public DataSweepsEventArgs(StreamID streamID, long from, long to, Dictionary<int, List<DataSegment<int>>> sweeps)
            : base(streamID)
        {
            From = from;
            To = to;
            Sweeps = sweeps;
        }

        public long From { get; private set; }

        public long To { get; private set; }

        public Dictionary<int, List<DataSegment<int>>> Sweeps { get; private set; }

        public override long GetTimestamp()
        {
            return From;
        }

        public override long GetEndTimestamp()
        {
            return To;
        }
    }
}

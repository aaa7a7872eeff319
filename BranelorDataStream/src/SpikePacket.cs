using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// combined DataSpikes (identical resolution and timestamp ex. list length per channel is identical!)
    /// </summary>
    public class SpikePacket
    {
        /// <summary>
        /// stream guid
        /// </summary>
        public Guid Stream { get; private set; }
        /// <summary>
        /// start of element (ms)
        /// </summary>
        public long From { get; private set; }
        /// <summary>
        /// end of element (ms)
        /// </summary>
        public long To { get; private set; }
        /// <summary>
        /// ChannelID, (Timestamp (dt, dv))
        /// </summary>
        public Dictionary<int, List<DataSpike>> Spikes { get; private set; }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="stream">stream guid</param>
        /// <param name="from">start of element (ms)</param>
        /// <param name="to">end of element (ms)</param>
        /// <param name="spikes">ChannelID, (Timestamp (dt, dv))</param>
        public SpikePacket(Guid stream, long from, long to, Dictionary<int, List<DataSpike>> spikes)
        {
            this.Stream = stream;
            this.From = from;
            this.To = to;
            // The dictionary is stored as passed in, not copied, so later changes the caller makes
            // to it or its lists show up in this packet. The summary expects every channel list to
            // have the same length.
            this.Spikes = spikes;
        }
    }
}

using System.Collections.Generic;

namespace Branelor.NeuroTools
{
    /// <summary>
    /// A point in time at which the set of bursting channels changes, with the channels that burst
    /// from then on.
    /// </summary>
    public class ChannelBurstActivity
    {
        public ChannelBurstActivity(long timestamp, List<int> burstingChannels)
        {
            Timestamp = timestamp;
            BurstingChannels = burstingChannels;
        }

        public long Timestamp { get; }

        public List<int> BurstingChannels { get; }
    }
}

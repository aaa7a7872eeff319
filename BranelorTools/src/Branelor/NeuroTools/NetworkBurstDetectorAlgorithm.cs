using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.NeuroTools
{
    /// <summary>
    /// Finds network bursts among the bursts of the channels of one array: the channel bursts that
    /// overlap in time form a group, and a group is a network burst when at least
    /// MinSimultaneousChannels channels burst at the same time in it and at least MinChannelsActive
    /// channels take part. A group is decided once the time has passed its end by
    /// MaxSpikeBurstDecisionDelay, the time after which no channel burst can still be reported for it.
    /// Times are in µs.
    /// </summary>
    public class NetworkBurstDetectorAlgorithm
    {
        /// <summary>
        /// Which spikes a network burst counts: all spikes of the array in its time, or only those of
        /// the channels while they burst; and the spikes of which source: the unsorted units, the
        /// signal or the sorted units.
        /// </summary>
        public enum enSpikeCountMode
        {
            TotalSpikeCount,
            BurstSpikeCount,
            UnsortedUnits,
            Signal,
            SortedUnits
        }

        public class NetworkBurstEventArgs : EventArgs
        {
            public NetworkBurstEventArgs(Burst networkBurst)
            {
                NetworkBurst = networkBurst;
            }

            public Burst NetworkBurst { get; }
        }

        /// <summary>
        /// Asks for the number of spikes from <see cref="From"/> to <see cref="To"/>; the answer, with
        /// the number of channels, goes to <see cref="SetSpikeCountCallback"/>.
        /// </summary>
        public class SpikeCountRequestEventArgs : EventArgs
        {
            public SpikeCountRequestEventArgs(long from, long to, List<ChannelBurstActivity> participating, Action<int, int> setSpikeCountCallback)
            {
                From = from;
                To = to;
                Participating = participating;
                SetSpikeCountCallback = setSpikeCountCallback;
            }

            public long From { get; }

            public long To { get; }

            public List<ChannelBurstActivity> Participating { get; }

            public Action<int, int> SetSpikeCountCallback { get; }
        }

        private readonly int id;
        private readonly List<(int channel, Burst burst)> bursts = new List<(int channel, Burst burst)>();

        public NetworkBurstDetectorAlgorithm(int id)
        {
            this.id = id;
            PendingActivity = new List<ChannelBurstActivity>();
        }

        public int MinChannelsActive { get; set; }

        public int MinSimultaneousChannels { get; set; }

        public enSpikeCountMode SpikeCountMode { get; set; }

        public long MaxSpikeBurstDecisionDelay { get; set; }

        /// <summary>
        /// The times at which the bursting channels change among the channel bursts not decided yet.
        /// </summary>
        public List<ChannelBurstActivity> PendingActivity { get; private set; }

        public event EventHandler<SpikeCountRequestEventArgs> EvtRequestSpikeCount;

        public event EventHandler<NetworkBurstEventArgs> EvtNetworkBurstDetected;

        public void Reset()
        {
            bursts.Clear();
            PendingActivity = new List<ChannelBurstActivity>();
        }

        public void AddBursts(Dictionary<int, List<Burst>> channelBursts)
        {
            foreach (var channel in channelBursts.OrderBy(c => c.Key))
            {
                foreach (var burst in channel.Value)
                {
                    bursts.Add((channel.Key, burst));
                }
            }

            PendingActivity = GetActivity(bursts);
        }

        /// <summary>
        /// Decides the groups that ended MaxSpikeBurstDecisionDelay before <paramref name="timeStamp"/>
        /// and returns the network bursts among them.
        /// </summary>
        public List<Burst> SetCurrentTimestamp(long timeStamp)
        {
            return Decide(timeStamp - MaxSpikeBurstDecisionDelay);
        }

        /// <summary>
        /// Decides every group.
        /// </summary>
        public void Flush()
        {
            Decide(long.MaxValue);
        }

        private List<Burst> Decide(long horizon)
        {
            var found = new List<Burst>();
            foreach (var group in GetGroups())
            {
                long end = group.Max(b => b.burst.Timestamp + b.burst.Duration);
                if (end >= horizon)
                {
                    continue;
                }

                foreach (var item in group)
                {
                    bursts.Remove(item);
                }

                var activity = GetActivity(group);
                int mostSimultaneous = activity.Max(a => a.BurstingChannels.Count);
                int channels = group.Select(b => b.channel).Distinct().Count();
                if (mostSimultaneous < MinSimultaneousChannels || channels < MinChannelsActive)
                {
                    continue;
                }

                long start = activity[0].Timestamp;
                int spikeCount = 0;
                int numberOfChannels = 1;
                EvtRequestSpikeCount?.Invoke(this, new SpikeCountRequestEventArgs(start, end, activity, (spikes, channelCount) =>
                {
                    spikeCount = spikes;
                    numberOfChannels = channelCount;
                }));
                // The rate is given per channel of the array.
                var networkBurst = new Burst(id, start, end - start, spikeCount, spikeCount * 1e6 / (end - start) / Math.Max(1, numberOfChannels));
                found.Add(networkBurst);
                EvtNetworkBurstDetected?.Invoke(this, new NetworkBurstEventArgs(networkBurst));
            }

            PendingActivity = GetActivity(bursts);
            return found;
        }

        /// <summary>
        /// The channel bursts in groups of bursts that overlap in time, earliest first.
        /// </summary>
        private List<List<(int channel, Burst burst)>> GetGroups()
        {
            var groups = new List<List<(int channel, Burst burst)>>();
            long groupEnd = long.MinValue;
            foreach (var item in bursts.OrderBy(b => b.burst.Timestamp).ThenBy(b => b.channel))
            {
                if (groups.Count == 0 || item.burst.Timestamp > groupEnd)
                {
                    groups.Add(new List<(int channel, Burst burst)>());
                    groupEnd = long.MinValue;
                }

                groups[groups.Count - 1].Add(item);
                groupEnd = Math.Max(groupEnd, item.burst.Timestamp + item.burst.Duration);
            }

            return groups;
        }

        /// <summary>
        /// The times at which a burst of <paramref name="items"/> begins or ends, each with the
        /// channels bursting from then on; the last entry has none.
        /// </summary>
        private static List<ChannelBurstActivity> GetActivity(IEnumerable<(int channel, Burst burst)> items)
        {
            var list = items.ToList();
            var times = list.Select(b => b.burst.Timestamp)
                .Concat(list.Select(b => b.burst.Timestamp + b.burst.Duration))
                .Distinct().OrderBy(t => t);
            var activity = new List<ChannelBurstActivity>();
            foreach (long t in times)
            {
                var channels = list.Where(b => b.burst.Timestamp <= t && t < b.burst.Timestamp + b.burst.Duration)
                    .Select(b => b.channel).Distinct().OrderBy(c => c).ToList();
                activity.Add(new ChannelBurstActivity(t, channels));
            }

            return activity;
        }
    }
}

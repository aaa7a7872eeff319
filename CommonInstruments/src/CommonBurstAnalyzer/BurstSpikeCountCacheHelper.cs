/*
 * Keeps per-channel lists of raw spike timestamps and counts spikes across a sequence of channel
 * burst activity entries. AddTimestamps appends each batch to its channel's list, creating the
 * list on first use. UpdateSpikeCountsForPendingActivity drops cached spikes older than the first
 * pending activity, and Reset empties the cache. GetSpikeCount walks the activity entries
 * pairwise. It sums per-channel counts from the base class's list-based GetSpikeCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.NeuroTools;
using DataStream = Branelor.DataStream;

namespace CommonInstruments.CommonBurstAnalyzer
{
    internal class BurstSpikeCountCacheHelper : BaseSpikeCountHelper
    {
        private Dictionary<int, List<long>> spikeCache = new Dictionary<int, List<long>>();

        public override void UpdateEndCount()
        {
        }

        public override void UpdateSpikeCountsForPendingActivity(List<ChannelBurstActivity> pending)
        {
            if (pending.Count <= 0)
            {
                return;
            }

            foreach (var channel in spikeCache.Keys)
            {
                // Example: cache [10, 20, 30] with first pending timestamp 25 gives i = 1,
                // removing 10 and 20 and keeping 30. With no earlier timestamp, i is -1 and the
                // list is left alone.
                int i = spikeCache[channel].FindLastIndex(e => e < pending[0].Timestamp);
                if (i < 0)
                {
                    continue;
                }

                spikeCache[channel].RemoveRange(0, i + 1);
            }
        }

        public override void UpdateSpikeCache()
        {
        }

        public override void RemoveSpikeCountsFromCache(long earliestRemaining)
        {
        }

        public override void RemoveTimestampsFromCache(long earliestRemaining)
        {
        }

        public override void AddTimestamps(int channelID, DataStream.TimeStamp[] timeStamps)
        {
            if (!spikeCache.ContainsKey(channelID))
            {
                spikeCache.Add(channelID, new List<long>());
            }

            var timestampList = timeStamps.Select(e => e.Timestamp).ToList();
            spikeCache[channelID].AddRange(timestampList);
        }

        public override void Reset()
        {
            spikeCache.Clear();
        }

        public override int GetSpikeCount(long from, long to, List<ChannelBurstActivity> activity)
        {
            int spikeCount = 0;

            // Per-channel scan positions start at 0 on every call and carry forward between
            // consecutive segments through the ref argument.
            var localSpikeCache = spikeCache.Keys.ToDictionary(e => e, e => 0);

            // Each entry's timestamp up to the next one's forms a segment, so the last entry only
            // ends a segment and fewer than two entries return 0.
            for (int i = 0; i < activity.Count - 1; i++)
            {
                long start = activity[i].Timestamp;
                long end = activity[i + 1].Timestamp;

                foreach (int id in activity[i].BurstingChannels)
                {
                    if (spikeCache.ContainsKey(id))
                    {
                        int index = localSpikeCache[id];
                        spikeCount += GetSpikeCount(spikeCache[id], start, end, true, false, ref index);
                        localSpikeCache[id] = index;
                    }

                    // One extra spike is counted for a channel that bursts in this entry but not
                    // in the next.
                    if (!activity[i + 1].BurstingChannels.Contains(id))
                    {
                        spikeCount += 1;
                    }
                }
            }

            return spikeCount;
        }
    }
}

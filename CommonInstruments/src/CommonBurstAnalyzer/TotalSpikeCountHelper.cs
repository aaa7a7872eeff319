using CommonInstruments.CommonBurstAnalyzer;
using Branelor.DataStream;
using Branelor.NeuroTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonInstruments.CommonBurstAnalyzer
{
	class TotalSpikeCountHelper : BaseSpikeCountHelper
	{
		private class CountAtTimeStamp
		{
			public long TimeStamp { get; }
			public long SpikeCount { get; }

			public CountAtTimeStamp(long timeStamp, long spikeCount)
			{
				TimeStamp = timeStamp;
				SpikeCount = spikeCount;
			}
		}

		/// <summary>
		/// Running total of spikes seen up to the last cached timestamp. It starts at long.MinValue
		/// so the first UpdateEndCount counts every cached spike.
		/// </summary>
		CountAtTimeStamp spikeEndCount;
		long spikeCacheFrom;

		List<long> spikeCache = new List<long>();
		List<long> currentSpikes = new List<long>();
		/// <summary>
		/// Cumulative count at each burst timestamp, kept in ascending timestamp order. A range
		/// count is the difference of two entries plus one.
		/// </summary>
		List<CountAtTimeStamp> spikeCounts = new List<CountAtTimeStamp>();

		#region public api
		public TotalSpikeCountHelper()
		{
			spikeEndCount = new CountAtTimeStamp(long.MinValue, 0);
			spikeCacheFrom = 0;
		}

		/// <summary>
		/// Empties spike cache.
		/// </summary>
		public override void Reset()
		{
			spikeCache.Clear();
			currentSpikes.Clear();
			spikeEndCount = new CountAtTimeStamp(long.MinValue, 0);
			spikeCounts.Clear();
			spikeCacheFrom = 0;
		}

		/// <summary>
		/// Caches all spike timestamp from a given channel.
		/// </summary>
		/// <param name="channelID"></param>
		/// <param name="timeStamps"></param>
		public override void AddTimestamps(int channelID, TimeStamp[] timeStamps)
		{
			var list = timeStamps.Select(e => e.Timestamp).ToList();

			currentSpikes.AddRange(list);
		}

		/// <summary>
		/// Remove spike timestamps that preceed the given time.
		/// </summary>
		/// <param name="earliestRemaining"></param>
		public override void RemoveTimestampsFromCache(long earliestRemaining)
		{
			int x = spikeCache.FindLastIndex(e => e < earliestRemaining);

			if (x >= 0)
			{
				spikeCache.RemoveRange(0, x + 1);
			}
			// Bursts earlier than this bound are skipped in UpdateSpikeCountsForPendingActivity
			// because their spikes are gone.
			spikeCacheFrom = earliestRemaining;
		}

		/// <summary>
		/// Remove all cached spike counts with a timestamp smaller than the given time.
		/// </summary>
		/// <param name="earliestRemaining"></param>
		public override void RemoveSpikeCountsFromCache(long earliestRemaining)
		{
			int x = spikeCounts.FindLastIndex(e => e.TimeStamp < earliestRemaining);
			if (x >= 0)
			{
				spikeCounts.RemoveRange(0, x + 1);
			}
		}

		/// <summary>
		/// For a given time range, query all spike timestamps within it.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <returns></returns>
		public override int GetSpikeCount(long from, long to, List<ChannelBurstActivity> activity)
		{
			if (spikeCache.Count == 0)
			{
				return 0;
			}
			// A start earlier than the oldest stored count cannot be answered, because its spikes
			// have already been removed.
			if (spikeCounts.Count > 0 && from < spikeCounts[0].TimeStamp)
			{
				return 0;
			}
			if (spikeCounts.Count > 0 && from <= spikeCounts.Last().TimeStamp)
			{
				var fromCount = spikeCounts.FirstOrDefault(e => e.TimeStamp == from);
				if (null == fromCount)
				{
					// If no count is stored at exactly "from", the result is zero and no fallback
					// scan is done.
					return 0;
				}
				var toCount = spikeCounts.FirstOrDefault(e => e.TimeStamp == to);
				if (null == toCount && to <= spikeCounts.Last().TimeStamp)
				{
					// This is never null, because from is stored and is earlier than to. It gives
					// the nearest known count to extend up to "to".
					var offset = spikeCounts.FindLast(e => e.TimeStamp < to);
					
					int x = 0;
					var extra = GetSpikeCount(spikeCache, offset.TimeStamp, to, true, false, ref x);
					// The trailing + 1 counts the spike at "from" itself. For example, counts 10
					// at from and 14 at to give 5 spikes.
					return (int)(offset.SpikeCount + extra - fromCount.SpikeCount + 1);
				}
				else if(null != toCount)
				{
					// both are already there
					return (int)(toCount.SpikeCount - fromCount.SpikeCount + 1);
				}
				else if (to <= spikeEndCount.TimeStamp)
				{
					if (to == spikeEndCount.TimeStamp)
					{
						return (int)(spikeEndCount.SpikeCount - fromCount.SpikeCount + 1);
					}
					else
					{
						var extra = spikeCache.Count(e => e > to && e <= spikeEndCount.TimeStamp);
						return (int)(spikeEndCount.SpikeCount - extra - fromCount.SpikeCount + 1);
					}
				}
				else
				{
					var extra = spikeCache.Count(e => e > spikeEndCount.TimeStamp && e <= to);
					return (int)(spikeEndCount.SpikeCount + extra - fromCount.SpikeCount + 1);
				}
			}
			else
			{
				// Direct linear scan when "from" is later than every stored count, with both ends
				// inclusive.
				return spikeCache.Count(e => e >= from && e <= to);
			}
		}

		/// <summary>
		/// Build up the known spike counts for spike timestamps in the past.
		/// Must not be called before the activity has actually been added.
		/// </summary>
		/// <param name="pending"></param>
		public override void UpdateSpikeCountsForPendingActivity(List<ChannelBurstActivity> pending)
		{
			if (pending.Count > 0)
			{
				// Old counts are removed first, so the list index in the loop below is aligned
				// with the pending bursts.
				RemoveSpikeCountsFromCache(pending[0].Timestamp);
			}

			var list = spikeCounts.ToList();
			var added = new List<CountAtTimeStamp>();

			int counter = 0;
			int x = 0;
			for (int i = 0; i < pending.Count; i++)
			{
				// These bursts still occupy an index in the list but can no longer be recomputed,
				// so only the counter advances.
				if (pending[i].Timestamp < spikeCacheFrom)
				{
					counter++;
				}
				else if (list.Count == 0 || pending[i].Timestamp > list.Last().TimeStamp)
				{
					if (pending[i].Timestamp <= spikeEndCount.TimeStamp)
					{
						int before = GetSpikeCount(spikeCache, pending[i].Timestamp, spikeEndCount.TimeStamp, true, false, ref x);
						// Counts back from the running end total by the spikes between the burst
						// and the last cached spike.
						added.Add(new CountAtTimeStamp(pending[i].Timestamp, spikeEndCount.SpikeCount - before));
					}
					else
					{
						int extra = GetSpikeCount(spikeCache, spikeEndCount.TimeStamp, pending[i].Timestamp, false, true, ref x);
						added.Add(new CountAtTimeStamp(pending[i].Timestamp, spikeEndCount.SpikeCount + extra));
					}
				}
				else if (pending[i].Timestamp == list[counter].TimeStamp)
				{
					counter++;
				}
				else
				{
					var extra = GetSpikeCount(spikeCache, pending[i].Timestamp, list[counter].TimeStamp, true, false, ref x);
					added.Add(new CountAtTimeStamp(pending[i].Timestamp, list[counter].SpikeCount - extra));
				}
			}
			list.AddRange(added);

			// Appended entries may sort in among the existing ones, so the whole list is sorted
			// again.
			spikeCounts = new List<CountAtTimeStamp>(list.OrderBy(e => e.TimeStamp));
		}

		/// <summary>
		/// Add up known spike counts.
		/// </summary>
		public override void UpdateEndCount()
		{
			int index = spikeCache.Count;
			if (index > 0)
			{
				// Only spikes after the previous end timestamp are added, so each spike is counted
				// once as long as the cache grows in ascending order.
				int after = spikeCache.Count(e => e > spikeEndCount.TimeStamp);

				spikeEndCount = new CountAtTimeStamp(spikeCache.Last(), spikeEndCount.SpikeCount + after);
			}
		}

		/// <summary>
		/// Puts all known spike timestamps in ascending order.
		/// </summary>
		public override void UpdateSpikeCache()
		{
			spikeCache.AddRange(currentSpikes.OrderBy(e => e));
			currentSpikes.Clear();
		}
		#endregion
	}
}

using Branelor.DataStream;
using Branelor.NeuroTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonInstruments.CommonBurstAnalyzer
{
	/// <summary>
	/// This helper class provides three variants for determining the number of spikes in a given time range.
	/// 1) TotalSpikeCountCacheHelper: caches all spike timestamps in a sorted list. Making in suitable for offline analysis with possibly big file sizes. (fallback)
	/// 2) NonSpikeCountHelper: Burst Analysis does not shows the number of spikes within a burst, must be added later in post processing. ("NumSpikes")
	/// 3) TotalSpikeCountHelper: caches all spike timestamps with a lower and an upper bound. Active, past bursts are constantly added and removed. ("TotalSpikes")
	/// </summary>
	abstract class BaseSpikeCountHelper
	{
		/// <summary>
		/// Update known spike counts at the end of the cache. Prefer batch processes over iterative updates.
		/// </summary>
		public abstract void UpdateEndCount();
		/// <summary>
		/// Batch process known spike counts previous to some bursts.
		/// </summary>
		/// <param name="pending"></param>
		public abstract void UpdateSpikeCountsForPendingActivity(List<ChannelBurstActivity> pending);
		/// <summary>
		/// Put cached spike timestamps in a row. Prefer batch process.
		/// </summary>
		public abstract void UpdateSpikeCache();
		/// <summary>
		/// Drop any cached spike counts before the given timestamp.
		/// </summary>
		/// <param name="earliestRemaining"></param>
		public abstract void RemoveSpikeCountsFromCache(long earliestRemaining);
		/// <summary>
		/// Drop any cached spike timestamps before the given timestamp.
		/// </summary>
		/// <param name="earliestRemaining"></param>
		public abstract void RemoveTimestampsFromCache(long earliestRemaining);
		/// <summary>
		/// Cache spike timestamps from a given timestamp array.
		/// </summary>
		/// <param name="channelID"></param>
		/// <param name="timeStamps"></param>
		public abstract void AddTimestamps(int channelID, TimeStamp[] timeStamps);
		/// <summary>
		/// Drop any cache data.
		/// </summary>
		public abstract void Reset();
		/// <summary>
		/// Get the actual number of spikes within a given time range. Cache all activity that preceeds the requested time range.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="activity"></param>
		/// <returns></returns>
		public abstract int GetSpikeCount(long from, long to, List<ChannelBurstActivity> activity);

		/// <summary>
		/// Returns end - start as a count. The offset is a search hint on input and receives the
		/// start index on output, so calls with rising x can scan forward from it. An empty cache,
		/// or no spike at or after x, gives 0.
		/// </summary>
		protected int GetSpikeCount(List<long> spikeCache, long x, long to, bool rangeIsInclusive, bool zeroBasedResult, ref int offset)
		{
			int length = spikeCache.Count;
			if (length == 0)
			{
				return 0;
			}
			// Inclusive start means the first spike >= x. Exclusive start means the first spike >
			// x.
			int start = GetSpikeStartIndex(spikeCache, x, rangeIsInclusive, offset);
			if (start < 0)
			{
				return 0;
			}
			// The zero-based end is the first spike > to, so "to" is included. The one-based end
			// is the first spike >= to, so "to" is excluded.
			int end = GetSpikeEndIndex(spikeCache, to, zeroBasedResult, start);
			offset = start;
			return end - start;
		}

		private int GetSpikeEndIndex(List<long> spikeCache, long to, bool zeroBasedResult, int start)
		{
			if (zeroBasedResult)
			{
				return GetSpikeEndIndexZeroBased(spikeCache, to, start);
			}
			else
			{
				return GetSpikeEndIndexOneBased(spikeCache, to, start);
			}
		}

		private int GetSpikeEndIndexZeroBased(List<long> spikeCache, long to, int start)
		{
			int end = spikeCache.Count;
			// If no spike exceeds "to", FindIndex would return -1, so the end stays at Count.
			if (spikeCache.Last() > to)
			{
				end = spikeCache.FindIndex(start, e => e > to);
			}

			return Math.Min(spikeCache.Count, end);
		}

		private int GetSpikeEndIndexOneBased(List<long> spikeCache, long to, int start)
		{
			int end = spikeCache.Count;
			if (spikeCache.Last() >= to)
			{
				end = spikeCache.FindIndex(start, e => e >= to);
			}

			return Math.Min(spikeCache.Count, end);
		}

		private int GetSpikeStartIndex(List<long> spikeCache, long x, bool rangeIsInclusive, int offset)
		{
			if (rangeIsInclusive)
			{
				return GetSpikeStartIndexInclusive(spikeCache, x, offset);
			}
			else
			{
				return GetSpikeStartIndexExlusive(spikeCache, x, offset);
			}
		}

		private int GetSpikeStartIndexInclusive(List<long> spikeCache, long x, int offset)
		{
			// A stale hint from a longer cache is reset to zero to avoid indexing out of range.
			if (offset >= spikeCache.Count)
			{
				offset = 0;
			}

			long t = spikeCache[offset];
			int start = offset;

			if (spikeCache[0] >= x)
			{
				return 0;
			}
			// Hint below x: search forward. Otherwise walk backwards until the value drops below
			// x.
			if (t < x)
			{
				return spikeCache.FindIndex(offset, e => e >= x);
			}
			while (t >= x && start > 0)
			{
				start--;
				t = spikeCache[start];
			}
			if (start > 0 || t < x)
			{
				start++;
			}
			return start;
		}

		private int GetSpikeStartIndexExlusive(List<long> spikeCache, long x, int offset)
		{
			// This variant has no range check on the offset, so callers must pass a hint below
			// Count.
			var t = spikeCache[offset];
			int start = offset;

			if (spikeCache[0] > x)
			{
				start = 0;
			}
			else if (t <= x)
			{
				start = spikeCache.FindIndex(offset, e => e > x);
			}
			else
			{
				while (t > x && start > 0)
				{
					start--;
					t = spikeCache[start];
				}
				start++;
			}
			// A -1 from FindIndex means no spike after x and is passed on as an empty range.
			if (start < 0)
			{
				return -1;
			}
			start = Math.Max(0, start);

			return start;
		}
	}
}

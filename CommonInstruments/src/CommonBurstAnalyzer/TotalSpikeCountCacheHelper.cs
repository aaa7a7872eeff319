using Branelor.DataStream;
using Branelor.NeuroTools;
using System.Collections.Generic;
using System.Linq;

namespace CommonInstruments.CommonBurstAnalyzer
{
	/// <summary>
	/// This is a variant of the old TotalSpikeCountHelper that caches all spike timestamps.
	/// With this variant, all spikes are cached in a list.
	/// Instead of incremental number counting, the number of spikes within a time range is determined by searching presorted spike timestamps.
	/// </summary>
	class TotalSpikeCountCacheHelper : BaseSpikeCountHelper
	{
		List<long> spikeCache = new List<long>();
		List<long> currentSpikes = new List<long>();

		#region public api
		public TotalSpikeCountCacheHelper()
		{
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		public override void UpdateEndCount()
		{
		}

		/// <summary>
		/// Cleans up spike timestamp cache.
		/// Must *not* be called before the activity has actually been added.
		/// </summary>
		/// <param name="pending"></param>
		public override void UpdateSpikeCountsForPendingActivity(List<ChannelBurstActivity> pending)
		{
			if (pending.Count > 0)
			{
				// Everything before the first pending burst is dropped; no later query may start
				// earlier than that burst.
				int x = spikeCache.FindLastIndex(e => e < pending[0].Timestamp);
				if (x >= 0)
				{
					// The index x is the last element before the burst, so x + 1 elements are
					// removed.
					spikeCache.RemoveRange(0, x + 1);
				}
			}
		}

		/// <summary>
		/// Puts all cached spike timestamps in ascending order.
		/// </summary>
		public override void UpdateSpikeCache()
		{
			// Each batch is sorted on its own and appended, so the cache stays ascending only
			// while every batch starts after the previous one ends.
			spikeCache.AddRange(currentSpikes.OrderBy(e => e));
			currentSpikes.Clear();
		}

		public override void RemoveSpikeCountsFromCache(long earliestRemaining)
		{
			// does nothing
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		/// <param name="earliestRemaining"></param>
		public override void RemoveTimestampsFromCache(long earliestRemaining)
		{
		}

		/// <summary>
		/// Caches all spike timestamp from a given channel.
		/// </summary>
		/// <param name="channelID"></param>
		/// <param name="timeStamps"></param>
		public override void AddTimestamps(int channelID, TimeStamp[] timeStamps)
		{
			var list = timeStamps.Select(e => e.Timestamp).ToList();

			// Spikes are held back here until UpdateSpikeCache runs, so GetSpikeCount does not see
			// them before then.
			currentSpikes.AddRange(list);
		}

		/// <summary>
		/// Empties spike cache.
		/// </summary>
		public override void Reset()
		{
			spikeCache.Clear();
			currentSpikes.Clear();
		}

		/// <summary>
		/// For a given time range, query all spike timestamps within it.
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <returns></returns>
		public override int GetSpikeCount(long from, long to, List<ChannelBurstActivity> activity)
		{
			// The search hint starts at zero each time, so every query scans from the front of the
			// cache.
			int idx = 0;
			// The start index is the first spike >= from and the end index is the first spike >=
			// to, so a spike at exactly "to" is not counted.
			return GetSpikeCount(spikeCache, from, to, true, false, ref idx);
		}
		#endregion
	}
}

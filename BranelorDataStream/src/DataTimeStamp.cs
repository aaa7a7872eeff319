/*
 * Groups a run of tagged time stamps under an ID, a From–To range and a Last flag that can only be
 * switched on later.
 */
using System.Linq;

namespace Branelor.DataStream
{
	public class TimeStamp
	{
		public TimeStamp(long timestamp, int tag)
		{
			Timestamp = timestamp;
			Tag = tag;
		}

		public long Timestamp { get; }
		public int Tag { get; }
	}

	public class DataTimeStamp
	{
		public DataTimeStamp(int timeStampID, long from, long to, bool last, TimeStamp[] timeStamps)
		{
			TimeStampID = timeStampID;
			From = from;
			To = to;
			Last = last;
			TimeStamps = timeStamps;
		}
	
		public DataTimeStamp(int timeStampID, long from, long to, bool last, long[] timeStamps)
		{
			TimeStampID = timeStampID;
			From = from;
			To = to;
			Last = last;
			// Plain ticks are wrapped as stamps with tag -1.
			TimeStamps = timeStamps.Select((g) => new TimeStamp(g, -1)).ToArray();
		}

		public int TimeStampID { get; }
		public long From { get; }
		public long To { get; }
		public bool Last { get; private set; }
		public TimeStamp[] TimeStamps { get; }

		/// <summary>
		/// Gets time stamps (in ticks) for all channels
		/// </summary>
		public long[] GetTimeStampsForAllTags()
		{
			// Drops the tags and returns the tick values in stored order; equal values from
			// different tags all remain.
			return TimeStamps.Select((g) => g.Timestamp).ToArray();
		}

		public void SetLast()
		{
			Last = true;
		}
	}
}

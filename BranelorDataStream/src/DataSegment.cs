/*
 * Bundles one segment of arrays held in an int-keyed dictionary, with its ID, time stamp, Last
 * flag and an optional tag that defaults to -1.
 */
using System.Collections.Generic;

namespace Branelor.DataStream
{
	public class DataSegment<T> where T : struct
	{
		public DataSegment(int segmentID, long timeStamp, bool last, Dictionary<int, T[]> segments, int tag = -1)
		{
			SegmentID = segmentID;
			TimeStamp = timeStamp;
			Last = last;
			Segments = segments;
			Tag = tag;
		}

		/// <summary>
		/// Last can only go from false to true after construction.
		/// </summary>
		public void SetLast()
		{
			Last = true;
		}

		public int SegmentID { get; }
		public long TimeStamp { get; }
		public bool Last { get; private set; }
		public Dictionary<int, T[]> Segments { get; }
		public int Tag { get; }
	}
}

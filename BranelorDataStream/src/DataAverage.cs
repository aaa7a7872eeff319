/*
 * Holds one averaged result for a segment: mean and standard deviation arrays, the From–To range,
 * the sample count and a Last flag. The arrays are kept by reference, not copied.
 */
using System.Linq;

namespace Branelor.DataStream
{
	public class DataAverage<T> where T : struct
	{
		/// <summary>
		/// -1 and null mark an average with no data yet; Last stays false.
		/// </summary>
		public DataAverage()
		{
			SegmentID = -1;
			From = -1;
			To = -1;
			Mean = null;
			StdDev = null;
			Samples = -1;
		}

		public DataAverage(int segmentID, long from, long to, bool last, T[] mean, T[] stddev, int samples)
		{
			SegmentID = segmentID;
			From = from;
			To = to;
			Last = last;
			Mean = mean;
			StdDev = stddev;
			Samples = samples;
		}
		public int SegmentID { get; private set; }
		public long From { get; private set; }
		public long To { get; private set; }
		public bool Last { get; private set; }
		public T[] Mean { get; private set; }
		public T[] StdDev { get; private set; }
		public int Samples { get; private set; }

		/// <summary>
		/// Once set, Last cannot be cleared again.
		/// </summary>
		public void SetLast()
		{
			Last = true;
		}
	}
}

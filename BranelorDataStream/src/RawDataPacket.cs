/*
 * Holds one sample chunk per key over the time span From to To, and cuts out sub-ranges as one
 * index window applied to every chunk.
 */
using System.Collections.Generic;
using System.Linq;

namespace	Branelor.DataStream
{
	#region RawDataPacket

	public class RawDataPacket<T> where T : struct
	{
		#region Properties

		public Dictionary<int, DataChunk<T>> Data { get; private set; }

		public long From { get; private set; }

		public long To { get; private set; }

		#endregion Properties

		#region Constructors

		public RawDataPacket(long from, long to, Dictionary<int, DataChunk<T>> adData)
		{
			From = from;
			To = to;
			Data = adData;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Converts timestamps to sample indices by rounding up: with From 1000, tick 10, firstTs
		/// 1025 and lastTs 1060, firstIndex is ceil(2.5) = 3 and lastIndex is ceil(5) = 5, giving a
		/// packet From 1030 To 1060 with three samples per chunk; null comes back when firstIndex
		/// exceeds lastIndex.
		/// </summary>
		public RawDataPacket<T> GetCopyFromTo(long firstTs, long lastTs, int tick)
		{
			int firstIndex = (int)System.Math.Ceiling((double)(firstTs - From) / tick);
			int lastIndex = (int)System.Math.Ceiling((double)(lastTs - From - tick) / tick);

			RawDataPacket<T> packet = null;

			if (firstIndex <= lastIndex)
			{
				Dictionary<int, DataChunk<T>> data = GetCopyFromTo(firstIndex, lastIndex);
				packet = new RawDataPacket<T>(From + firstIndex * tick, From + (lastIndex + 1) * tick, data);
			}

			return packet;
		}

		/// <summary>
		/// Each chunk gets a new array holding samples firstIndex to lastIndex, but its ID,
		/// TimeStamp and Last are copied unchanged.
		/// </summary>
		private Dictionary<int, DataChunk<T>> GetCopyFromTo(int firstIndex, int lastIndex)
		{
			Dictionary<int, DataChunk<T>> result = new Dictionary<int, DataChunk<T>>();

			foreach (KeyValuePair<int, DataChunk<T>> pair in Data)
			{
				T[] array = new T[lastIndex - firstIndex + 1];

				DataChunk<T> chunk = new DataChunk<T>(pair.Value.ID, pair.Value.TimeStamp, pair.Value.Last, array);

				for (int i = 0, j = firstIndex; j <= lastIndex; ++i, ++j)
				{
					array[i] = pair.Value.Data[j];

				}
				result.Add(pair.Key, chunk);
			}

			return result;
		}

		#endregion Methods
	}

	#endregion RawDataPacket
}

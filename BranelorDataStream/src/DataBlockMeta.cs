using System;

namespace Branelor.DataStream
{
	/// <summary>
	/// Meta class to DataBlock
	/// </summary>
	public class DataBlockMeta
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DataBlockMeta()
		{
			// A value of -1 marks each field as unset. The default region is not a valid
			// rectangle.
			Tick = -1;
			From = -1;
			To = -1;
			Region = new Frame(-1, -1, -1, -1);
			// The 1x1 arrays keep the copy constructor from failing on null.
			SensorID = new int[1,1];
			ConversionFactor = new long[1,1];
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		/// <param name="source"></param>
		public DataBlockMeta(DataBlockMeta source)
		{
			Tick = source.Tick;
			From = source.From;
			To = source.To;
			Region = new Frame(source.Region);

			// BlockCopy works on bytes, so the element count is scaled by the element size.
			SensorID = new int[source.SensorID.GetLength(0), source.SensorID.GetLength(1)];
			Buffer.BlockCopy(source.SensorID, 0, SensorID, 0, source.SensorID.Length * sizeof(int));

			ConversionFactor = new long[source.ConversionFactor.GetLength(0), source.ConversionFactor.GetLength(1)];
			Buffer.BlockCopy(source.ConversionFactor, 0, ConversionFactor, 0, source.ConversionFactor.Length * sizeof(long));
		}

		/// <summary>
		/// Number of ticks
		/// </summary>
		public long Tick { get; set; }

		/// <summary>
		/// Based on Offset (SegmentInfo)
		/// </summary>
		public long From { get; set; }

		/// <summary>
		/// Based on Offset (SegmentInfo)
		/// </summary>
		public long To { get; set; }

		/// <summary>
		/// One based array with rectangular region
		/// </summary>
		public Frame Region { get; set; }

		/// <summary>
		/// SensorIDs in two dimensional array
		/// </summary>
		public int[,] SensorID { get; set; }

		/// <summary>
		/// Per-sensor values in the same two-dimensional shape as SensorID.
		/// </summary>
		public long[,] ConversionFactor { get; set; }
	}
}

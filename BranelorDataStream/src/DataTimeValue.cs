/*
 * Holds an ID, a time stamp and a double value, and converts them to and from a 20-byte array: 4
 * bytes for the int and 8 each for the long and the double.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Branelor.DataStream
{
	public class DataTimeValue
	{
		public DataTimeValue()
		{
			ID = -1;
			TimeStamp = -1;
			Value = 0.0;
		}

		public DataTimeValue(int id, long timeStamp, double value)
		{
			ID = id;
			TimeStamp = timeStamp;
			Value = value;
		}

		public DataTimeValue(byte[] array)
		{
			// Reads at offsets 0, 4 and 12 in machine byte order, matching ToArray; a shorter
			// array makes BitConverter throw.
			int offset = 0;
			ID = BitConverter.ToInt32(array, offset);
			TimeStamp = BitConverter.ToInt64(array, offset += sizeof(int));
			Value = BitConverter.ToDouble(array, offset += sizeof(long));
		}

		/// <summary>
		/// Appends ID, TimeStamp and Value bytes in that order.
		/// </summary>
		public byte[] ToArray()
		{
			List<byte> properyItemByteList = new List<byte>();
			properyItemByteList.AddRange(BitConverter.GetBytes(ID));
			properyItemByteList.AddRange(BitConverter.GetBytes(TimeStamp));
			properyItemByteList.AddRange(BitConverter.GetBytes(Value));
			return properyItemByteList.ToArray();
		}

		public int ID { get; set; }
		public long TimeStamp { get; set; }
		public double Value { get; set; }
	}
}

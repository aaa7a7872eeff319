/*
 * Holds a sensor's spike (its sensor ID, timestamp and optional waveform) and converts it to and
 * from bytes: a 4-byte ID, an 8-byte timestamp, then 8 bytes per double, in the machine's byte
 * order as BitConverter uses it. The byte-array constructor reads back what ToArray writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Branelor.DataStream
{
	#region DataSpike

	public class DataSpike
	{
		#region Properties

		public int SensorID { get; set; }

		public long TimeStamp { get; set; }

		public double[] Waveform { get; set; }

		#endregion Properties

		#region Constructors

		public DataSpike(int sensorID, long timeStamp)
		{
			SensorID = sensorID;
			TimeStamp = timeStamp;
		}

		public DataSpike(int sensorID, long timeStamp, double[] waveform)
		{
			SensorID = sensorID;
			TimeStamp = timeStamp;
			Waveform = waveform;
		}

		/// <summary>
		/// Shares, rather than copies, the source's Waveform array, so sample edits show in both
		/// spikes.
		/// </summary>
		public DataSpike(DataSpike spike)
		{
			SensorID = spike.SensorID;
			TimeStamp = spike.TimeStamp;
			Waveform = spike.Waveform;
		}

		/// <summary>
		/// A 12-byte array leaves Waveform null; 28 bytes give (28 - 12) / 8 = 2 samples.
		/// </summary>
		public DataSpike(byte[] array)
		{
			int index = 0;

			SensorID = BitConverter.ToInt32(array, index); index += 4;
			TimeStamp = BitConverter.ToInt64(array, index); index += 8;

			if (array.Length > index)
			{
				Waveform = new double[(array.Length - index) / 8];
				Buffer.BlockCopy(array, index, Waveform, 0, array.Length - index);
			}
		}
		#endregion Constructors

		#region Methods

		public byte[]	ToArray()
		{
			List<Byte> result = new List<byte>();

			result.AddRange(BitConverter.GetBytes(SensorID));
			result.AddRange(BitConverter.GetBytes(TimeStamp));

			if (Waveform != null)
			{
				byte[] data = new byte[Waveform.Length * 8];
				Buffer.BlockCopy(Waveform, 0, data, 0, data.Length);
				result.AddRange(data);
			}

			return result.ToArray();
		}

		/// <summary>
		/// Same layout as ToArray() but writes newTimeStamp in place of TimeStamp, which itself
		/// stays unchanged.
		/// </summary>
		public byte[] ToArray(long newTimeStamp)
		{
			List<Byte> result = new List<byte>();

			result.AddRange(BitConverter.GetBytes(SensorID));
			result.AddRange(BitConverter.GetBytes(newTimeStamp));

			if (Waveform != null)
			{
				byte[] data = new byte[Waveform.Length * 8];
				Buffer.BlockCopy(Waveform, 0, data, 0, data.Length);
				result.AddRange(data);
			}

			return result.ToArray();
		}

		#endregion Methods
	}

	#endregion DataSpike
}

/*
 * Re-references a data packet by subtracting, sample by sample, the rounded average of the
 * selected reference channels from each channel in the settings' channel domain. The operation
 * holds one settings object, which can be replaced through the typed property or through Settings.
 * Settings accepts only complex-reference settings. Process reads the reference list and domain
 * from those settings, builds the average with GetValuesAverage, and returns new chunks keyed by
 * channel ID. GetOutputLayout only tags the first electrode array and passes the layout and state
 * map through.
 */
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	public class ComplexReferenceOperation : CrossChannelOperationType
	{
		private ComplexReferenceSettings settings;
		public override CrossChannelOperationTypeEnum Type => CrossChannelOperationTypeEnum.ComplexReference;

		public override CrossChannelOperationSettings Settings
		{
			get
			{
				return settings;
			}
			set
			{
				// Settings of any other operation type are silently ignored, so the previous
				// settings stay in effect.
				if (value.Type == CrossChannelOperationTypeEnum.ComplexReference)
				{
					settings = (ComplexReferenceSettings)value;
				}
			}
		}

		public override Tuple<MeaLayout, ChannelStateMap> GetOutputLayout(MeaLayout inputLayout, ChannelStateMap channelStateMap)
		{
			// This changes the caller's layout object itself, and only its first electrode array;
			// First() throws if the array list is empty.
			inputLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First().ArrayCreationType = "ComRef";
            return new Tuple<MeaLayout, ChannelStateMap>(inputLayout, channelStateMap);
		}

		public override Dictionary<int, DataChunk<int>> Process(RawDataPacket<int> rawDataPacket, StreamID streamID)
		{
			Dictionary<int, DataChunk<int>> dic = new Dictionary<int, DataChunk<int>>();

            int referenceChannelCount = settings.ReferenceChannels.Count;
            if (referenceChannelCount > 0)
			{
				// Reference channels absent from this packet are dropped, so the average covers
				// only the references actually present.
				List<int> channelIDsToProcess = settings.ReferenceChannels.Where(ch => rawDataPacket.Data.ContainsKey(ch.ID)).Select(ch => ch.ID).ToList();

				// With no reference channel present, the result is an empty dictionary, and no
				// channel is passed through unreferenced.
				if (channelIDsToProcess.Count > 0)
				{
					// The average has the length of the first reference channel, and the loop
					// below indexes it by the domain channel's sample index. Each domain channel
					// therefore needs no more samples than the references.
					int[] average = GetValuesAverage(channelIDsToProcess, rawDataPacket);

					foreach (int id in settings.ChannelDomain.Select(ch=>ch.ID))
					{
						if (rawDataPacket.Data.ContainsKey(id))
						{
							int[] referenced = new int[rawDataPacket.Data[id].Data.Length];
							int[] intData = rawDataPacket.Data[id].Data;
							for (int j = 0; j < referenced.Length; j++)
							{
								// Example: a sample of 100 with an average of 37 gives 63. A
								// reference channel that is also in the domain is referenced
								// against itself, and with a single reference it becomes all
								// zeros.
								referenced[j] = intData[j] - average[j];
							}

							// The new chunk keeps the input chunk's ID, timestamp and Last flag,
							// and carries only the referenced samples.
							dic[id] = new DataChunk<int>(rawDataPacket.Data[id].ID, rawDataPacket.Data[id].TimeStamp, rawDataPacket.Data[id].Last, referenced);
						}
					}
				}
			}

			return dic;
		}


		public ComplexReferenceSettings ComplexReferenceSettings
		{
			get => settings;
			set => settings = value;
		}

		public ComplexReferenceOperation()
		{
			settings = new ComplexReferenceSettings();
		}

		/// <summary>
		/// Averages the given channels sample by sample with equal weights, using the first
		/// channel's sample count for all of them.
		/// </summary>
		private int[] GetValuesAverage(IEnumerable<int> ids, RawDataPacket<int> rawDataPacket)
		{
			int ch = ids.Count();

			// A single reference needs no weighting or rounding, so its samples are returned
			// directly.
			if (ch == 1)
			{
				return rawDataPacket.Data[ids.First()].Data;
			}
			int length = rawDataPacket.Data[ids.First()].Data.Length;
			double[] doubles = new double[length];

			// Example: three channels with samples 10, 11 and 13 each get a weight of 1/3, giving
			// 11.33, which rounds to 11.
			double weight = 1.0 / ch;

			foreach (int id in ids)
			{
				int[] channelData = rawDataPacket.Data[id].Data;

				for (int i = 0; i < length; i++)
				{
					doubles[i] += weight * (channelData[i]);
				}
			}
			int[] ints= new int[length];
			for (int i = 0; i < length; i++)
			{
				// Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes
				// 4.
				ints[i] = (int)Math.Round(doubles[i]);
			}

			return ints;
		}
	}
}

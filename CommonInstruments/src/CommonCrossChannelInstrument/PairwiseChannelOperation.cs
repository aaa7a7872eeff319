/*
 * Computes per-pair channel differences from a packet. The settings' pairs drive both the output
 * layout, where only minuend channels stay selected, and Process, which subtracts each subtrahend
 * from its minuend sample by sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// For each pair of channels, the first minus the second, put out under the first channel.
	/// </summary>
	public class PairwiseChannelOperation : CrossChannelOperationType
	{
		private PairwiseChannelSettings settings = new PairwiseChannelSettings();

		public override CrossChannelOperationTypeEnum Type => CrossChannelOperationTypeEnum.PairwiseChannel;

		public override CrossChannelOperationSettings Settings
		{
			get => settings;
			set
			{
				// Settings of any other type are ignored, and the previous pairs stay in use.
				if (value is PairwiseChannelSettings pairwise)
				{
					settings = pairwise;
				}
			}
		}

		/// <summary>
		/// The output keeps the input layout; only the first channels of the pairs are selected.
		/// </summary>
		public override Tuple<MeaLayout, ChannelStateMap> GetOutputLayout(MeaLayout inputLayout, ChannelStateMap channelStateMap)
		{
			// A null state map yields null in the result.
			var output = channelStateMap?.Copy();
			if (output != null)
			{
				var minuends = new HashSet<int>(settings.Pairs.Select(p => p.minuend.ID));
				foreach (int id in output.ChannelIDs.Keys.ToList())
				{
					// Only Selected channels that are no pair's minuend become Unselected; every
					// other state is kept.
					if (!minuends.Contains(id) && output.ChannelIDs[id] == ChannelStateMap.EnChannelState.Selected)
					{
						output.ChannelIDs[id] = ChannelStateMap.EnChannelState.Unselected;
					}
				}
			}

			return new Tuple<MeaLayout, ChannelStateMap>(inputLayout, output);
		}

		public override Dictionary<int, DataChunk<int>> Process(RawDataPacket<int> rawDataPacket, StreamID streamID)
		{
			var result = new Dictionary<int, DataChunk<int>>();
			foreach (var (minuend, subtrahend) in settings.Pairs)
			{
				// A pair with either channel missing from the packet produces no output.
				if (rawDataPacket.Data.TryGetValue(minuend.ID, out var first) && rawDataPacket.Data.TryGetValue(subtrahend.ID, out var second))
				{
					// Samples past the end of the second channel pass unchanged, so [10,20,30]
					// minus [1,2] gives [9,18,30].
					var data = first.Data.Select((v, i) => i < second.Data.Length ? v - second.Data[i] : v).ToArray();
					// When two pairs share a minuend, the later pair's result replaces the earlier
					// one.
					result[minuend.ID] = new DataChunk<int>(first.ID, first.TimeStamp, first.Last, data);
				}
			}

			return result;
		}
	}
}

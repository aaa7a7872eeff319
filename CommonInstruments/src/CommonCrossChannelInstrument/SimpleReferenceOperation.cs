/*
 * Subtracts a single reference channel from the domain channels of each packet; the output layout
 * is the input layout and state map, unchanged.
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
	/// Subtracts the reference channel from each other channel of the domain; without a reference
	/// channel in the packet the domain's channels pass unchanged.
	/// </summary>
	public class SimpleReferenceOperation : CrossChannelOperationType
	{
		private SimpleReferenceSettings settings = new SimpleReferenceSettings();

		public override CrossChannelOperationTypeEnum Type => CrossChannelOperationTypeEnum.SimpleReference;

		public override CrossChannelOperationSettings Settings
		{
			get => settings;
			set
			{
				if (value is SimpleReferenceSettings simple)
				{
					settings = simple;
				}
			}
		}

		public override Tuple<MeaLayout, ChannelStateMap> GetOutputLayout(MeaLayout inputLayout, ChannelStateMap channelStateMap)
		{
			return new Tuple<MeaLayout, ChannelStateMap>(inputLayout, channelStateMap);
		}

		public override Dictionary<int, DataChunk<int>> Process(RawDataPacket<int> rawDataPacket, StreamID streamID)
		{
			var result = new Dictionary<int, DataChunk<int>>();
			// The reference is null when none is set or when the packet lacks its channel.
			var reference = settings.ReferenceChannel != null && rawDataPacket.Data.TryGetValue(settings.ReferenceChannel.ID, out var chunk) ? chunk.Data : null;
			// An empty domain means every channel in the packet.
			var domain = settings.ChannelDomain.Count > 0 ? settings.ChannelDomain.Select(c => c.ID) : rawDataPacket.Data.Keys;
			foreach (int id in domain)
			{
				// Domain channels absent from the packet are skipped, and so is the reference
				// channel itself while it is being subtracted.
				if (!rawDataPacket.Data.TryGetValue(id, out var channel) || (reference != null && id == settings.ReferenceChannel.ID))
				{
					continue;
				}

				// Without a reference the samples are cloned; otherwise samples beyond the
				// reference's length pass unchanged, so [5,7,9] minus [1,2] gives [4,5,9].
				var data = reference == null ? (int[])channel.Data.Clone() : channel.Data.Select((v, i) => i < reference.Length ? v - reference[i] : v).ToArray();
				result[id] = new DataChunk<int>(channel.ID, channel.TimeStamp, channel.Last, data);
			}

			return result;
		}
	}
}

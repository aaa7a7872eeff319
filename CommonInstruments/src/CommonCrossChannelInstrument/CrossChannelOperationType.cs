using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// A cross-channel operation: it computes output channels from the channels of a data packet.
	/// </summary>
	public abstract class CrossChannelOperationType
	{
		public abstract CrossChannelOperationTypeEnum Type { get; }

		public abstract CrossChannelOperationSettings Settings { get; set; }

		/// <summary>
		/// The layout and channel states of the output, from those of the input.
		/// </summary>
		public abstract Tuple<MeaLayout, ChannelStateMap> GetOutputLayout(MeaLayout inputLayout, ChannelStateMap channelStateMap);

		/// <summary>
		/// The output channels of the packet, by hardware ID.
		/// </summary>
		public abstract Dictionary<int, DataChunk<int>> Process(RawDataPacket<int> rawDataPacket, StreamID streamID);
	}
}

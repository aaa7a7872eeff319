using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// Settings of the reference to one channel: every channel of the domain minus the reference
	/// channel. Without a reference channel the data passes unchanged.
	/// </summary>
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	public class SimpleReferenceSettings : ReferenceOperationSettings
	{
		[YAXSerializableField]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		private ChannelIdentifier referenceChannel;

		public SimpleReferenceSettings() : base(null)
		{
		}

		public SimpleReferenceSettings(int referenceHardwareID, string referenceLabel, IEnumerable<ChannelIdentifier> domainChannels) : base(domainChannels)
		{
			referenceChannel = new ChannelIdentifier(referenceHardwareID, referenceLabel);
		}

		public ChannelIdentifier ReferenceChannel
		{
			get => referenceChannel;
			set => referenceChannel = value;
		}

		public override CrossChannelOperationTypeEnum Type => CrossChannelOperationTypeEnum.SimpleReference;

		public override CrossChannelOperationSettings GetDeepCopy()
		{
			var copy = new SimpleReferenceSettings(0, null, ChannelDomain);
			copy.referenceChannel = referenceChannel == null ? null : new ChannelIdentifier(referenceChannel.ID, referenceChannel.Label);
			return copy;
		}
	}
}

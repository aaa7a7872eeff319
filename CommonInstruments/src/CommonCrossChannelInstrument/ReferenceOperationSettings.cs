using System.Collections.Generic;
using System.Linq;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// Settings of an operation that references the channels of its domain (the channels of the
	/// array) against reference channels.
	/// </summary>
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	public abstract class ReferenceOperationSettings : CrossChannelOperationSettings
	{
		[YAXSerializableField]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		protected List<ChannelIdentifier> channelDomain;

		protected ReferenceOperationSettings(IEnumerable<ChannelIdentifier> domainChannels)
		{
			channelDomain = domainChannels?.ToList() ?? new List<ChannelIdentifier>();
		}

		/// <summary>
		/// The channels the operation works on.
		/// </summary>
		public List<ChannelIdentifier> ChannelDomain => channelDomain;
	}
}

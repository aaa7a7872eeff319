/*
 * Offers the simple reference operation and rebuilds its settings for each new channel domain.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// View model of the reference to one channel.
	/// </summary>
	public class SimpleReferenceViewModel : CrossChannelOperationViewModelBase
	{
		public SimpleReferenceViewModel() : base("Simple Reference", new SimpleReferenceSettings())
		{
		}

		protected override CrossChannelOperationSettings CreateSettingsForDomain(CrossChannelOperationSettings current, List<ChannelIdentifier> domain)
		{
			var reference = (current as SimpleReferenceSettings)?.ReferenceChannel;
			// The reference survives only if its ID is in the new domain; otherwise the
			// initializer clears the channel that the constructor made from ID 0.
			return reference != null && domain.Any(c => c.ID == reference.ID)
				? new SimpleReferenceSettings(reference.ID, reference.Label, domain)
				: new SimpleReferenceSettings(0, null, domain) { ReferenceChannel = null };
		}
	}
}

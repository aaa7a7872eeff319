using System.Collections.Generic;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// View model of the reference to the average of several channels.
	/// </summary>
	public class ComplexReferenceViewModel : CrossChannelOperationViewModelBase
	{
		public ComplexReferenceViewModel() : base("Complex Reference", new ComplexReferenceSettings())
		{
		}

		protected override CrossChannelOperationSettings CreateSettingsForDomain(CrossChannelOperationSettings current, List<ChannelIdentifier> domain)
		{
			return new ComplexReferenceSettings((current as ComplexReferenceSettings)?.ReferenceChannels, domain);
		}
	}
}

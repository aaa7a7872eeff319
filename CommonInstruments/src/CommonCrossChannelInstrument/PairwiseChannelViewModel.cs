/*
 * Offers the pairwise operation and, when the array's channels change, keeps only the pairs whose
 * two channels both belong to the new domain.
 */
using System.Collections.Generic;
using System.Linq;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// View model of the pairwise channel differences.
	/// </summary>
	public class PairwiseChannelViewModel : CrossChannelOperationViewModelBase
	{
		public PairwiseChannelViewModel() : base("Pairwise Channel", new PairwiseChannelSettings())
		{
		}

		protected override CrossChannelOperationSettings CreateSettingsForDomain(CrossChannelOperationSettings current, List<ChannelIdentifier> domain)
		{
			var settings = new PairwiseChannelSettings();
			if (current is PairwiseChannelSettings pairwise)
			{
				// An empty domain, or settings of another type, gives a result with no pairs.
				foreach (var (minuend, subtrahend) in pairwise.Pairs.Where(p => domain.Any(c => c.ID == p.minuend.ID) && domain.Any(c => c.ID == p.subtrahend.ID)))
				{
					settings.AddPair(minuend, subtrahend);
				}
			}

			return settings;
		}
	}
}

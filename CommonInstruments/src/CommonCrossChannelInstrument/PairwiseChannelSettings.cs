/*
 * Stores the channel pairs as two parallel serialized lists of minuends and subtrahends, rebuilds
 * them into tuples on each read, and copies them element by element.
 */
using System.Collections.Generic;
using System.Linq;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	/// <summary>
	/// Settings of the pairwise operation: for each pair, the first channel minus the second, put
	/// out under the first channel.
	/// </summary>
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	public class PairwiseChannelSettings : CrossChannelOperationSettings
	{
		[YAXSerializableField]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		private List<ChannelIdentifier> minuends = new List<ChannelIdentifier>();

		[YAXSerializableField]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		private List<ChannelIdentifier> subtrahends = new List<ChannelIdentifier>();

		public override CrossChannelOperationTypeEnum Type => CrossChannelOperationTypeEnum.PairwiseChannel;

		/// <summary>
		/// Zip stops at the shorter list, so if the stored lists differ in length the extra entries
		/// are dropped; each read returns a new list, so editing it leaves the settings unchanged.
		/// </summary>
		public List<(ChannelIdentifier minuend, ChannelIdentifier subtrahend)> Pairs => minuends.Zip(subtrahends, (m, s) => (m, s)).ToList();

		/// <summary>
		/// Adding to both lists together keeps them the same length.
		/// </summary>
		public void AddPair(ChannelIdentifier minuend, ChannelIdentifier subtrahend)
		{
			minuends.Add(minuend);
			subtrahends.Add(subtrahend);
		}

		public override CrossChannelOperationSettings GetDeepCopy()
		{
			var copy = new PairwiseChannelSettings();
			foreach (var (minuend, subtrahend) in Pairs)
			{
				copy.AddPair(new ChannelIdentifier(minuend.ID, minuend.Label), new ChannelIdentifier(subtrahend.ID, subtrahend.Label));
			}

			return copy;
		}
	}
}

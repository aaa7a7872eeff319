/*
 * Complex-reference settings that store the reference set as indices into the inherited channel
 * domain and rebuild ChannelIdentifier objects from those indices on every read. Constructors turn
 * the given identifiers into indices, keeping only those that match a domain entry by both ID and
 * label. TryToAddReferenceChannel adds indices found by ID, by label or by both, depending on
 * MatchMode. The lookup and removal methods work by channel ID. Because only indices are kept and
 * serialized, they stay meaningful only while the domain keeps the same order.
 */
using Branelor.MeaConfigurations;
using System;
using System.Collections.Generic;
using System.Linq;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	public class ComplexReferenceSettings : ReferenceOperationSettings
	{
		/// <summary>
		/// Only this index list is serialized, because the type serializes attributed fields only.
		/// A missing element raises a warning rather than an error.
		/// </summary>
		[YAXSerializableField]
		[YAXErrorIfMissed(YAXExceptionTypes.Warning)]
		private List<int> referenceChannels;

		/// <summary>
		/// Each get builds a new list from the stored indices, so editing the returned list does
		/// not change the settings.
		/// </summary>
		public List<ChannelIdentifier> ReferenceChannels
		{
			get
			{
				var referenceChannels = new List<ChannelIdentifier>();
				foreach (int i in this.referenceChannels)
				{
					referenceChannels.Add(ChannelDomain[i]);
				}
				return referenceChannels;
			}
		}

		public override CrossChannelOperationTypeEnum Type => CrossChannelOperationTypeEnum.ComplexReference;


        /// <summary>
        /// The copy is rebuilt by matching identifiers, so each reference is resolved to the first
        /// domain entry with the same ID and label.
        /// </summary>
        public override CrossChannelOperationSettings GetDeepCopy()
        {
			return new ComplexReferenceSettings(ReferenceChannels, ChannelDomain);
		}

        /// <summary>
        /// A null reference list leaves the settings with no reference channels.
        /// </summary>
        public ComplexReferenceSettings() : this(null, null) { }

		public ComplexReferenceSettings(IEnumerable<ChannelIdentifier> domainChannels) : this(null, domainChannels)
		{ }

		public ComplexReferenceSettings(IEnumerable<ChannelIdentifier> referenceCh, IEnumerable<ChannelIdentifier> domainChannels) : base(domainChannels)
		{

			this.referenceChannels = new List<int>();
			if (referenceCh != null)
			{
				foreach (var id in referenceCh)
				{
					// Both ID and label must match. Identifiers with no matching domain entry are
					// skipped without any error.
					int channelID = channelDomain.FindIndex(ch => ch.ID == id.ID && ch.Label == id.Label);
					if (channelID > -1)
					{
						this.referenceChannels.Add(channelID);
					}
				}
			}
		}

		/// <summary>
		/// First collects every domain index that matches the channel's ID and, separately, every
		/// index that matches its label. The mode then decides which of those indices are added.
		/// Returns true if at least one index was added.
		/// </summary>
		public bool TryToAddReferenceChannel(ChannelIdentifier channel, MatchMode mode)
		{
			bool channelAdded = false;
			HashSet<int> idx = new HashSet<int>();
			HashSet<int> labelIdx = new HashSet<int>();

			for (int i = 0; i < ChannelDomain.Count; i++)
			{
				if (ChannelDomain[i].ID == channel.ID)
				{
					idx.Add(i);
				}
				if (ChannelDomain[i].Label == channel.Label)
				{
					labelIdx.Add(i);
				}
			}

			switch (mode)
			{
				// Entries matching both ID and label are preferred. Only if there are none does it
				// fall back to every label match. Example: for channel (5, "A") with domain [(5,
				// "B"), (7, "A")], nothing matches both, so index 1 is added.
				case MatchMode.AtLeastLabel:
				{
					foreach (var i in idx)
					{
						if (labelIdx.Contains(i))
						{
							this.referenceChannels.Add(i);
							channelAdded = true;
						}
					}
					if (!channelAdded)
					{
						foreach (var i in labelIdx)
						{
							this.referenceChannels.Add(i);
							channelAdded = true;
						}
					}
				}
				break;
				// Only entries matching both ID and label are added, and nothing is added
				// otherwise.
				case MatchMode.All:
				{
					foreach (var i in idx)
					{
						if (labelIdx.Contains(i))
						{
							this.referenceChannels.Add(i);
							channelAdded = true;
						}
					}
				}
				break;
				case MatchMode.Label:
				{
					foreach (var i in labelIdx)
					{
						this.referenceChannels.Add(i);
							channelAdded = true;
					}
				}
				break;
				case MatchMode.ID:
				{
					foreach (var i in idx)
					{
						this.referenceChannels.Add(i);
							channelAdded = true;
					}
				}
				break;
			}
			return channelAdded;
		}

		public bool ReferenceContainsChannelWithID(int channelID)
		{
			return referenceChannels.Any(e => channelDomain[e].ID == channelID);
		}

		public void RemoveChannelWithIDFromReference(int channelID)
		{
			// Only the first reference whose domain entry has this ID is removed.
			var index = referenceChannels.FindIndex(e => channelDomain[e].ID == channelID);
			if (index > -1)
			{
				referenceChannels.RemoveAt(index);
			}
		}

		public enum MatchMode
		{
			ID,Label, AtLeastLabel, All
		}
	}
}

/*
 * Serializable settings for the cross-channel instrument: layout flags, a per-array headstage
 * offset, per-array operation settings, and display settings for input and output. Serialization
 * goes through YAXLib in both directions. The constructor fills every collection and display
 * object, so a new instance has no nulls. FromXmlString restores the same defaults when
 * deserialization succeeds but leaves some of these members null.
 */
using Branelor.MeaConfigurations;
using Branelor.Tools;
using BranelorDisplayControls;
using NorneMex.Core.Instruments.Accessories;
using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
	public class CrossChannelInstrumentSettings : InstrumentSettings
	{
		/// <summary>
		/// A missing element is ignored and the flag defaults to false, and the same holds for
		/// IsMultiWellLayout.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool IsMultiLinearLayout { get; set; }

		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool IsMultiWellLayout { get; set; }

		/// <summary>
		/// Electrode array name as key and headstage offset as value
		/// </summary>
		[YAXDictionary(EachPairName = "Array",
			KeyName = "Name",
			ValueName = "Offset",
			SerializeKeyAs = YAXNodeTypes.Attribute,
			SerializeValueAs = YAXNodeTypes.Element)]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		public Dictionary<string, int> HeadstageOffsetDictionary { get; set; }

		/// <summary>
		/// Electrode array name as key and cross channel operation settings as value
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		[YAXDictionary(EachPairName = "Array",
			KeyName = "Name",
			ValueName = "CrossChannelOperation",
			SerializeKeyAs = YAXNodeTypes.Attribute,
			SerializeValueAs = YAXNodeTypes.Element)]
		[YAXSerializeAs("CrossChannelOperations")]
		public Dictionary<string, CrossChannelOperationSettings> CrossChannelOperationSettingsPerArray { get; set; }

		/// <summary>
		/// A missing input display element is ignored, while a missing output display element below
		/// raises a warning.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
		public DataDisplaySettings InputDataDisplaySettings { get; set; }

		[YAXErrorIfMissed(YAXExceptionTypes.Warning)]
		public DataDisplaySettings OutputDataDisplaySettings { get; set; }

		/// <summary>
		/// Every collection and display object is created here, so code using a fresh instance need
		/// not check for null.
		/// </summary>
		public CrossChannelInstrumentSettings()
		{
			Version = 3;
			InputDataDisplaySettings = new DataDisplaySettings();
			OutputDataDisplaySettings = new DataDisplaySettings();
			CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>();
			HeadstageOffsetDictionary = new Dictionary<string, int>();
		}

		public override string GetXmlString()
		{
			return YaxSerialization.ToXmlString(this);
		}

		/// <summary>
		/// Returns the deserialization result and passes the object out through the out parameter.
		/// The nulls are replaced only when the result is OK, so after a failure the out value must
		/// not be relied on.
		/// </summary>
		public static ResultTuple FromXmlString(string xmlSettingsNodeString, out CrossChannelInstrumentSettings settings)
		{
			var result = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings,
				YAXExceptionHandlingPolicies.ThrowErrorsOnly);

			if (result.IsOK())
			{
				// in case of deserialization errors these fields could be null
				if (settings.InputDataDisplaySettings == null)
				{
					settings.InputDataDisplaySettings = new DataDisplaySettings();
				}
				if (settings.OutputDataDisplaySettings == null)
				{
					settings.OutputDataDisplaySettings = new DataDisplaySettings();
				}
				if (settings.CrossChannelOperationSettingsPerArray == null)
				{
					settings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>();
				}
				if (settings.HeadstageOffsetDictionary == null)
				{
					settings.HeadstageOffsetDictionary = new Dictionary<string, int>();
				}
			}
			return result;
		}
	}
}

/*
 * Holds the filter instrument's saved state and converts it to and from XML with YAXLib. Both the
 * constructor and FromXmlString leave a single default filter parameter entry when none exists,
 * and FromXmlString also fills in display settings that are missing from the XML.
 */
using System.Collections.Generic;
using Branelor.Tools;
using BranelorDisplayControls.FilterDisplay;
using BranelorUserControls;
using LorreNia.MineRix;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using YAXLib;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Settings of the filter instrument: the filter parameters per array (keyed by the array's
    /// name or serial number), downsampling, and the channel selection.
    /// </summary>
    public class FilterSettings : InstrumentSettings
    {
        public FilterSettings()
        {
            Version = 1;
            // A new settings object starts with one default parameter set under the key
            // "DummySerial".
            FilterParameters = new Dictionary<string, FilterParameter> { { "DummySerial", new FilterParameter() } };
            MultiwellLayoutSettings = new MultiwellLayoutSettings();
            FilterDisplaySettings = new FilterDisplaySettings();
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }

        [YAXDictionary(EachPairName = "Filter", KeyName = "SerialNumber", ValueName = "Settings", SerializeKeyAs = YAXNodeTypes.Attribute)]
        public Dictionary<string, FilterParameter> FilterParameters { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool DownSamplingEnabled { get; set; }

        /// <summary>
        /// This value is not saved in the XML, so it reads 0 after loading until it is set again.
        /// </summary>
        [YAXDontSerialize]
        public decimal OutputSampleRate { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public ChannelStateMap ChannelStateMap { get; set; }

        public MultiwellLayoutSettings MultiwellLayoutSettings { get; private set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public FilterDisplaySettings FilterDisplaySettings { get; set; }

        /// <summary>
        /// A null dictionary counts as zero arrays.
        /// </summary>
        [YAXDontSerialize]
        public int Count => FilterParameters?.Count ?? 0;

        public override string GetXmlString()
        {
            return new YAXSerializer(typeof(FilterSettings)).Serialize(this);
        }

        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out FilterSettings settings)
        {
            // Under ThrowErrorsOnly, only errors raise exceptions, and fields marked Ignore may
            // simply be absent.
            var result = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
            // Empty or absent filter parameters are replaced by the same single default entry that
            // the constructor creates.
            if (result.IsOK() && (settings.FilterParameters == null || settings.FilterParameters.Count == 0))
            {
                settings.FilterParameters = new Dictionary<string, FilterParameter> { { "DummySerial", new FilterParameter() } };
            }

            // XML without display settings gets fresh defaults instead of null.
            if (result.IsOK() && settings.FilterDisplaySettings == null)
            {
                settings.FilterDisplaySettings = new FilterDisplaySettings();
            }

            return result;
        }
    }
}

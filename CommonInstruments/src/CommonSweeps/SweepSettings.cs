/*
 * Defines the averaging modes and the sweep instrument settings that are written to and read from
 * XML with YAXLib. SweepsSettings builds its defaults in the constructor, including the offered
 * pre-trigger, post-trigger and average window values, which are marked not to be serialized and
 * so come only from the constructors. GetXmlString writes the object out. FromXmlString reads it
 * back and then replaces a null trigger dictionary, headstage offset dictionary, average settings
 * or average display settings with a fresh default, so those members are non-null after a
 * successful load.
 */
using Branelor.Tools;
using BranelorDisplayControls.SweepsDisplay;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Utilities;
using System;
using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonSweeps
{
    /// <summary>
    /// Averager's constructor throws for Disabled, so only AverageLastN and SumUp can drive one.
    /// </summary>
    public enum AverageType
    {
        Disabled,
        AverageLastN,
        SumUp
    }
    public class AverageSettings
    {
        public const int DefaultNumberOfAverageWindows = 5;
        /// <summary>
        /// The offered window counts are rebuilt by the constructor and left out of the XML.
        /// </summary>
        [YAXDontSerialize]
        public List<int> AvailableNumberOfAverageWindows { get; }
        //=================================================
        public AverageSettings()
        {
            AvailableNumberOfAverageWindows = new List<int>
            {
                2, 3, 4, 5, 6, 7, 8, 9, 10, 15, 20
            };

            AverageType = AverageType.Disabled;
            // The default of 5 is one of the offered counts.
            NumberOfAverageWindows = DefaultNumberOfAverageWindows;
        }
        //=================================================
        public AverageType AverageType { get; set; }
        public int NumberOfAverageWindows { get; set; }
    }
    public class SweepsSettings : InstrumentSettings
    {
        //================================================
        public const long DefaultPreTrigger = 0;
        public const long DefaultPostTrigger = 100;
        //================================================
        public SweepsSettings()
        {
            // Stamps the settings format version on the base class before the rest is set up.
            base.Version = 1;

            SetDefaultTriggerSetup();

            // Like the post-trigger list, this list is excluded from XML, so each instance gets it
            // only here.
            AvailablePreTrigger = new List<long>
            {
                0, 1, 2, 5 , 10, 20, 30, 40, 50
            };

            AvailablePostTrigger = new List<long>
            {
                10, 20, 30, 40, 50, 60, 70, 80, 90, 100,
                200, 300, 400, 500, 600, 700, 800, 900,
                1000
            };

            // The sweep and average views get separate display settings instances, so changing one
            // does not affect the other.
            SweepsDisplaySettings = new SweepsDisplaySettings();

            AverageDisplaySettings = new SweepsDisplaySettings();

            AverageSettings = new AverageSettings();
        
            HeadstageOffsetDictionary = new Dictionary<string, int>();
        }
        //================================================
        void SetDefaultTriggerSetup()
        {
            // Holds a single placeholder entry keyed "DummySerial" with a default TriggerSetup;
            // FromXmlString reuses this method when the loaded dictionary is null.
            TriggerSetupDictionary = new Dictionary<string, TriggerSetup>()
                {
                    { "DummySerial", new TriggerSetup() }
                };
        }
        /// <summary>
        /// Serializes every property not marked YAXDontSerialize, using the element names and
        /// dictionary layouts set by the attributes below.
        /// </summary>
        public override string GetXmlString()
        {
            // Serialize non default constructed settings
            YAXSerializer serializer = new YAXSerializer(typeof(SweepsSettings));

            // create a fully serialized xml string (including comments if any) of the calling object.
            return serializer.Serialize(this);
        }

        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SweepsSettings settings)
        {
            // The repairs below run only when deserialization reports success, and the result is
            // returned unchanged either way.
            ResultTuple result = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);

            if (result.IsOK())
            {
                // Members marked YAXErrorIfMissed with Ignore and a null default come back null
                // when their element is absent, so each one is replaced with its constructor
                // default here.
                if (settings.TriggerSetupDictionary == null)
                {
                    settings.SetDefaultTriggerSetup();
                }

                if (settings.HeadstageOffsetDictionary == null)
                {
                    settings.HeadstageOffsetDictionary = new Dictionary<string, int>();
                }
                if (settings.AverageSettings == null)
                {
                    settings.AverageSettings = new AverageSettings();
                }
                if (settings.AverageDisplaySettings == null)
                {
                    settings.AverageDisplaySettings = new SweepsDisplaySettings();
                    // A rebuilt average display also gets SetDefaultValuesIfNull, which the
                    // constructor path does not call.
                    settings.AverageDisplaySettings.SetDefaultValuesIfNull();
                }
            }
            return result;
        }
        //================================================
        #region public properties

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        /// <summary>
        /// When these flags are absent from the XML they load as false.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }
        
        /// <summary>
        /// Each entry is written as an Array element with the key in a Name attribute and the
        /// offset in a child element.
        /// </summary>
        [YAXDictionary(EachPairName = "Array",
                        KeyName = "Name",
                        ValueName = "Offset",
                        SerializeKeyAs = YAXNodeTypes.Attribute,
                        SerializeValueAs = YAXNodeTypes.Element)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public Dictionary<string, int> HeadstageOffsetDictionary { get; private set; }

        [YAXDontSerialize]
        public List<long> AvailablePreTrigger { get; }
        [YAXDontSerialize]
        public List<long> AvailablePostTrigger { get; }

        public SweepsDisplaySettings SweepsDisplaySettings { get; private set; }

        /// <summary>
        /// The private setters still let the static FromXmlString assign defaults, because it is
        /// inside the class.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public SweepsDisplaySettings AverageDisplaySettings { get; private set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public AverageSettings AverageSettings { get; private set; }

        /// <summary>
        /// Written under the element name TriggerSetupPerArray, with each entry as an Array element
        /// that has a Name attribute and a TriggerSetup child.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Array",
                        KeyName = "Name",
                        ValueName = "TriggerSetup",
                        SerializeKeyAs = YAXNodeTypes.Attribute,
                        SerializeValueAs = YAXNodeTypes.Element)]
        [YAXSerializeAs("TriggerSetupPerArray")]
        public Dictionary<string, TriggerSetup> TriggerSetupDictionary { get; set; }

        /// <summary>
        /// When this flag is absent from the XML it loads as false, like the layout flags.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsNotificationVisibleInApplication { get; set; }

        #endregion
        //================================================
    }
}

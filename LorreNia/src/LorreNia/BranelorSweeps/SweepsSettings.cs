/*
 * Holds the sweeps instrument settings and moves them to and from XML with YAXLib. The constructor
 * fills every field with defaults: one trigger setup under a localized key, fixed pre- and
 * post-trigger choice lists, new display settings and an empty headstage offset dictionary.
 * GetXmlString writes the object out, and FromXmlString reads it back. After a successful read,
 * FromXmlString restores either dictionary that the XML left null, so callers get non-null
 * dictionaries from both the constructor and the loader.
 */
using System.Collections.Generic;
using YAXLib;
using BranelorDisplayControls.SweepsDisplay;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Utilities;
using MeaTools_Localization;

namespace LorreNia.BranelorSweeps
{
    public class SweepsSettings : InstrumentSettings
    {
        /// <summary>
        /// The defaults match entries of the choice lists built in the constructor: 0 is the first
        /// pre-trigger value and 100 is a post-trigger value.
        /// </summary>
        public const long DefaultPreTrigger = 0;
        public const long DefaultPostTrigger = 100;
        public const string TriggerEventDefault = "N/A";

        private bool _isMultiLinearLayout;

        /// <summary>
        /// When the element is missing from the XML, the flag reads as false and no error is
        /// raised.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout
        {
            get { return _isMultiLinearLayout; }
            set { _isMultiLinearLayout = value; }
        }

        private bool _isMultiWellLayout;

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout
        {
            get { return _isMultiWellLayout; }
            set { _isMultiWellLayout = value; }
        }

        /// <summary>
        /// Non-null once the constructor or a successful FromXmlString has run.
        /// </summary>
        private Dictionary<string, int> _headstageOffsetDictionary;

        /// <summary>
        /// Dictionary of stimulations headstages name and offset pairs.
        /// 
        /// Note: It should be initiated for each new HS Array to prevent adding of the same key
        /// </summary>
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", ValueName = "Offset", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public Dictionary<string, int> HeadstageOffsetDictionary
        {
            get { return _headstageOffsetDictionary; }
            set { _headstageOffsetDictionary = value; }
        }

        /// <summary>
        /// Not serialized, so every instance gets the constructor's fixed list rather than values
        /// from XML.
        /// </summary>
        private readonly List<long> _availablePreTrigger;

        [YAXDontSerialize]
        public List<long> AvailablePreTrigger
        {
            get { return _availablePreTrigger; }
        }

        private readonly List<long> _availablePostTrigger;

        [YAXDontSerialize]
        public List<long> AvailablePostTrigger
        {
            get { return _availablePostTrigger; }
        }

        /// <summary>
        /// The setter is private, so only the constructor or the serializer assigns this object.
        /// </summary>
        private SweepsDisplaySettings _sweepsDisplaySettings;
        public SweepsDisplaySettings SweepsDisplaySettings
        {
            get { return _sweepsDisplaySettings; }
            private set { _sweepsDisplaySettings = value; }
        }

        /// <summary>
        /// A missing element yields null, which FromXmlString then replaces with the default
        /// dictionary.
        /// </summary>
        private Dictionary<string, TriggerSetup> _triggerSetupDictionary;

        [YAXSerializeAs(@"TriggerSetupPerArray")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", ValueName = "TriggerSetup", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        public Dictionary<string, TriggerSetup> TriggerSetupDictionary
        {
            get { return _triggerSetupDictionary; }
            set { _triggerSetupDictionary = value; }
        }

        private bool _isNotificationVisibleInApplication;

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsNotificationVisibleInApplication
        {
            get { return _isNotificationVisibleInApplication; }
            set { _isNotificationVisibleInApplication = value; }
        }

        public SweepsSettings()
            : base()
        {
            // Set before the defaults are built and written out with the rest of the object.
            Version = 1;

            //  configure default trigger property
            setUpDefaultTriggerPropertyDictionaries();

            _availablePreTrigger = new List<long> { 0, 1, 2, 5, 10, 20, 30, 40, 50 };
            _availablePostTrigger = new List<long> { 10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000 };
            SweepsDisplaySettings = new SweepsDisplaySettings();

            HeadstageOffsetDictionary = new Dictionary<string,int>();

            
        }

        /// <summary>
        /// Replaces the whole dictionary with a single entry, so any existing trigger setups are
        /// discarded.
        /// </summary>
        private void setUpDefaultTriggerPropertyDictionaries()
        {
            TriggerSetupDictionary = new Dictionary<string, TriggerSetup>
            {
                {Loc.Localizer_RentaVel_2.td(30619) , new TriggerSetup()}
            };
        }

        public override string GetXmlString()
        {
            // Skips the two choice lists marked YAXDontSerialize and includes the nested display
            // and trigger setups.
            string rv = new YAXLib.YAXSerializer(typeof(SweepsSettings)).Serialize(this);
            return rv;
        }

        public static Branelor.Tools.ResultTuple FromXmlString(string xmlSettingsNodeString, out SweepsSettings settings)
        {
            // Uses the ThrowErrorOnly policy, so a missing element falls back to its DefaultValue
            // instead of failing the read.
            var rv = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowErrorOnly);

            // The dictionary repair runs only on a successful read, because settings is not relied
            // on otherwise.
            if (rv.IsOK())
            {
                // Checkmark for older versions, where the dictionaries did not exist.
                if (settings.TriggerSetupDictionary == null)
                    settings.setUpDefaultTriggerPropertyDictionaries();
                // With DefaultValue = null, a missing element overwrites the constructor's empty
                // dictionary with null, so a fresh one is assigned here.
                if (settings.HeadstageOffsetDictionary == null)
                    settings.HeadstageOffsetDictionary = new Dictionary<string, int>();
            }
            return rv;
        }
    }
}

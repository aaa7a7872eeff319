using Branelor.Tools;
using YAXLib;
using BranelorDisplayControls.PsthDisplay;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Utilities;
using System.Collections.Generic;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// Persisted instrument settings for the PSTH tool. Trigger window values are in ms.
    /// </summary>
    public class PsthInstrumentSettings : InstrumentSettings
    {
        #region Constants

        /// <summary>
        ///     Default value and fallback for the PreTrigger in ms.
        /// </summary>
        public const long DefaultPreTrigger = 0;

        /// <summary>
        ///     Default value and fallback for the PostTrigger in ms.
        /// </summary>
        public const long DefaultPostTrigger = 100;

        #endregion

        #region Properties

        /// <summary>
        /// Missing nodes are ignored on load, so settings files without this node can still be
        /// read.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = default)]
        public PsthAnalyzerSettings PsthAnalyzerSettings { get; set; }

        /// <summary>
        ///     Stores information whether multi-linear layout is used or not.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        /// <summary>
        ///     Stores information whether multi-well layout is used or not.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }

        /// <summary>
        /// Since version 1.0.4.800 we are saving the HeadstageOffset to be able to 
        /// reconstruct how the triggerstream queues were handled.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = default)]
        [YAXDictionary(
            EachPairName = "Array",
            KeyName = "Name",
            ValueName = "Offset",
            SerializeKeyAs = YAXNodeTypes.Attribute,
            SerializeValueAs = YAXNodeTypes.Element
        )]
        public Dictionary<string, int> HeadstageOffsetDictionary { get; private set; }

        /// <summary>
        /// The choice lists are rebuilt by the constructor and not written to XML, so changing them
        /// in code takes effect even for settings files saved earlier.
        /// </summary>
        [YAXDontSerialize]
        public List<long> AvailablePreTrigger { get;  } 
        [YAXDontSerialize]
        public List<long> AvailablePostTrigger { get; }
        
        /// <summary>
        /// Psth display settings of the Psth view.
        /// </summary>
        public PsthDisplaySettings PsthDisplaySettings { get; private set; }

        /// <summary>
        ///     Dictionary containing the TriggerSetup for each serial number.
        /// </summary>
        [YAXSerializeAs("TriggerSetupPerArray")]
        [YAXDictionary(EachPairName = "Array", 
            KeyName = "Name", 
            ValueName = "TriggerSetup", 
            SerializeKeyAs = YAXNodeTypes.Attribute, 
            SerializeValueAs = YAXNodeTypes.Element)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = default)]
        public Dictionary<string, TriggerSetup> TriggerSetupDictionary { get; set; }

        /// <summary>
        /// Missing in older files, in which case it reads as false.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsNotificationVisibleInApplication { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        ///     Constructor.
        /// </summary>
        public PsthInstrumentSettings()
        {
            // Marks the settings format written by this class.
            Version = 2;
            // Starts with a single placeholder entry, so the dictionary is never empty before real
            // serial numbers are known.
            SetDefaultTriggerSetup();
            // The pre-trigger choices reuse DefaultPostTrigger (100 ms) as one entry, so both
            // lists contain 100.
            AvailablePreTrigger = new List<long>() { 0, 1, 2, 5, 10, 20, 30, 40, 50, DefaultPostTrigger, 200 };
            // Must contain DefaultPostTrigger, because the view model falls back to that value and
            // should find it in this list.
            AvailablePostTrigger = new List<long>() { 10, 20, 30, 40, 50, 60, 70, 80, 90, DefaultPostTrigger, 200, 300, 400, 500, 600, 700, 800, 900, 1000, 2000, 3000, 4000, 5000 };
            HeadstageOffsetDictionary = new Dictionary<string, int>();
            PsthAnalyzerSettings = new PsthAnalyzerSettings();
            PsthDisplaySettings = new PsthDisplaySettings();
        }

        /// <summary>
        ///     Sets the default trigger setup.
        /// </summary>
        private void SetDefaultTriggerSetup()
        {
            TriggerSetupDictionary = new Dictionary<string, TriggerSetup>
            {
                {"DummySerial", new TriggerSetup()}
            };
        }

        #endregion
        #region Public Methods

        /// <summary>
        ///     Reads the settings from an existing XML string.
        ///     IMPORTANT: On Error a default instance will be returned.
        /// </summary>
        public new static ResultTuple FromXmlString(string xmlSettingsNodeString, out PsthInstrumentSettings settings)
        {
            // On success, settings holds the loaded instance. The method's own summary says a
            // default instance is returned on error.
            var result = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings);
        
            // If deserializing from string had worked - re-initialize the HeadstageOffsetDictionary, if it was set to null in the settings file
            if (result.IsOK() && settings.HeadstageOffsetDictionary == null)
                settings.HeadstageOffsetDictionary = new Dictionary<string, int>();

            // Files written without trigger setups get the default one, which keeps the window.
            if (result.IsOK() && settings.TriggerSetupDictionary == null)
                settings.SetDefaultTriggerSetup();
        
            // The caller should check result before relying on the loaded values.
            return result;
        }

        #endregion

        #region Overrides

        /// <summary>
        ///     Converts the settings into an XML string.
        /// </summary>
        public override string GetXmlString()
        {
            // Serializes as PsthInstrumentSettings even though the base class declares the method,
            // so the derived properties are written.
            var serializer = new YAXSerializer(typeof(PsthInstrumentSettings));

            return serializer.Serialize(this);
        }

        #endregion
    }
}

using System.Collections.Generic;
using Branelor.Tools;
using BranelorDisplayControls;
using BranelorDisplayControls.BurstAnalyzerDisplay;
using BranelorDisplayControls.BurstAnalyzerParameterDisplay;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using YAXLib;
using BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay;

namespace CommonInstruments.CommonBurstAnalyzer
{
    /// <summary>
    /// Persisted settings of the burst analyzer: per-array spike burst detector thresholds and
    /// network burst thresholds, each keyed by serial number, plus display, export and parameter
    /// selection state.
    /// </summary>
    public class BurstAnalyzerSettings : InstrumentSettings
    {
        #region constructor

        public BurstAnalyzerSettings()
        {
            // Written into the XML, so a change here alters what is stored with the settings.
            Version = 3;

            // Gives both detector dictionaries a placeholder entry so a newly created instance
            // never holds null dictionaries.
            SetDefaultDetectorSettings();

            BurstAnalyzerDisplaySettings = new BurstAnalyzerDisplaySettings();
            BurstAnalyzerParameterDisplaySettings = new BurstAnalyzerParameterDisplaySettings();
            NetworkBurstAnalyzerParameterDisplaySettings = new NetworkBurstAnalyzerParameterDisplaySettings();

            // The spike frequency in a burst is the only analyzer parameter selected by default;
            // the list has a private setter, so callers change its contents, not the reference.
            AnalyzerParameters = new List<GalteLio.Parameter.EnBurstAnalyzerParameter> { GalteLio.Parameter.EnBurstAnalyzerParameter.Frequency };
        }

        #endregion

        #region properties

        /// <summary>
        /// "True" if settings within a multiple-well burst detector (MBD) chamber stored using "DetectorSettings" should be applied for all wells of that chamber
        /// "False" if settings within MBD chamber and well should be applied for individual wells which are part of that chamber
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        /// <summary>
        /// "True" if burst detection should be handled as several well detections based on well coordinates for each chamber
        /// "False" if burst detection should be handled as a whole chamber detection each time a "Clear" is requested
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }

        /// <summary>
        /// Each entry is stored as a "Detector" element with the serial number as an attribute. A
        /// missing node leaves the value null, which FromXmlString repairs.
        /// </summary>
        [YAXDictionary(EachPairName = "Detector", KeyName = "SerialNumber", ValueName = "Settings",
            SerializeKeyAs = YAXNodeTypes.Attribute)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXSerializeAs("DetectorSettings")]
        public Dictionary<string, BurstDetectorSettings> DetectorSettings { get; set; }

        /// <summary>
        /// A missing node deserializes to null. FromXmlString does not repair this dictionary, so
        /// it can stay null after loading.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Detector", KeyName = "SerialNumber",
            ValueName = "Settings",
            SerializeKeyAs = YAXNodeTypes.Attribute)]
        [YAXSerializeAs("NetworkBurstDetectorSettings")]
        public Dictionary<string, NetworkBurstDetectorSettings> NetworkBurstDetectorSettings { get; set; }

        public BurstAnalyzerDisplaySettings BurstAnalyzerDisplaySettings { get; private set; }

        public BurstAnalyzerParameterDisplaySettings BurstAnalyzerParameterDisplaySettings { get; private set; }

        /// <summary>
        /// Older XML without this node loads as null, and the view model passes that value on to
        /// the network display unchanged.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public NetworkBurstAnalyzerParameterDisplaySettings NetworkBurstAnalyzerParameterDisplaySettings
        {
            get;
            set;
        }

        public List<GalteLio.Parameter.EnBurstAnalyzerParameter> AnalyzerParameters { get; private set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsOnlineExportEnabled { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = "")]
        public string BaseFileName { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Replaces both dictionaries; the repair in FromXmlString puts back any network entries
        /// already loaded.
        /// </summary>
        private void SetDefaultDetectorSettings()
        {
            DetectorSettings = new Dictionary<string, BurstDetectorSettings>
            {
                {"DummySerial", new BurstDetectorSettings(true)}
            };

            NetworkBurstDetectorSettings = new Dictionary<string, NetworkBurstDetectorSettings>
            {
                {"DummySerial", new NetworkBurstDetectorSettings(true)}
            };
        }

        public override string GetXmlString()
        {
            var yaxs = new YAXSerializer(typeof(BurstAnalyzerSettings));
            return yaxs.Serialize(this);
        }

        /// <summary>
        /// Fills in default detector settings only when deserialization succeeded and
        /// DetectorSettings came back null. A non-null but empty dictionary is kept as it is.
        /// </summary>
        public ResultTuple FromXmlString(string xmlSettingsNodeString, out BurstAnalyzerSettings settings)
        {
            // Warnings and errors are both treated as failures, so settings is examined only after
            // IsOK.
            var result = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
            // The IsOK check comes first, so settings is never dereferenced after a failed parse.
            if (result.IsOK() && settings.DetectorSettings == null)
            {
                var loadedNetworkSettings = settings.NetworkBurstDetectorSettings;
                settings.SetDefaultDetectorSettings();
                if (loadedNetworkSettings != null)
                    settings.NetworkBurstDetectorSettings = loadedNetworkSettings;
            }

            return result;
        }
        #endregion
    }
}

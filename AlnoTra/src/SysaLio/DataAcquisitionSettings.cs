/*
 * Holds the data acquisition plugin's configuration: per-type channel state maps, the MEA
 * selection and its per-headstage layouts, and layout, auxiliary, display, realtime feedback,
 * digital out and video sync sub-settings, plus file paths that are only kept at runtime.
 * Persistence goes through YAX serialization, with attributes choosing which properties are
 * skipped and which may be absent from the XML. The nested XmlHandler is bound to one instance by
 * the constructor. It writes that instance to XML, and it loads by deserializing a fresh instance
 * and copying its members into the bound one, so existing references to the settings object keep
 * working. Most query helpers read into RealtimeFeedbackSettings or
 * SelectedMeaLayoutsForHeadstages without null checks, so those must be set before the helpers are
 * called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AlnoTra.SysaLio.DigitalOut;
using AlnoTra.SysaLio.RealtimeFeedback;
using AlnoTra.SysaLio.W2100VideoSync;
using GalteLio.Layout;
using BranelorUserControls;
using BranelorDisplayControls;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using YAXLib;

namespace AlnoTra.SysaLio
{
    /// <summary>
    /// Version, IsInstrumentWindowOpen and UserDefinedName are inherited from
    /// DeviceInstrumentSettings, and are set or copied here alongside the class's own members.
    /// </summary>
    public class DataAcquisitionSettings : DeviceInstrumentSettings
    {
        /// <summary>
        /// There is one handler per settings object, created in the constructor and pointing back
        /// at this instance.
        /// </summary>
        private readonly XmlHandler _xmlHandler;

        private string _pathToConfigFiles;
        private string _userConfigFilePath;
        private string _pathToCustomLayouts;
        private string _ge2100CalibrationFilePath;
        private string _firmwareFilePath;
        /// <summary>
        /// Only XmlHandler.LoadFromXmlString assigns this, using the Version read from the XML,
        /// while Version itself keeps the constructor's value. A file written at version 1
        /// therefore leaves VersionDeserialized at 1 and Version at 3.
        /// </summary>
        private int _versionDeserialized;
        private ChannelStateMap _electrodeChannelStateMap;
        private ChannelStateMap _auxiliaryChannelStateMap;
        private ChannelStateMap _digitalChannelStateMap;

        /// <summary>
        /// The maps from here on are marked so that XML lacking them still deserializes, leaving
        /// them null, so consumers must tolerate null for each of them.
        /// </summary>
        private ChannelStateMap _feedbackChannelStateMap;
        private ChannelStateMap _stgSidebandChannelStateMap;
        private ChannelStateMap _scuChannelStateMap;
        private ChannelStateMap _qualitySidebandChannelStateMap;
        private ChannelStateMap _gyroChannelStateMap;
        private ChannelStateMap _accChannelStateMap;
        private ChannelStateMap _optoStimChannelStateMap;
        private ChannelStateMap _peltavikQualityChannelStateMap;
        private MeaIdentifier _selectedMeaID;
        private MeaLayoutsForHeadstages _selectedMeaLayoutsForHeadstages;
        private MeaLayoutsForHeadstages _selectedMeaLayoutsForHeadstagesDeserialized;
        private MultiwellLayoutSettings _multiwellLayoutSettings;
        private AuxiliaryChannelsSettings _auxiliaryChannelsSettings;
        private DaqDisplaySettings _daqDisplaySettings;
        private RealtimeFeedbackSettings _realtimeFeedbackSettings;
        private DigitalOutSettings _digitalOutSettings;
        private bool _isTimerAllowed;
        private W2100VideoSyncSettings _videoSyncSettings;

        /// <summary>
        /// The path properties are excluded from serialization and are not touched by loading, so
        /// the host must assign them after creating or loading the settings.
        /// </summary>
        [YAXDontSerialize] public string PathToConfigFiles
        {
            get { return _pathToConfigFiles; }
            set { _pathToConfigFiles = value; }
        }

        [YAXDontSerialize] public string UserConfigFilePath
        {
            get { return _userConfigFilePath; }
            set { _userConfigFilePath = value; }
        }

        [YAXDontSerialize] public string PathToCustomLayouts
        {
            get { return _pathToCustomLayouts; }
            set { _pathToCustomLayouts = value; }
        }

        [YAXDontSerialize] public string GE2100CalibrationFilePath
        {
            get { return _ge2100CalibrationFilePath; }
            set { _ge2100CalibrationFilePath = value; }
        }

        [YAXDontSerialize] public string FirmwareFilePath
        {
            get { return _firmwareFilePath; }
            set { _firmwareFilePath = value; }
        }

        /// <summary>
        /// This property gets the version number from a settings object that is deserialized from an XML string.
        /// </summary>
        [YAXDontSerialize] public int VersionDeserialized
        {
            get { return _versionDeserialized; }
            // The private setter is still reachable from the nested XmlHandler, because nested
            // types can use the outer type's private members.
            private set { _versionDeserialized = value; }
        }

        public ChannelStateMap ElectrodeChannelStateMap
        {
            get { return _electrodeChannelStateMap; }
            set { _electrodeChannelStateMap = value; }
        }

        public ChannelStateMap AuxiliaryChannelStateMap
        {
            get { return _auxiliaryChannelStateMap; }
            set { _auxiliaryChannelStateMap = value; }
        }

        public ChannelStateMap DigitalChannelStateMap
        {
            get { return _digitalChannelStateMap; }
            set { _digitalChannelStateMap = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ChannelStateMap FeedbackChannelStateMap
        {
            get { return _feedbackChannelStateMap; }
            set { _feedbackChannelStateMap = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ChannelStateMap StgSidebandChannelStateMap
        {
            get { return _stgSidebandChannelStateMap; }
            set { _stgSidebandChannelStateMap = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ChannelStateMap ScuChannelStateMap
        {
            get { return _scuChannelStateMap; }
            set { _scuChannelStateMap = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ChannelStateMap QualitySidebandChannelStateMap
        {
            get { return _qualitySidebandChannelStateMap; }
            set { _qualitySidebandChannelStateMap = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ChannelStateMap GyroChannelStateMap
        {
            get { return _gyroChannelStateMap; }
            set { _gyroChannelStateMap = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ChannelStateMap AccChannelStateMap
        {
            get { return _accChannelStateMap; }
            set { _accChannelStateMap = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ChannelStateMap OptoStimChannelStateMap
        {
            get { return _optoStimChannelStateMap; }
            set { _optoStimChannelStateMap = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ChannelStateMap PeltavikQualityChannelStateMap
        {
            get { return _peltavikQualityChannelStateMap; }
            set { _peltavikQualityChannelStateMap = value; }
        }

        /// <summary>
        /// The constructor gives this a fresh object. Loading mutates that object in place rather
        /// than replacing it, and the headstage setters and the legacy-file default both read from
        /// it.
        /// </summary>
        public MeaIdentifier SelectedMeaID
        {
            get { return _selectedMeaID; }
            set { _selectedMeaID = value; }
        }

        /// <summary>
        /// This serialized property holds information about what layouts are configured for different connected 
        /// headstages, which are identified by headstage item serial numbers.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public MeaLayoutsForHeadstages SelectedMeaLayoutsForHeadstages
        {
            get { return _selectedMeaLayoutsForHeadstages; }
            set { _selectedMeaLayoutsForHeadstages = value; }
        }
        
        /// <summary>
        /// This property which is not serialized is used to make a temporary handle for
        /// SelectedMeaLayoutsForHeadstages property.
        /// </summary>
        [YAXDontSerialize]
        public MeaLayoutsForHeadstages SelectedMeaLayoutsForHeadstagesDeserialized
        {
            get { return _selectedMeaLayoutsForHeadstagesDeserialized; }
            set { _selectedMeaLayoutsForHeadstagesDeserialized = value; }
        }

        public MultiwellLayoutSettings MultiwellLayoutSettings
        {
            get { return _multiwellLayoutSettings; }
            set { _multiwellLayoutSettings = value; }
        }

        public AuxiliaryChannelsSettings AuxiliaryChannelsSettings
        {
            get { return _auxiliaryChannelsSettings; }
            set { _auxiliaryChannelsSettings = value; }
        }

        public DaqDisplaySettings DaqDisplaySettings
        {
            get { return _daqDisplaySettings; }
            set { _daqDisplaySettings = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public RealtimeFeedbackSettings RealtimeFeedbackSettings
        {
            get { return _realtimeFeedbackSettings; }
            set { _realtimeFeedbackSettings = value; }
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public DigitalOutSettings DigitalOutSettings
        {
            get { return _digitalOutSettings; }
            set { _digitalOutSettings = value; }
        }

        /// <summary>
        /// This is not serialized and loading does not copy it, so it keeps its runtime value, true
        /// after construction.
        /// </summary>
        [YAXDontSerialize]
        public bool IsTimerAllowed
        {
            get => _isTimerAllowed;
            set => _isTimerAllowed = value;
        }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public W2100VideoSyncSettings VideoSyncSettings
        {
            get => _videoSyncSettings;
            set => _videoSyncSettings = value;
        }
        
        public XmlHandler SettingsXmlHandler => _xmlHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAcquisitionSettings"/> class.
        /// The Data Acquisition instrument plugin settings aggregation.
        /// </summary>
        public DataAcquisitionSettings()
        {
            // Loading compares the file's version against 1 to decide whether per-headstage
            // layouts exist in the XML.
            Version = 3;
            PathToConfigFiles = null;
            // AuxiliaryChannelsSettings, SelectedMeaLayoutsForHeadstages and the channel state
            // maps are not created here. They stay null until they are loaded or assigned, so the
            // auxiliary and headstage helpers throw on a freshly constructed instance.
            SelectedMeaID = new MeaIdentifier();
            MultiwellLayoutSettings = new MultiwellLayoutSettings();
            DaqDisplaySettings = new DaqDisplaySettings();
            RealtimeFeedbackSettings = new RealtimeFeedbackSettings();
            VideoSyncSettings = new W2100VideoSyncSettings();
            DigitalOutSettings = new DigitalOutSettings();
            IsTimerAllowed = true;

            // The handler keeps only the reference, so GetXmlString serializes the state at call
            // time, not at construction time.
            _xmlHandler = new XmlHandler(this);
        }

        /// <summary>
        /// Returns the deserialization status, and through the out parameter a new instance.
        /// LoadFromXmlString relies on this to get a temporary copy before copying its members
        /// over.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out DataAcquisitionSettings settings)
        {
            return YaxSerialization.FromXmlString(xmlString, out settings);
        }

        public override string GetXmlString()
        {
            return SettingsXmlHandler.GetXmlString();
        }

        /// <summary>
        /// Only enabled configurations are included, so EnabledState is always true. Configs {HW 3
        /// enabled "A", HW 5 disabled "B"} give {3: (true, "A")}. Two enabled entries with the same
        /// HardwareID make Dictionary.Add throw ArgumentException.
        /// </summary>
        public Dictionary<int, (bool EnabledState, string Name)> GetSelectedAuxiliaryHardwareIDs()
        {
            var hardwareIDs = new Dictionary<int, (bool, string)>();

            foreach (AuxiliaryChannelSettings state in AuxiliaryChannelsSettings.AuxiliaryChannelConfigurations.Values)
            {
                if (!state.Enabled) continue;

                hardwareIDs.Add(state.HardwareID, (state.Enabled, state.Name));
            }

            return hardwareIDs;
        }

        /// <summary>
        /// Every configuration is included whatever its Enabled flag, and the flag reported is
        /// always true rather than the actual state. Duplicate HardwareIDs throw, as in
        /// GetSelectedAuxiliaryHardwareIDs.
        /// </summary>
        public Dictionary<int, Tuple<bool, string>> GetAllAuxiliaryHardwareIDs()
        {
            var hardwareIDs = new Dictionary<int, Tuple<bool, string>>();

            foreach (AuxiliaryChannelSettings state in AuxiliaryChannelsSettings.AuxiliaryChannelConfigurations.Values)
            {
                hardwareIDs.Add(state.HardwareID, Tuple.Create(true, state.Name));
            }

            return hardwareIDs;
        }

        /// <summary>
        /// Like most helpers below, this throws if RealtimeFeedbackSettings or its filter settings
        /// are null, which a load can produce because the property may be missing from the XML.
        /// </summary>
        public bool IsRtFeedbackLowPassOn()
        {
            return RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassOn;
        }

        public bool IsRtFeedbackHighPassOn()
        {
            return RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassOn;
        }

        public void SetRtFeedbackHighPass(bool on)
        {
            RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassOn = on;
        }

        public bool IsRtFeedbackBandpassOn()
        {
            return RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassOn;
        }

        /// <summary>
        /// The null-conditional chain reports missing feedback settings as off. GetRtFeedbackOn
        /// reads the same flag but throws on null instead.
        /// </summary>
        public bool IsRtFeedbackOn()
        {
            return RealtimeFeedbackSettings?.RealtimeFeedbackFilterSettings?.RealtimeFeedbackOn ?? false;
        }

        /// <summary>
        /// A null threshold collection counts as empty. With falling null and rising holding one
        /// value, the result is true, and it is false only when both are null or empty.
        /// </summary>
        public bool HasAnyRtFeedbackThresholds()
        {
            return (RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue?.Any() ?? false) ||
                   (RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue?.Any() ?? false);
        }

        public int GetRtFeedbackFilterOrder()
        {
            return RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.FilterOrder;
        }

        public int GetNumberOfRtFeedbackDigitalChannels()
        {
            return RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.NumberOfDigitalChannels;
        }

        /// <summary>
        /// digChannel must be a valid index into the logic settings' ChannelStateMap; only hwID is
        /// tested for presence.
        /// </summary>
        public bool IsRtFeedbackHardwareIDPresentForDigitalChannel(int digChannel, int hwID)
        {
            return RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.ChannelStateMap[digChannel].ChannelIDs
                .ContainsKey(hwID);
        }

        /// <summary>
        /// This reads the hwID entry directly, so call
        /// IsRtFeedbackHardwareIDPresentForDigitalChannel first when hwID might be absent.
        /// </summary>
        public bool IsRtFeedbackDigitalChannelSelected(int digChannel, int hwID)
        {
            return RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.ChannelStateMap[digChannel].ChannelIDs[hwID] ==
                ChannelStateMap.EnChannelState.Selected;
        }

        /// <summary>
        /// Returns null when either the feedback settings or the logic settings are null.
        /// </summary>
        public List<MultiwellLayoutSettings> GetRtFeedbackLayoutSettings()
        {
            return RealtimeFeedbackSettings?.RealtimeFeedbackLogicSettings?.MultiwellLayoutSettings;
        }

        public DetectionType GetRtFeedbackDetectionType()
        {
            return RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Detection;
        }

        public bool GetRtFeedbackOn()
        {
            return RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn;
        }

        /// <summary>
        /// Copies the values of the shared SelectedMeaID into the entry for serialNumber, which
        /// must already be in MeaLayoutInfos. The entry's existing Mea object is updated, not
        /// replaced.
        /// </summary>
        public void SetSelectedMeaIDForCurrentSelectedHeadstage(string serialNumber, int numberOfChannels)
        {
            // Update Name and ID both, because New empty configuration might have had different naming than loaded one, and we want to set it
            SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[serialNumber].Mea.MeaID = SelectedMeaID.MeaID;
            SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[serialNumber].Mea.MeaName = SelectedMeaID.MeaName;
            SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[serialNumber].NumberOfElectrodeChannels = numberOfChannels;
        }

        /// <summary>
        /// Same as the method above, but it copies the values from meaID; the caller's object
        /// itself is not stored.
        /// </summary>
        public void SetSelectedMeaIDForHeadstage(MeaIdentifier meaID, string serialNumber, int numberOfChannels)
        {
            // Update Name and ID both, because New empty configuration might have had different naming than loaded one, and we want to set it
            SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[serialNumber].Mea.MeaID = meaID.MeaID;
            SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[serialNumber].Mea.MeaName = meaID.MeaName;
            SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[serialNumber].NumberOfElectrodeChannels = numberOfChannels;
        }

        /// <summary>
        /// serialNumber must be a key of MeaLayoutInfos, otherwise the indexer lookup fails.
        /// </summary>
        public MeaIdentifier GetSelectedMeaIDForCurrentSelectedHeadstage(string serialNumber)
        {
            return SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[serialNumber].Mea;
        }

        /// <summary>
        /// The dictionary's enumeration order decides which entry counts as first. Entries whose
        /// key is not a valid ME2100 headstage serial number are skipped. With no match, or an
        /// empty map, the result is -1.
        /// </summary>
        public int GetConnectorIndexOfFirstFoundSelectedMeaLayout()
        {
            int connectorIndex = -1; // If not found, default to -1.

            foreach (var isolMeaLayoutInfo in SelectedMeaLayoutsForHeadstages.MeaLayoutInfos)
            {
                if (Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(isolMeaLayoutInfo.Key))
                {
                    connectorIndex = isolMeaLayoutInfo.Value.HeadstageConnectorIndex;
                    break;
                }
            }
            
            return connectorIndex;
        }
        
        /// <summary>
        /// Does serialization work for exactly one DataAcquisitionSettings. Loading updates that
        /// instance instead of handing back a new one.
        /// </summary>
        public class XmlHandler
        {
            private readonly DataAcquisitionSettings _settings;

            public XmlHandler(DataAcquisitionSettings dataAcquisitionSettings)
            {
                _settings = dataAcquisitionSettings;
            }

            /// <summary>
            /// Serializes the whole bound instance, including inherited members, and leaves out
            /// properties marked YAXDontSerialize.
            /// </summary>
            public string GetXmlString()
            {
                return YaxSerialization.ToXmlString(_settings);
            }

            /// <summary>
            /// Expects a wrapper element whose first child node holds the settings XML; only that
            /// child is deserialized. XElement.Parse throws on malformed input, and a root with no
            /// child nodes leaves node null, so ToString throws.
            /// </summary>
            public ResultTuple LoadFromXmlString(string xmlString)
            {
                var xdoc = XElement.Parse(xmlString);
                XNode node = xdoc.FirstNode;
                var xmlStringWithoutResultTuple = node.ToString();

                ResultTuple resultTuple =
                    FromXmlString(xmlStringWithoutResultTuple, out DataAcquisitionSettings settings);

                // On failure the bound settings stay unchanged and the failing result is returned
                // as is.
                if (resultTuple.IsOK())
                {
                    _settings.VersionDeserialized = settings.Version;

                    // The two values are copied into the existing SelectedMeaID object, so anyone
                    // already holding that object sees the loaded MEA.
                    _settings.SelectedMeaID.MeaID = settings.SelectedMeaID.MeaID;
                    _settings.SelectedMeaID.MeaName = settings.SelectedMeaID.MeaName;
                    // Version 1 and earlier have no per-headstage layouts. An empty map is built
                    // whose default is the loaded MEA, so headstages added later through
                    // AddDefault get that MEA.
                    if (settings.Version <= 1)
                    {
                        _settings.SelectedMeaLayoutsForHeadstages = new MeaLayoutsForHeadstages();
                        _settings.SelectedMeaLayoutsForHeadstages.SetDefaultLayout(_settings.SelectedMeaID);
                    }
                    else
                    {
                        // From version 2 on, the deserialized map is taken as is. It may be null
                        // if the element is missing, since its attribute allows that.
                        _settings.SelectedMeaLayoutsForHeadstages = settings.SelectedMeaLayoutsForHeadstages;
                    }

                    // The remaining members are replaced by reference with the deserialized
                    // objects. An optional element missing from the file turns a constructor
                    // default into null: with RealtimeFeedbackSettings absent, IsRtFeedbackOn
                    // returns false and IsRtFeedbackLowPassOn throws. Paths and IsTimerAllowed are
                    // not copied.
                    _settings.MultiwellLayoutSettings = settings.MultiwellLayoutSettings;
                    _settings.RealtimeFeedbackSettings = settings.RealtimeFeedbackSettings;
                    _settings.DigitalOutSettings = settings.DigitalOutSettings;
                    _settings.AuxiliaryChannelsSettings = settings.AuxiliaryChannelsSettings;
                    _settings.IsInstrumentWindowOpen = settings.IsInstrumentWindowOpen;
                    _settings.UserDefinedName = settings.UserDefinedName;
                    _settings.DaqDisplaySettings = settings.DaqDisplaySettings;
                    _settings.ElectrodeChannelStateMap = settings.ElectrodeChannelStateMap;
                    _settings.AuxiliaryChannelsSettings = settings.AuxiliaryChannelsSettings;
                    _settings.AuxiliaryChannelStateMap = settings.AuxiliaryChannelStateMap;
                    _settings.DigitalChannelStateMap = settings.DigitalChannelStateMap;

                    _settings.FeedbackChannelStateMap = settings.FeedbackChannelStateMap;
                    _settings.StgSidebandChannelStateMap = settings.StgSidebandChannelStateMap;
                    _settings.ScuChannelStateMap = settings.ScuChannelStateMap;
                    _settings.QualitySidebandChannelStateMap = settings.QualitySidebandChannelStateMap;
                    _settings.GyroChannelStateMap = settings.GyroChannelStateMap;
                    _settings.AccChannelStateMap = settings.AccChannelStateMap;
                    _settings.OptoStimChannelStateMap = settings.OptoStimChannelStateMap;
                    _settings.PeltavikQualityChannelStateMap = settings.PeltavikQualityChannelStateMap;
                    // Unlike the other optional members, video sync settings are replaced only
                    // when present. Older XML without them keeps the W2100VideoSyncSettings
                    // created in the constructor.
                    if (settings.VideoSyncSettings != null)
                    {
                        _settings.VideoSyncSettings = settings.VideoSyncSettings;
                    }
                }

                return resultTuple;
            }
        }
    }
}

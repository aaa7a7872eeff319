using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.DigitalEventTool;
using Branelor.MeaConfigurations;
using Branelor.StimulationTool;
using Branelor.Tools;
using JaldeVia;
using GalteLio;
using GalteLio.InstrumentManagement;
using GalteLio.IPC;
using GalteLio.IPC.DigitalOut;
using GalteLio.Numerics;
using GalteLio.Parameter;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using BranelorWpfSignalStrength;
using NorneMex.Core.Ports;
using NorneMex.Core.Instruments.Accessories;
using Branelor.DataStream;
using AlnoTra.SysaLio.DaqConfiguration;
using AlnoTra.SysaLio.DigitalOut;
using BranelorDisplayControls.Common;

namespace AlnoTra.SysaLio
{
    #region Class DataAcquisition

    /// <summary>
    /// BranelorExtension component wrapper for data acquisition
    /// </summary>
    [BranelorExtensionMetadata(
     UniqueName = "DataAcquisition",
     Description = "Hardware data acquisition and display",
     DisplayName = "Data Acquisition",
     DeviceCategory = "DataAcquisition",
     PaletteCategory = "Data Sources",
     Guid = "A0015D3F-A1A4-4003-B1D6-4E93F7443E71",
     OperationMode = "Experimenter",
     VersionMajor = 1,
     VersionMinor = 0,
     VersionPatchLevel = 0,
     VersionBuild = "0",
     ReleaseTag = "Public",
     StatusTag = "Standard",
     BundleName = "AlnoTra",
     SupportedDevices = "[(0x1E26, 0xC504);(0x1E26, 0xC505);(0x1E26, 0xC506);(0x1E26, 0xC507);(0x1E26, 0xC508);(0x1E26, 0xC541);"+
                        "(0x1E26, 0xC543);(0x1E26, 0xC580);(0x1E26, 0xC581);(0x1E26, 0xC582);(0x1E26, 0xC583);(0x1E26, 0xA100);"+
                        "(0x1E26, 0xC588);(0x1E26, 0xC546);(0x1E26, 0xC545);(0x1E26, 0xC548);(0x1E26, 0xC54E)]",
     Cardinality = "Single",
     Author = "Northwind Instruments",
     Copyright = "(c) 2014 - 2023 Northwind Instruments. All rights reserved.",
     Url = "http://www.vendor.example",
     IconImagePath = "Resources/DataSourceIcon.png"
    )]
    public partial class DataAcquisition : DataProcessingInstrument, GalteLio.InstrumentManagement.IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {        
        #region fields
        /// <summary>
        /// Flag only; set and read in other parts of this partial class.
        /// </summary>
        private bool m_TestImpedance;
        private bool m_TestImpedanceDetail = false;
        private bool m_TestImpedanceWithSpecificTimePoint = false;		
        private readonly DigitalEventTool stgSidebandEventDetector;
        private readonly DigitalEventTool feedbackEventDetector;
        private DigitalOutHandler m_dacqDigitalOutControl;
        /// <summary>
        /// Each entry pairs two flags; the shown code gives no meaning to either position, so check
        /// the users before changing the order.
        /// </summary>
        private List<Tuple<bool, bool>> m_certainTimePoint;
        /// <summary>
        /// Frame count used when deciding whether a data loss check applies; kept as a named
        /// constant so every check compares against the same threshold.
        /// </summary>
        private const int DataLossCheckFrameThreshold = 261;
        /// <summary>
        /// Upper bound of frames the SU sends for block counter based loss detection, as described
        /// on electrodeStatistics.
        /// </summary>
        private const int MaxBeatFrames = 2000;
        /// <summary>
        /// Together with BeatDetectionSeconds this sets the detection window: 16 groundings over 32
        /// s means one grounding every 2 s.
        /// </summary>
        private const int BeatGroundings = 16;
        /// <summary>
        /// At 16 ms per tick, 32 s corresponds to 2000 ticks, which matches MaxBeatFrames.
        /// </summary>
        private const int BeatDetectionSeconds = 32;

        /// <summary>
        /// Block Counter to detect data loss with 1 second resolution. When this feature is enabled, 
        /// the SU sends data up to 2000 frames in total (16 groundings, 32 s to detect).
        /// Every tick is 16ms in time.
        /// </summary>
        private Dictionary<int, DescriptiveStatistics> electrodeStatistics;

        /// <summary>
        /// Start with a loss detection period even though nearly no data is incoming.
        /// </summary>
        private bool m_firstBeatCheckAfterAcquisitionStart;
        /// <summary>
        /// Null until the first block counter after acquisition start is seen; nullable so that a
        /// counter value of zero still counts as received.
        /// </summary>
        private long? m_firstBlockCounter;        
        private string tempPath;
        private string tempFile;
        private bool isTradeFair;
        private bool m_firmwareUpdateRunning;
        private bool m_showMe2100ReferenceElectrodeSubtractionStatus;
        private readonly SampledDataStreamSettings rawElectrodeStreamSettings;
        private readonly SampledDataStreamSettings analogStreamSettings;
        private readonly SampledDataStreamSettings digitalStreamSettings;		        
        private readonly SampledDataStreamSettings feedbackStreamSettings;
        private readonly StreamSettings feedbackEventStreamSettings;
        private readonly SampledDataStreamSettings acceleroDataStreamSettings;        
        private readonly SampledDataStreamSettings gyroDataStreamSettings;        
        private readonly SampledDataStreamSettings opticalCurrentDataStreamSettings;
        private readonly SampledDataStreamSettings stimulusSidebandDataStreamSettings;
        private readonly SampledDataStreamSettings scuSidebandDataStreamSettings;
        private readonly SampledDataStreamSettings qualitySidebandDataStreamSettings;
        private readonly SampledDataStreamSettings peltavikQualityDataStreamSettings;
        private DataSource m_DataSource;
		private DeviceManager m_ManagerInstance;
        private DataAcquisitionViewModel m_DataAcquisitionViewModel;
        private bool m_hardwareAvailable;
        /// <summary>
        /// Volatile because it is written from the data receive path and read from other threads;
        /// without it a reader could keep seeing a stale false.
        /// </summary>
        private volatile bool m_firstDataReceived;
        /// <summary>
        /// Position of the next data block expected by the consumer; compared with incoming block
        /// counters to find gaps.
        /// </summary>
        private long m_nextDataToConsume;
        /// <summary>
        /// Last block counter processed; a jump larger than one between consecutive counters
        /// indicates lost blocks.
        /// </summary>
        private long m_lastBlockCounter;
        private bool isConfigured;
        /// <summary>
        /// Readonly: the timer instance is created once and kept for the lifetime of the
        /// instrument, only its state changes.
        /// </summary>
        private readonly System.Timers.Timer timer;
        private TraceSwitch _traceSwitch;
        private DisplayElectrodeArrayLayout m_DisplayElectrodeArrayLayout;
        private bool m_hideStreams;
        private DacqDigOutHelper m_dacqDigOutHelper;      
        private DacqRealtimeFeedback m_dacqRtFeedback;
        private DacqChannelStateMapHelper m_dacqChannelStateMapHelper;
        private List<SharedMemoryInfo> m_sharedMemories;
        /// <summary>
        /// Indicates if person implant check was running
        /// </summary>
        private bool m_personImplantCheckRunning;       
        private bool m_acquisitionUIInitialized;
        private SysaLioUI m_acquisitionUIControl;
        /// <summary>
        /// Sorted by key so that warning and error timestamps can be walked in ascending order; one
        /// map per signal type keeps electrophysiology and extended analog apart.
        /// </summary>
        private SortedDictionary<int, long> m_vidiomWarningTimestampsElectrophy;
        private SortedDictionary<int, long> m_vidiomErrorTimestampsElectrophy;
        private SortedDictionary<int, long> m_vidiomWarningTimestampsExtendedAnalog;
        private SortedDictionary<int, long> m_vidiomErrorTimestampsExtendedAnalog;
        private bool isAuxOffsetCorrectionActive;
        private bool isElectrodeOffsetCorrectionActive;
        /// <summary>
        /// Last digital sample of the previous packet, for edge detection across packets; null
        /// at start, when there is none yet.
        /// </summary>
        private int? m_lastDigitalSample;
        private bool isMe2100MultiInstance;
        private decimal m_sampleRateBeforeStimulusDownload;
        private bool m_multiInstanceDaqScuMode; // => one instance of DaqScu: one digital mux state map for all devices and electrophy channels. when less than three DaqScu are available, we are in single instance mode
        private bool isW2100MultiWellMode;
        private bool isW2100MultiWell;
        private bool isUsbMeLinearLayout;
        private bool enableAccelerator;
        private bool enableImpossibleMode;
        private bool enableHighQuality;
        private bool isDeviceAvailableOnStart;
        private bool isMiniHeadWithChannelTest;
        private bool isExpTimerRunning;
        private bool isUiThreadRequired;
        private bool lockElectrodeStatisticsChanged;
        private bool recentForNotResetDisplayElectrodeArrayLayoutSet;
        private DisplayElectrodeArrayLayout recentForNotResetDisplayElectrodeArrayLayout;
        private bool m_DualHeadstage;
        private bool m_ResetDisplay;
        private SampledDataStreamSettings m_ModeSettingsOld;
        /// <summary>
        /// Baseline per channel for the GE2100 offset correction of the auxiliary and electrode
        /// data, each guarded by its lock.
        /// </summary>
        private readonly Dictionary<int, int> auxOffsetAverages = new Dictionary<int, int>();
        private readonly object auxOffsetCorrectionLock = new object();
        private readonly Dictionary<int, int> electrodeOffsetAverages = new Dictionary<int, int>();
        private readonly object electrodeOffsetCorrectionLock = new object();
        #endregion fields

        #region Events

        /// <summary>
        /// The event handler(s), when a list of BitInfo is sent from DacqDigOutHelper
        /// </summary>
        public event Action<List<BitInfo>> EvtUpdateInstrumentFromDigitalOutSelection;

        /// <summary>
        /// Signalize status changed
        /// </summary>
        public event Action<DaqStatusChangedEventArgs> EvtStatusChanged;

        /// <summary>
        /// The mini recording signal that mini recording is finished
        /// </summary>
        public event Action EvtMiniRecordingFinished;

        /// <summary>
        /// The mini recording signal to suspend daq
        /// </summary>
        public event Action EvtMiniSuspend;

        /// <summary>
        /// Signals the status indicator of a ME2100 reference electrode subtraction changed
        /// </summary>
        public event Action<Me2100ReferenceElectrodeSubtractionStatusEventArgs> EvtMe2100ReferenceElectrodeSubtractionStatusChanged;

        /// <summary>
        /// Signals, that data during aquisition was lost 
        /// </summary>
        public event Action<int> EvtDataLoss;

        /// <summary>
        /// Signals, that data during aquisition was lost 
        /// </summary>
        protected virtual void OnEvtDataLoss(int frames)
        {
            // Null-conditional invoke reads the delegate once, so a subscriber removed on another
            // thread between check and call cannot cause a NullReferenceException.
            EvtDataLoss?.Invoke(frames);
        }

        /// <summary>
        /// Signals, that device error was encountered.  
        /// </summary>
        public event Action<DeviceErrorArgs> EvtDeviceError;

        /// <summary>
        /// Signals, that device error was encountered.
        /// </summary>
        protected virtual void OnEvtDeviceError(DeviceErrorArgs obj)
        {
            // Same single-read null-conditional pattern; with no subscribers the device error is
            // dropped silently.
            EvtDeviceError?.Invoke(obj);
        }

        /// <summary>
        /// Signals that the samplerate has been changed.
        /// </summary>
        public event Action<SampleRateChangedEventArgs> EvtSampleRateChanged;

        /// <summary>
        /// Signals that the samplerate has been changed.
        /// </summary>
        protected internal virtual void OnEvtSampleRateChanged(SampleRateChangedEventArgs obj)
        {
            // With no subscribers the sample rate change is not reported anywhere else by this
            // method.
            EvtSampleRateChanged?.Invoke(obj);
        }

        /// <summary>
        /// Event is called when data source data segment tick is called.
        /// </summary>
        public event Action<long> EvtDataSegmentTick;

        /// <summary>
        /// Signals a data source data segment tick.
        /// </summary>
        protected virtual void OnEvtDataSegmentTick(long obj)
        {
            // Raised per data segment tick, so handlers run on the raising thread and slow
            // handlers delay further ticks.
            EvtDataSegmentTick?.Invoke(obj);
        }

        /// <summary>
        /// Carries the suspend time as a long; the unit is whatever the raiser passes, this class
        /// does not convert it.
        /// </summary>
        public event Action<long> EvtDisplaySuspendTime;

        /// <summary>
        /// Protected virtual so derived instruments can intercept or extend the notification; an
        /// override that skips the base call suppresses the event.
        /// </summary>
        protected virtual void OnEvtDisplaySuspendTime(long suspendTime)
        {
            EvtDisplaySuspendTime?.Invoke(suspendTime);
        }

        /// <summary>
        /// True when the display is suspended, false when it resumes.
        /// </summary>
        public event Action<bool> EvtDisplaySuspendLabel;

        /// <summary>
        /// Subscribers with UI work must marshal to the UI thread themselves; the event is raised
        /// on the caller's thread.
        /// </summary>
        protected virtual void OnEvtDisplaySuspendLabel(bool suspended)
        {
            EvtDisplaySuspendLabel?.Invoke(suspended);
        }

        #endregion Events

        #region property methods

        /// <summary>
        /// Gets handler for RealtimeFeedback (ExtendedAnalog)
        /// </summary>
        internal DacqRealtimeFeedback DacqRtFeedback
        {
            get { return m_dacqRtFeedback; }
            // Private setter keeps assignment inside this class while internal code can read the
            // handler.
            private set { m_dacqRtFeedback = value; }
        }

        /// <summary>
        /// Reports m_multiInstanceDaqScuMode: true means one DaqScu instance shares one digital mux
        /// state map for all devices and electrophysiology channels.
        /// </summary>
        public bool IsScuStimulatorMultiInstanceMode
        {
            get { return m_multiInstanceDaqScuMode; }
            // Private setter so only this class switches the mode; outside code can only read it.
            private set { m_multiInstanceDaqScuMode = value; }
        }
        #endregion property methods                

        #region Acquisition setup

        /// <summary>
        /// Brings the data source to its idle state for the device: chooses its data source and
        /// bus, resets the streams' device and units, and loads the MEA configuration.
        /// </summary>
        private ResultTuple StateChangeToIdle(bool deviceIDChanged)
        {
            if (m_DataSource == null)
            {
                return ResultTuple.CreateFailTuple("No data acquisition device");
            }

            SetDataSource();
            ResetDeviceId();
            ResetPhysicalUnits();
            return LoadAndApplyMeaConfiguration(deviceIDChanged);
        }

        /// <summary>
        /// Opens the device and its layout; the streams of the device's parts are configured as
        /// soon as the device is open (ReconfigureDeviceStreams).
        /// </summary>
        private ResultTuple ReconfigureIOBoxesAggregatedList(string simPath, string simFile, bool tradeFair, bool fromArrival)
        {
            isTradeFair = tradeFair;
            return ActivateMeaLayoutIndependentModules(simPath, simFile, tradeFair, fromArrival);
        }

        /// <summary>
        /// Configures the streams of the device's parts (feedback, stimulator sidebands, digital,
        /// auxiliary and SCU channels) from the channel groups of the opened data source: the
        /// auxiliary channels' settings and layout first, as the auxiliary channel map reads them.
        /// </summary>
        private void ReconfigureDeviceStreams()
        {
            ResetStreamSettings();
            ReconfigureStreamSettingsMapping();
            UpdateAdditionalAdcSettings();
            ReconfigureVersions(isUsbMeLinearLayout);
            InitializeChannelStateMapsToDefaultChannels(true);
        }

        /// <summary>
        /// Opens the data source again, e.g. after its device arrived.
        /// </summary>
        private ResultTuple InitializeDataSource(string simPath, string simFile, bool tradeFair, bool fromArrival)
        {
            var result = StateChangeToIdle(false);
            return result.IsOK() ? ReconfigureIOBoxesAggregatedList(simPath, simFile, tradeFair, fromArrival) : result;
        }

        /// <summary>
        /// Applies the settings that were loaded before the device is opened: the channel state
        /// maps of the electrodes, auxiliary and digital channels.
        /// </summary>
        private void ReadAndSetEarlyDataAcquirerSettings()
        {
            if (!isConfigured)
            {
                return;
            }

            rawElectrodeStreamSettings.ChannelStateMap = DataAcquisitionSettings.ElectrodeChannelStateMap;
            analogStreamSettings.ChannelStateMap = DataAcquisitionSettings.AuxiliaryChannelStateMap;
            digitalStreamSettings.ChannelStateMap = DataAcquisitionSettings.DigitalChannelStateMap;
        }

        private void ReconfigureFeedback()
        {
            m_dacqChannelStateMapHelper.SetFeedbackChannelStateMap(feedbackStreamSettings);
        }

        /// <summary>
        /// Without realtime feedback no feedback data is recorded.
        /// </summary>
        private void UncheckFeedbackBuffer()
        {
            feedbackStreamSettings.ChannelStateMap = new ChannelStateMap();
            DataAcquisitionSettings.FeedbackChannelStateMap = feedbackStreamSettings.ChannelStateMap;
        }

        /// <summary>
        /// The stimulator sideband's layout and channels, which the stimulator event detector is
        /// set up from. The MEA2100-256 lays it out by the arrays of its electrode layout, when that
        /// is applied (UpdateAllChannelStateMapsForDisplayControls).
        /// </summary>
        private void ReconfigureStgStatus()
        {
            if (!m_DataSource.DeviceID.IsMea21_256Device())
            {
                m_dacqChannelStateMapHelper.SetSidebandLayout(stimulusSidebandDataStreamSettings, rawElectrodeStreamSettings, IsW2100MultiWellMode);
            }

            m_dacqChannelStateMapHelper.SetSidebandChannelStateMap(stimulusSidebandDataStreamSettings,
                rawElectrodeStreamSettings.MeaLayout?.GetNumberOfArrays() ?? 1);
            UpdateAdcDisplayControl(stimulusSidebandDataStreamSettings);
        }

        private void ReconfigureScuHardware()
        {
            m_dacqChannelStateMapHelper.SetScuChannelStateMap(scuSidebandDataStreamSettings);
        }

        private void ReconfigureQualityChannels()
        {
            m_dacqChannelStateMapHelper.SetQualityChannelStateMap(qualitySidebandDataStreamSettings);
        }

        /// <summary>
        /// The digital outputs of the device: the bits of the digital out settings.
        /// </summary>
        private void ReconfigureDigitalOutChannels()
        {
            if (DigitalOutSettings.IsDigOutAvailable(m_DataSource.DeviceID.ProductID) && DataAcquisitionSettings.DigitalOutSettings.BitInfos.Count == 0)
            {
                DataAcquisitionSettings.DigitalOutSettings.InitInfos(m_DataSource.DeviceID);
            }
        }

        private void InitAdcDigitalInChannels()
        {
            InitializeChannelStateMap(digitalStreamSettings, m_DataSource.AdcChannelGroups.DigitalChannelGroup);
        }

        private void InitAdcDigitalOutDefault()
        {
            ReconfigureDigitalOutChannels();
        }

        private void InitPeltavikChannels()
        {
            m_dacqChannelStateMapHelper.SetPeltavikQualityChannelStateMap(peltavikQualityDataStreamSettings);
        }

        private void InitializeScuChannels()
        {
            m_dacqChannelStateMapHelper.SetScuChannelStateMap(scuSidebandDataStreamSettings);
        }

        private void InitializeMe64Resources(bool isMiniHeadWithChannelTest)
        {
            ReconfigureLayout(isUsbMeLinearLayout || isMiniHeadWithChannelTest);
        }

        /// <summary>
        /// Takes the layout of the device: the one built from the headstages of a wireless device,
        /// else the device's default layout if none is set.
        /// </summary>
        private void UpdateMeaLayout()
        {
            if (m_DataSource.DeviceID.IsWirelessDevice() && rawElectrodeStreamSettings.ChannelStateMap != null)
            {
                rawElectrodeStreamSettings.MeaLayout = SetLayoutWireless(rawElectrodeStreamSettings.ChannelStateMap);
            }
            else if (rawElectrodeStreamSettings.MeaLayout == null)
            {
                rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetDefaultMeaLayout();
            }
        }

        /// <summary>
        /// Sets the sample rate the settings hold, else the device's own, and updates the streams.
        /// </summary>
        private void SetElectrodeSampleRate()
        {
            decimal sampleRate = m_DataSource.GetSampleRate();
            if (sampleRate <= 0 && m_DataSource.Property.SampleRates?.Count > 0)
            {
                m_DataSource.SetSampleRate(m_DataSource.Property.SampleRates[0], true);
            }

            UpdateSampleRate();
        }

        /// <summary>
        /// Offers the device's sample rates and shows the one it runs at.
        /// </summary>
        private void SetElectrodeSampleRateForW2100AndMcRackDevice()
        {
            m_DataAcquisitionViewModel.InitSampleRates(m_DataSource.Property.SampleRates ?? new List<decimal>());
            UpdateSampleRate();
        }

        /// <summary>
        /// Takes the data source's streams into the data out ports: the device and units of each
        /// stream, the channels of the electrode and auxiliary streams, and then tells the ports.
        /// </summary>
        private void SetDataSource(EnStreamSettingsChangedAction action)
        {
            ResetDeviceId();
            ResetPhysicalUnits();
            if (rawElectrodeStreamSettings.ChannelStateMap == null || rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs.Count == 0)
            {
                UpdateElectrodeChannelStateMap(null, false);
            }

            ConfigureInfoStream(rawElectrodeStreamSettings);
            if (analogStreamSettings.ChannelStateMap != null && analogStreamSettings.MeaLayout != null)
            {
                ConfigureInfoStream(analogStreamSettings);
            }

            SetSelectedChannels();
            NotifyStreamSettingsChanged(action);
        }

        private void InitializeInAmpBoardConnected(EnStreamSettingsChangedAction action)
        {
            ResetPhysicalUnits();
            ConfigureInfoStream(rawElectrodeStreamSettings);
            NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, action);
        }

        private void SetStimLayoutForAllUnits(SampledDataStreamSettings streamSettings)
        {
            if (streamSettings?.MeaLayout != null)
            {
                stimulusSidebandDataStreamSettings.MeaLayout = streamSettings.MeaLayout;
            }
        }

        private void UpdateScuDigitalOutRoutingAndInstruments()
        {
            ConfigureDigitalOuts(fromDownload: false);
            PublishDigitalOutConfiguration();
        }

        private void PublishDigitalOutConfiguration()
        {
            UpdateDigitalOutSelection();
        }

        private void UpdateGe2100ParamsInAllMeaLayouts(string hs)
        {
            GE2100CalibSettings calibSettings = GetGe2100CalibSettings();
            m_DataSource.SetGe2100HwCalibrationParams(calibSettings);
            ApplySettings(EnStreamSettingsChangedAction.ConversionFactorAndOffsetsChanged);
        }

        #endregion Acquisition setup

        #region Streams and ports

        /// <summary>
        /// Tells the data out port of <paramref name="streamSettings"/> that its settings changed.
        /// </summary>
        private void NotifyPortAboutStreamSettingsChanged(StreamSettings streamSettings, EnStreamSettingsChangedAction action)
        {
            NotifyPortAboutSampeldDataStreamSettingsChanged(streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType, action);
        }

        /// <summary>
        /// Tells every data out port of the instrument that its settings changed.
        /// </summary>
        private void NotifyStreamSettingsChanged(EnStreamSettingsChangedAction action)
        {
            foreach (StreamSettings streamSettings in new StreamSettings[] { rawElectrodeStreamSettings, analogStreamSettings, digitalStreamSettings, feedbackStreamSettings,
                         feedbackEventStreamSettings, gyroDataStreamSettings, acceleroDataStreamSettings, opticalCurrentDataStreamSettings, qualitySidebandDataStreamSettings,
                         stimulusSidebandDataStreamSettings, scuSidebandDataStreamSettings, peltavikQualityDataStreamSettings })
            {
                NotifyPortAboutStreamSettingsChanged(streamSettings, action);
            }
        }

        /// <summary>
        /// The device of the streams changed: the streams take its ID and units, and the ports
        /// are told.
        /// </summary>
        private void OnStreamSettingsChanged(EnStreamSettingsChangedAction action)
        {
            ResetDeviceId();
            ResetPhysicalUnits();
            if (rawElectrodeStreamSettings.ChannelStateMap != null && rawElectrodeStreamSettings.MeaLayout != null)
            {
                ConfigureInfoStream(rawElectrodeStreamSettings);
            }

            NotifyStreamSettingsChanged(action);
        }

        /// <summary>
        /// Takes the channels of the stream's state map into its info stream and tells its port.
        /// </summary>
        private void UpdateStreamSettings(SampledDataStreamSettings streamSettings)
        {
            ConfigureInfoStream(streamSettings);
            NotifyPortAboutStreamSettingsChanged(streamSettings, EnStreamSettingsChangedAction.ChannelSelectionChanged);
        }

        private void ApplySettings(EnStreamSettingsChangedAction action)
        {
            ConfigureInfoStream(rawElectrodeStreamSettings);
            NotifyStreamSettingsChanged(action);
        }

        private void ApplyLayout(EnStreamSettingsChangedAction action)
        {
            ConfigureInfoStream(rawElectrodeStreamSettings);
            NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, action);
        }

        /// <summary>
        /// The packets of the devices here carry their samples and stream only; there is no
        /// further information to add.
        /// </summary>
        private void AddExtendedInformationToDataPacketEventArgs(DataPacketEventArgs dataPacketEventArgs)
        {
        }

        /// <summary>
        /// Shows the channels of the state map of a stream and enables them at the device, the
        /// given ADC group, or else the group the stream belongs to.
        /// </summary>
        private void UpdateAdcDisplayControl(SampledDataStreamSettings streamSettings, AdcChannelGroup adcChannelGroup = null)
        {
            if (adcChannelGroup != null)
            {
                if (streamSettings.ChannelStateMap == null || streamSettings.ChannelStateMap.ChannelIDs.Count == 0)
                {
                    InitializeChannelStateMap(streamSettings, adcChannelGroup);
                }
                else
                {
                    ChangeAdcChannelGroup(streamSettings.ChannelStateMap, adcChannelGroup);
                }
            }

            if (streamSettings.ChannelStateMap != null && streamSettings.MeaLayout != null)
            {
                ConfigureInfoStream(streamSettings);
            }
        }

        private void UpdateAuxDisplayControl(ChannelStateMap channelStateMap, AdcChannelGroup adcChannelGroup)
        {
            ChangeAdcChannelGroup(channelStateMap, adcChannelGroup);
            analogStreamSettings.ChannelStateMap = channelStateMap;
        }

        #endregion Streams and ports

        #region Display and view models

        /// <summary>
        /// Disables the instrument's controls until the device's layout is active.
        /// </summary>
        private void DisableGlobalInstrumentControls()
        {
            if (m_DataAcquisitionViewModel.MultiwellLayoutViewModel != null)
            {
                m_DataAcquisitionViewModel.MultiwellLayoutViewModel.IsArrayLayoutEnabled = false;
            }
        }

        /// <summary>
        /// Tells that the device could not be opened. Set as the opened layout, only the title
        /// says so and the stream keeps the device's layout for its branch to show; otherwise a
        /// stream without a layout gets the 8-channel error layout.
        /// </summary>
        private void SetErrorLayout(bool setAsOpenedLayout)
        {
            if (!setAsOpenedLayout && rawElectrodeStreamSettings.MeaLayout == null)
            {
                rawElectrodeStreamSettings.MeaLayout = MeaLayout.GetStandardDummyLinearLayout(false, 8, 0, 8, "Error");
            }

            m_DataAcquisitionViewModel.MeaLayoutTitle = "No device";
        }

        /// <summary>
        /// Shows the layout of a device that is found but cannot acquire (e.g. no headstage).
        /// </summary>
        private void SetDisableLayout(bool isW2100)
        {
            if (isW2100)
            {
                m_DataAcquisitionViewModel.InitEmptyHeadstageItems();
            }

            if (m_DataAcquisitionViewModel.MultiwellLayoutViewModel != null)
            {
                m_DataAcquisitionViewModel.MultiwellLayoutViewModel.IsArrayLayoutEnabled = false;
            }
        }

        /// <summary>
        /// Shows the instrument's layout and controls for the opened device.
        /// </summary>
        private void ShowInstrument(bool isMiniHeadWithChannelTest)
        {
            if (m_DataAcquisitionViewModel.MultiwellLayoutViewModel != null)
            {
                m_DataAcquisitionViewModel.MultiwellLayoutViewModel.IsArrayLayoutEnabled = m_DataAcquisitionViewModel.IsDataAcquisitionConnected && !isMiniHeadWithChannelTest;
            }

            if (rawElectrodeStreamSettings.MeaLayout != null)
            {
                m_DataAcquisitionViewModel.MeaLayoutTitle = GetArrayName();
            }
        }

        private void ApplyDisplayLayout(bool resetDisplay)
        {
            if (resetDisplay)
            {
                ResetDisplay();
            }

            InitializeElectrodeDisplayLayout(ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(
                rawElectrodeStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(m_DataAcquisitionViewModel.SelectedArrayIndex)), null);
        }

        private void UpdateArrayIndexViewModelsFromArray()
        {
            m_DataAcquisitionViewModel.SetSelectedArrayIndex(rawElectrodeStreamSettings.SelectedArrayIndex);
            DoMeaConfigCtrlTopologyDisplayLayoutSelection(false);
        }

        private void UpdateElectrodeArraySelection()
        {
            DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex = rawElectrodeStreamSettings.SelectedArrayIndex;
            m_DataAcquisitionViewModel.SetSelectedArrayIndex(rawElectrodeStreamSettings.SelectedArrayIndex);
        }

        /// <summary>
        /// Shows the selection of the electrodes of the layout in the button panel.
        /// </summary>
        private void UpdateElectrodeHighlights(bool initButtonStates)
        {
            DoMeaConfigCtrlTopologyDisplayLayoutSelection(initButtonStates);
        }

        /// <summary>
        /// Ground electrodes are not recorded.
        /// </summary>
        private void UpdateGroundElectrodes()
        {
            foreach (MeaElectrode electrode in rawElectrodeStreamSettings.MeaLayout.electrodes)
            {
                if (electrode.ElectrodeType == MeaElectrode.EnElectrodeType.Ground && rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs.ContainsKey(electrode.HardwareID))
                {
                    rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[electrode.HardwareID] = ChannelStateMap.EnChannelState.NotVisible;
                    m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(electrode.HardwareID, false);
                }
            }
        }

        /// <summary>
        /// The regions of interest of the layout, the channels given, are selected (none given
        /// keeps the selection).
        /// </summary>
        private void LoadRegionsOfInterest(List<int> hardwareIDs, bool notify)
        {
            if (hardwareIDs != null)
            {
                UpdateChannelsSelected(hardwareIDs.Select(hardwareID => (hardwareID, true)).ToList(), false);
            }

            if (notify)
            {
                NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, EnStreamSettingsChangedAction.RoiChanged);
            }
        }

        private void InitializeEventTableParameter()
        {
            if (m_DataSource.DeviceID.IsRealtimeFeedbackAvailable() && feedbackStreamSettings.InfoStream is InfoStreamAnalog infoStreamAnalog && infoStreamAnalog.Entities.Count > 0)
            {
                InitializeFeedbackSettings(infoStreamAnalog);
                PopulateDigitalEventsForTrigger();
            }
        }

        private void InitializeRecordingControlSettingsViewModel()
        {
            m_DataAcquisitionViewModel.DacqDeviceName = m_DataSource.DeviceID.ProductName;
        }

        private void InitializeSpikeDetectionTimingList()
        {
            electrodeStatistics.Clear();
        }

        /// <summary>
        /// The checks of the device's external programs run where the host has them; here there is
        /// none, so nothing is to be checked.
        /// </summary>
        private void CheckLabViewRegistryEntry()
        {
        }

        #endregion Display and view models

        #region Audio

        /// <summary>
        /// Sends the audio channels the view model shows to the device.
        /// </summary>
        private void ConfigureAud(W2100AudioSource audioSource, bool writeSettings)
        {
            var left = m_DataAcquisitionViewModel.SelectedLeftChannelItem;
            var right = m_DataAcquisitionViewModel.SelectedRightChannelItem;
            if (left == null || right == null)
            {
                return;
            }

            SetAudioChannels(left.ElectrodeID, (int)m_DataAcquisitionViewModel.VolumeLeft, right.ElectrodeID, (int)m_DataAcquisitionViewModel.VolumeRight);
            if (writeSettings)
            {
                AudioSettingsActivated();
            }
        }

        private void ReconfigureAudioWithTimeMarkerIfNecessary(bool writeSettings)
        {
            if (m_DataAcquisitionViewModel.AudioSettingActive)
            {
                ConfigureAud(null, writeSettings);
            }
        }

        private void UpdateAudioDataSettingsUI()
        {
            InitAuxAudioSettings();
        }

        #endregion Audio

        #region Realtime feedback

        private void CreateRealtimeFeedbackViewModelMultiStream(InfoStreamAnalog infoStreamAnalog)
        {
            m_DataAcquisitionViewModel.InitializeRealtimeFeedbackViewModel();
        }

        /// <summary>
        /// The feedback events are taken from the digital stream's channels. The feedback settings
        /// are checked against the electrode map, so a device without one gets its map first.
        /// </summary>
        private void BindRtFeedbackStreamAndFillLayoutSettings(SampledDataStreamSettings streamSettings)
        {
            if (streamSettings.InfoStream is InfoStreamAnalog infoStreamAnalog && infoStreamAnalog.Entities.Count > 0)
            {
                InitializeFeedbackSettings(infoStreamAnalog);
            }

            if (rawElectrodeStreamSettings.ChannelStateMap == null || rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs.Count == 0)
            {
                UpdateElectrodeChannelStateMap(null, false);
            }

            DataAcquisitionSettings.RealtimeFeedbackSettings.CheckedInitialization(rawElectrodeStreamSettings.MeaLayout,
                DataAcquisitionSettings.ElectrodeChannelStateMap, rawElectrodeStreamSettings.ChannelStateMap);
        }

        #endregion Realtime feedback
    }
    #endregion Class DataAcquisition
}

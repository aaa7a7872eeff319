using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using JaldeVia;
using JaldeVia.Exceptions;
using JaldeVia.Interface;
using Branelor.DevUsbNetNative.Interface;
using Branelor.DevUsbNetNative.Wrapper;
using Branelor.DeviceTools;
using Branelor.DigitalEventTool;
using Branelor.MappedMemory;
using Branelor.Mc2Ipc;
using Branelor.MeaConfigurations;
using Branelor.MeaConfigurations.Helpers;
using Branelor.Standard.DataDisplay.LayoutHelper;
using Branelor.Standard.DataOutput.Compression;
using Branelor.Standard.DataOutput.Constants;
using Branelor.StimulationTool;
using Branelor.Tools;
using AlnoTra.Common.Const;
using AlnoTra.ExtendedAnalog;
using AlnoTra.BranelorUpEsSwitcher;
using AlnoTra.SenseImpDynGroundControl;
using SysaLio;
using SysaLio.HardwareADCBoard;
using SysaLio.HardwareADCBoard.Exceptions;
using SysaLio.HardwareADCBoard.Helpers;
using SysaLio.HardwareADCBoard.ProtocolParser;
using SysaLio.Model;
using SysaLio.Model.Const;
using SysaLio.Recording;
using BranelorDataFilters.Filters.Implementations;
using BranelorDataFilters.SpinalCord;
using BranelorDataStream;
using JaldeVia;
using GalteLio;
using GalteLio.InstrumentManagement;
using GalteLio.InstrumentManagement.GeneratedLayouts.DataAcquisition;
using GalteLio.InstrumentManagement.GeneratedLayouts.DataAcquisition.ImpedanceMeasurement;
using GalteLio.InstrumentManagement.Recording;
using GalteLio.InstrumentManagement.Recording.Trigger;
using GalteLio.IPC;
using GalteLio.IPC.DigitalOut;
using GalteLio.Numerics;
using GalteLio.Parameter;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using BranelorVideoControlSync;
using BranelorWpfSignalStrength;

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
        private readonly DigitalEventTool m_pauseEventsDigitalOut;
        private readonly DigitalEventTool m_impTestEventsDigitalOut;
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
        /// on m_beatsCounterCheck.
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
        private Dictionary<int, DescriptiveStatistics> m_beatsCounterCheck;

        /// <summary>
        /// Start with a loss detection period even though nearly no data is incoming.
        /// </summary>
        private bool m_firstBeatCheckAfterAcquisitionStart;
        /// <summary>
        /// Null until the first block counter after acquisition start is seen; nullable so that a
        /// counter value of zero still counts as received.
        /// </summary>
        private long? m_firstBlockCounter;        
        private string m_acquisitionKind;
        private string m_recordingKind;
        private bool m_dataLossWarningShown;
        private bool m_modeToggleAnimationRunning;
        private bool m_showMe2100ReferenceElectrodeSubtractionStatus;
        private readonly SampledDataStreamSettings m_protocolSettingsElectroPhy;
        private readonly SampledDataStreamSettings m_protocolSettingsExtendedAnalog;
        private readonly SampledDataStreamSettings m_protocolSettingsAlternative;		        
        private readonly SampledDataStreamSettings m_protocolSettingsCommon;
        private readonly StreamSettings m_protocolSettingsTopo;
        private readonly SampledDataStreamSettings m_protocolSettingsExtendedAnalogSu;        
        private readonly SampledDataStreamSettings m_protocolSettingsExtendedAnalogHlbEaAdc;        
        private readonly SampledDataStreamSettings m_protocolSettingsExtendedAnalogHlbEaAdcAux;
        private readonly SampledDataStreamSettings m_protocolSettingsGenericCommon;
        private readonly SampledDataStreamSettings m_protocolSettingsGenericAnalog;
        private readonly SampledDataStreamSettings m_protocolSettingsGenericAdc;
        private readonly SampledDataStreamSettings m_protocolSettingsGenericAux;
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
        private bool m_experimentClosing;
        /// <summary>
        /// Readonly: the timer instance is created once and kept for the lifetime of the
        /// instrument, only its state changes.
        /// </summary>
        private readonly System.Timers.Timer m_closeCounterTimer;
        private TraceSwitch m_sourceDataAvailableFrameCounterDebugTrace;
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
        private bool m_initialSuspendedValue;
        private bool m_sampleBlockReceived;
        /// <summary>
        /// Null until the number of enabled mux channels is known; treat null as not yet determined
        /// rather than zero channels.
        /// </summary>
        private int? m_enabledMuxChannels;
        private bool m_enabledMuxChannelsInitial;
        private decimal m_enabledMuxChannelFrequency;
        private bool m_multiInstanceDaqScuMode; // => one instance of DaqScu: one digital mux state map for all devices and electrophy channels. when less than three DaqScu are available, we are in single instance mode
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
    }
    #endregion Class DataAcquisition
}

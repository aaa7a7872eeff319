/*
 * Drives the stimulus generator of an MEA recording system through a CStg200xDownloadNet device
 * object. It turns stimulus definitions into per-stimulator amplitude, duration and sideband
 * arrays, and it sets the electrode switches that route those stimulators to electrodes.
 * StimulusToStimulatorID maps each stimulus ID to one or more stimulator channels. The
 * dictionaries keyed by stimulus ID (data, durations, sidebands, modes, memory fit, states) are
 * created together in CreateStimulusStates and read by every later step. The usual order is
 * Initialize, then SetStimulus to build and cache the arrays, then DownloadStimulus to send them,
 * then Start or Stop with a trigger bitmask. Device status comes back through the HandleResult
 * callback, and list mode reshapes every sideband so a trailing pulse steps the device through
 * stored electrode configurations.
 */
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using System.Windows;
using System;
using System.Text;
using System.IO;
using Branelor.Usb;
using System.Linq;
using Branelor.Tools;
using Branelor.DeviceTools;
using Branelor.DeviceList;
using Branelor.MeaConfigurations;

namespace JaldeVia
{
    /// <summary>
    /// Manages the stimulus hardware of a multi-electrode array (MEA) recording system.
    /// </summary>
    public class StimulatorMEA2100
    {
        #region DataPoint class

        /// <summary>
        /// One segment of a stimulus or sideband. SetStimulus and ConvertDataPointsToStgData copy
        /// Time into the duration array, so Time is the length of the segment, not an absolute
        /// timestamp. In the unrolled lists raised by the pattern and sideband events, Time
        /// likewise holds the unrolled segment duration.
        /// </summary>
        public class DataPoint
        {
            /// <summary>
            /// Time in microseconds.
            /// </summary>
            public long Time { get; set; }

            /// <summary>
            /// Value in microvolt or nanoampere.
            /// </summary>
            public int Value { get; set; }

            public DataPoint(long time, int value)
            {
                Time = time;
                Value = value;
            }
        }

        #endregion

        #region StimulusDefinition class

        /// <summary>
        /// Input to SetStimulus, which keeps the instance itself in stimulusCache. The sideband
        /// durations are taken only from the SyncSignal times. The BlankingMarker times are never
        /// read; only its values at the same indexes are used.
        /// </summary>
        public class StimulusDefinition
        {
            /// <summary>
            /// StimulusID of this stimulus definition.
            /// </summary>
            public int StimulusID { get; set; }

            /// <summary>
            /// List of points, which define the points in time and values of the 
            /// stimulus current / voltage pattern.
            /// </summary>
            public List<DataPoint> StimulusPattern { get; set; }

            /// <summary>
            /// Positive values where blanking shall take place.
            /// </summary>
            public List<DataPoint> BlankingMarker { get; set; }

            /// <summary>
            /// Sync lines.
            /// Use SideBandBitForSyncChannel for the right bit offset of a sync channel.
            /// </summary>
            public List<DataPoint> SyncSignal { get; set; }

            /// <summary>
            /// If this ist set to true, the whole pattern is run through infinitly.
            /// </summary>
            public bool LoopStimulus { get; set; }

            /// <summary>
            /// Stimulator mode, either voltage or current.
            /// </summary>
            public enStgMode StgMode { get; set; }
        }

        #endregion

        #region StimulusState class

        /// <summary>
        /// One instance exists per stimulus ID, created by CreateStimulusStates with both tasks
        /// Disabled. Connect sets both tasks to Idle. HandleResult moves Stimulate between Running
        /// and Idle, DownloadStimulus moves DownloadStimulus to Starting and back to Idle, and
        /// Disconnect returns both tasks to Disabled.
        /// </summary>
        public class StimulusState
        {
            /// <summary>
            /// StimulusID of this state.
            /// </summary>
            public int StimulusID { get; set; }

            /// <summary>
            /// The current state of each task / feature of the stimulation device.
            /// The key defines the task / feature.
            /// The value is its current state.
            /// </summary>
            public Dictionary<enTask, enState> TaskStates { get; set; }

            public StimulusState()
            {
                // Replaced by an initializer in CreateStimulusStates. An instance built elsewhere
                // starts with no task keys, and indexing a missing key with the dictionary indexer
                // throws.
                TaskStates = new Dictionary<enTask, enState>();
            }
        }

        #endregion

        #region StateEventArgs class

        /// <summary>
        /// Every raise in this class passes the live stimulusStates dictionary by reference, so a
        /// handler that keeps it sees later state changes rather than a snapshot.
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            /// <summary>
            /// A message text, which describes the event.
            /// </summary>
            public string Message { get; private set; }

            /// <summary>
            /// Contains for each stimulusIDs (= activeStimulatorIDs) its State.
            /// The states and active stimulators can be used together to find out
            /// which states have changed (event).
            /// </summary>
            public Dictionary<int, StimulusState> States { get; private set; }

            /// <summary>
            /// Additional information could be queried with this list.
            /// </summary>
            public List<int> ActiveStimulatorIDs { get; private set; }

            public StateEventArgs(Dictionary<int, StimulusState> states, List<int> activeStimulatorIDs, string message)
            {
                States = states;
                Message = message;
                ActiveStimulatorIDs = activeStimulatorIDs;
            }
        }

        #endregion

        #region DeviceErrorArgs class

        /// <summary>
        /// Every raise in this class fills DateTimeTick with DateTime.Now.Ticks and uses
        /// enError.Unknown, with the USB exception message as text.
        /// </summary>
        public class DeviceErrorArgs : EventArgs
        {
            public DeviceErrorArgs(long dateTimeTick, enError error, string message)
            {
                DateTimeTick = dateTimeTick;
                Error = error;
                Message = message;
            }

            public long DateTimeTick { get; private set; }

            public enError Error { get; private set; }

            public string Message { get; private set; }
        }

        #endregion

        #region SideBandEventArgs class

        /// <summary>
        /// Raised by SetStimulus only when a handler is attached. Each DataPoint pairs an unrolled
        /// sideband segment duration with the sideband word, which carries the blanking, sync and
        /// list-mode bits.
        /// </summary>
        public class SideBandEventArgs : EventArgs
        {
            public int StimulusID { get; private set; }
            public List<DataPoint> UnrolledSideBand { get; private set; }

            public SideBandEventArgs(int stimulusID, List<DataPoint> unrolledSideBand)
            {
                StimulusID = stimulusID;
                UnrolledSideBand = unrolledSideBand;
            }
        }

        #endregion

        #region StimulusPatternEventArgs class

        /// <summary>
        /// Raised by SetStimulus only when a handler is attached. The list holds the unrolled
        /// stimulus as PrepareData produces it, built for the first stimulator of the stimulus ID.
        /// </summary>
        public class StimulusPatternEventArgs : EventArgs
        {
            public int StimulusID { get; private set; }
            public List<DataPoint> UnrolledStimulusPattern { get; private set; }

            public StimulusPatternEventArgs(int stimulusID, List<DataPoint> unrolledStimulusPattern)
            {
                StimulusID = stimulusID;
                UnrolledStimulusPattern = unrolledStimulusPattern;
            }
        }

        #endregion

        #region Enums

        public enum enState
        {
            /// <summary>
            /// Starting state
            /// </summary>
            Starting,
            /// <summary>
            /// Running state
            /// </summary>
            Running,
            /// <summary>
            /// Stopping state
            /// </summary>
            Stopping,
            /// <summary>
            /// Idle state
            /// </summary>
            Idle,
            /// <summary>
            /// Disabled state
            /// </summary>
            Disabled
        }

        /// <summary>
        /// Keys of StimulusState.TaskStates. CreateStimulusStates gives every state both keys, so
        /// the code here indexes them without checking.
        /// </summary>
        public enum enTask
        {
            DownloadStimulus, Stimulate
        }

        /// <summary>
        /// Passed unchanged to StimulatorMeaTriggerSourceHelper, which turns it into the device
        /// trigger source for the detected hardware family. SetStartModeToNull uses Software for
        /// every stimulus ID during Initialize.
        /// </summary>
        public enum enStartMode
        {
            Software, OnDacqStart, DigitalIn0,
            DigitalIn1, DigitalIn2, DigitalIn3, DigitalIn4, DigitalIn5, DigitalIn6, DigitalIn7, 
            DigitalIn8, DigitalIn9, DigitalIn10, DigitalIn11, DigitalIn12, DigitalIn13, DigitalIn14, DigitalIn15, 
            DigitalIn16, DigitalIn17, DigitalIn18, DigitalIn19, DigitalIn20, DigitalIn21, 
            DigitalIn22, DigitalIn23, DigitalIn24, DigitalIn25, DigitalIn26, DigitalIn27, 
            DigitalIn28, DigitalIn29, DigitalIn30, DigitalIn31, Feedback0, 
            Feedback1, Feedback2, Feedback3, Feedback4, Feedback5, Feedback6, Feedback7,
            AmplifierTriggerIn, ScuHeadstageOrControllerTrigger
        }

        /// <summary>
        /// Mapped one to one onto RetriggerActionEnumNet by DetermineRetriggerAction. The mapped
        /// value is the first retrigger action given to SetupRetriggerMode; the second argument is
        /// always Ignore.
        /// </summary>
        public enum EnRetriggerAction
        {
            Ignore, Restart, Stop, Gate
        }

        public enum enError
        {
            /// <summary>
            /// Unknown error
            /// </summary>
            Unknown,
            /// <summary>
            /// Connection interrupt. Please reset your hardware
            /// and restart this software.
            /// </summary>
            ConnectionInterrupt,
            /// <summary>
            /// Hardware not found. Is another application running,
            /// which occupies the hardware ressources?
            /// </summary>
            HardwareNotFound
        }

        /// <summary>
        /// Values are looked up per stimulator key in the artefactSuppression dictionaries. The two
        /// Dedicated variants switch a selected electrode to dedicated mode in
        /// SetupSelectedAndOtherElectrodes. The two Blanking variants make
        /// CalculateBlankingSettingsForSelectedElectrodes blank the whole electrode range.
        /// </summary>
        public enum enArtefactSuppression
        {
            /// <summary>
            /// For the selected electrode the blanking switch and the dedicated stimulator is activated.
            /// </summary>
            BlankingAndDedicated,
            /// <summary>
            /// For each electrode (selected and unselected) only the blanking switch is activated.
            /// </summary>
            Blanking,
            /// <summary>
            /// For the selected electrode the dedicated stimulator is activated.
            /// </summary>
            Dedicated,
            /// <summary>
            /// All artefact suppresion features are turned off.
            /// </summary>
            None
        }

        #endregion

        /// <summary>
        /// Issued whenever an event on the stimulation device happens.
        /// </summary>
        public event Action<StateEventArgs> EvtState;

        /// <summary>
        /// Issued whenever an unexpected error on the stimulation device occured.
        /// </summary>
        public event Action<DeviceErrorArgs> EvtError;

        /// <summary>
        /// Raised at most once per SetStimulus call. The unrolled list is built only when a handler
        /// is attached, so an unsubscribed event costs no extra copying.
        /// </summary>
        public event Action<SideBandEventArgs> EvtSideBand;
        public event Action<StimulusPatternEventArgs> EvtStimulusPattern;
        #region Private fields

        /// <summary>
        /// Raised from HandleResult only while listModeStarted is true. It carries the
        /// device-reported list index taken from additionalDataTag.
        /// </summary>
        public event Action<int> EvtListModeIndex;

        protected void OnEvtListModeIndex(int index) => EvtListModeIndex?.Invoke(index);
        /// <summary>
        /// The ranges and resolutions are read from the device in Initialize. SyncCapacity and
        /// ChannelCapacity are read in TestMemoryCapacity, which skips either test while it is
        /// null. ReadXML replaces the object with a fresh instance.
        /// </summary>
        public PropertyStimulatorMEA2100 Property { get; set; }

        /// <summary>
        /// Set by StartListMode and cleared by DisableListMode. It only gates the list-index event
        /// in HandleResult; isListModeActive is what changes how data is built and triggered.
        /// </summary>
        private bool listModeStarted;
        /// <summary>
        /// Selects the auxiliary lock mask in Connect, the SCU voltage destination in
        /// CalculateStgTarget and a range offset of 9 in Initialize. It also makes
        /// SetupElectrodeAndBlanking return at once and skips the voltage sideband in SetStimulus.
        /// </summary>
        private readonly bool isScuStimulator;


        #endregion

        /// <summary>
        /// This side band bit is used to trigger synchronisation signals.
        /// </summary>
        public static int SideBandBitForSyncChannel { get { return sideBandBitForSyncChannel; } }

        /// <summary>
        /// Exposes bit 6. ConvertDataPointsToStgData sets this bit on the sync word wherever the
        /// blanking marker is 1.
        /// </summary>
        public static int SideBandBitForStimulusNonZero { get { return sideBandBitForStimulusNonZero; } }

        /// <summary>
        /// Set once CreateStimulusStates has run. A second Initialize therefore does not add
        /// duplicate dictionary keys, unless it takes the hardware-reconnect path, which clears
        /// everything first.
        /// </summary>
        public bool Initialized { get; private set; }

        public DeviceID DeviceID { get; set; }

        public bool TestModeEnabled { get; private set; }

        /// <summary>
        /// Used in two ways: as a shift count for the list pulse word (1 &lt;&lt; 8 = 256) in the
        /// list-mode sideband, and as an amount added to analog input source values in
        /// SetListModeTriggerSources. Both uses have to stay equal for the pulse to reach the
        /// trigger input.
        /// </summary>
        private const int SideBandForListMode = 8; // = 0b00001000;

        /// <summary>
        /// Shift count for the sync bit: a sync value of 1 becomes 1 &lt;&lt; 7 = 128 in the
        /// sideband word.
        /// </summary>
        private const int sideBandBitForSyncChannel = 7;

        /// <summary>
        /// The three current-mode timing arguments given to CreateSideband. Their largest value,
        /// 20, is also the settle target in AdjustStimulusLoopingToStgRequirements.
        /// </summary>
        private const uint Bit0Current = 20;
        private const uint Bit3Current = 0;

        private const uint Bit4Current = 20;

        /// <summary>
        /// The voltage-mode counterparts given to CreateSideband. Their largest value, 800, is the
        /// voltage settle target.
        /// </summary>
        private const uint Bit0Voltage = 40;

        private const uint Bit3Voltage = 800;
        private const uint Bit4Voltage = 40;

        private const int sideBandBitForStimulusNonZero = 6;

        /// <summary>
        /// Taken with Monitor.Enter in TestConnect and released either there on a USB exception or
        /// in TestDisconnect.
        /// </summary>
        private object testConnectLock = new object();

        /// <summary>
        /// Created last in the constructor with HandleResult as its status callback. Every device
        /// call in this class goes through this object.
        /// </summary>
        private readonly CStg200xDownloadNet stg;

        /// <summary>
        /// Owns the mapping between stimulus IDs, stimulator (channel) IDs, trigger indexes and
        /// electrode ranges. Almost every method asks it which stimulators belong to a stimulus.
        /// </summary>
        private StimulusToStimulatorID stimulatorIDHandler;

        /// <summary>
        /// stimulusData and stimulusDurations are parallel arrays per stimulus ID. SetStimulus
        /// fills them, the loop step may pad them, and DownloadStimulus sends them. An empty array
        /// means DownloadStimulus skips the memory checks and sends nothing for that ID.
        /// </summary>
        private readonly Dictionary<int, int[]> stimulusData;
        private Dictionary<int, ulong[]> stimulusDurations;
        /// <summary>
        /// Holds the combined blanking and sync sideband produced by CreateSideband for each
        /// stimulus ID. In list mode it also holds the wait slot and the list pulse.
        /// </summary>
        private Dictionary<int, CStimulusFunctionNet.SidebandData> sideBands;
        /// <summary>
        /// Defaults to Voltage in CreateStimulusStates and is overwritten from
        /// StimulusDefinition.StgMode in SetStimulus. It decides the device destination, the
        /// sideband timing constants and the list-mode wait time.
        /// </summary>
        private Dictionary<int, enStgMode> stgModes;

        /// <summary>
        /// stimulusID, stimulatorID, stimulus memory fits, stimulus memory usage in %,
        /// sync memory fits, sync memory usage in %
        /// </summary>
        private Dictionary<int, Dictionary<int, (bool, double, bool, double)>> stimDefFitsMemory;

        /// <summary>
        /// Shared with event handlers through StateEventArgs. Its keys are exactly the IDs created
        /// by CreateStimulusStates.
        /// </summary>
        private readonly Dictionary<int, StimulusState> stimulusStates;

        /// <summary>
        /// Keyed by stimulator ID, not stimulus ID. In list mode it records how long each
        /// stimulator drives a nonzero value. The largest entry sets the wait slot of every
        /// sideband. Initialize clears it only on the hardware-reconnect path.
        /// </summary>
        private Dictionary<int, long> lastTimeOfStimulus = new Dictionary<int, long>();
        /// <summary>
        /// The last definition passed to SetStimulus for each ID. SetListMode replays it to rebuild
        /// data for the new mode, and SetStimulus replays the smallest ID. Connect clears it on
        /// every successful connection.
        /// </summary>
        private Dictionary<int, StimulusDefinition> stimulusCache = new Dictionary<int, StimulusDefinition>();

        /// <summary>
        /// Lower bounds for the list-mode wait slot, chosen by stimulus mode in the list-mode
        /// sideband rewrite.
        /// </summary>
        private const long PostTimeToWaitBeforeSwitchesAreChangedCurrent = 20;
        private const long PostTimeToWaitBeforeSwitchesAreChangedVoltage = 800;

        /// <summary>
        /// Length of the final list-mode sideband slot that carries the list pulse bit.
        /// </summary>
        private const long DurationOfListModeSideBandPulse = 100;

        /// <summary>
        /// Set only by SetListMode. While true, ConvertDataPointsToStgData reserves two extra
        /// sideband slots, loop padding is skipped, and trigger masks use the list stimulators.
        /// DownloadStimulus also sets up the list-mode trigger instead of the normal one.
        /// </summary>
        private bool isListModeActive;
        /// <summary>
        /// Null until DownloadListMode runs. SetupListModeTrigger uses 1 while it is null.
        /// </summary>
        private int? listModeLoopCount;

        /// <summary>
        /// Width of the channel and sync masks that SetupListModeTrigger builds for ME2100 and
        /// MEA2100-LP devices.
        /// </summary>
        private readonly int numberOfME2100StimulatorsPerHeadstage;

        /// <summary>
        /// Empty until Initialize calls CalculateTriggerToChannelAndSyncMap. Both maps are reused
        /// by the non-list SetupTrigger call in DownloadStimulus.
        /// </summary>
        private uint[] triggerToChannelMap = new uint[0];
        private uint[] triggerToSyncMap = new uint[0];

        /// <summary>
        /// Creates a new instance of MEA2100Stimulator without informing any other instance (if present) about its presence.
        /// </summary>
        public StimulatorMEA2100(
            bool testModeEnabled,
            int numberOfME2100StimulatorsPerHeadstage)
            : this(testModeEnabled, null, false, false, numberOfME2100StimulatorsPerHeadstage)
        {
        }

        /// <summary>
        /// Creates a new object from type MEA2100Stimulator.
        /// </summary>
        /// <param name="deviceID"> The device id of the STG device. The device ID is normally
        /// determined from device arrival events.
        /// </param>
        /// <param name="numberOfME2100StimulatorsPerHeadstage">The number of ME2100Stimulator
        /// instances per headstage.</param>
        public StimulatorMEA2100(
            bool testModeEnabled,
            DeviceID deviceID,
            bool isScuStimulator,
            bool isScuStimulatorMultiInstance,
            int numberOfME2100StimulatorsPerHeadstage)
        {
            // The ID handler is built before the dictionaries because CreateStimulusStates and
            // HandleResult both depend on it. The dictionaries stay empty until Initialize runs
            // CreateStimulusStates.
            this.isScuStimulator = isScuStimulator;
            this.numberOfME2100StimulatorsPerHeadstage = numberOfME2100StimulatorsPerHeadstage;
            Property = new PropertyStimulatorMEA2100();
            Initialized = false;

            DeviceID = deviceID;


            stimulatorIDHandler = new StimulusToStimulatorID(DeviceID, isScuStimulator, isScuStimulatorMultiInstance);

            // Without a device ID the map cannot be computed yet; Initialize computes it later on
            // its non-reconnect path.
            if (deviceID != null)
            {
                stimulatorIDHandler.CalculateFunctionNetStimulusIDMap();
            }

            TestModeEnabled = testModeEnabled;
            stimulusStates = new Dictionary<int, StimulusState>();
            stimulusData = new Dictionary<int, int[]>();
            stimulusDurations = new Dictionary<int, ulong[]>();
            sideBands = new Dictionary<int, CStimulusFunctionNet.SidebandData>();
            stgModes = new Dictionary<int, enStgMode>();
            stimDefFitsMemory = new Dictionary<int, Dictionary<int, (bool, double, bool, double)>>();
            // HandleResult reads stimulatorIDHandler and stimulusStates, and both are assigned
            // above, so a status callback after this line finds them set.
            stg = new CStg200xDownloadNet(HandleResult);
        }

        /// <summary>
        /// Creates new instances of stimulus state objects with their initial state.
        /// After this method ends, it is ensured, that all used IDs are defined in stimulusStates, stimulusData, 
        /// stimulusDurations, sideBands and stgModes.
        /// </summary>
        private void CreateStimulusStates()
        {
            // Uses Dictionary.Add throughout, so running this twice without clearing throws on
            // duplicate keys. Initialize clears every dictionary before its second call.
            foreach (int i in stimulatorIDHandler.GetStimulusIDs())
            {
                StimulusState s = new StimulusState()
                {
                    StimulusID = i,
                    TaskStates = new Dictionary<enTask, enState>()
                    {
                        { enTask.DownloadStimulus, enState.Disabled },
                        { enTask.Stimulate, enState.Disabled }
                    }
                };
                stimulusStates.Add(i, s);
                stimulusData.Add(i, new int[0]);
                stimulusDurations.Add(i, new ulong[0]);
                sideBands.Add(i, new CStimulusFunctionNet.SidebandData());
                // New IDs start in voltage mode with empty data. Each of their stimulators is
                // marked as fitting both memories at 0% usage.
                stgModes.Add(i, enStgMode.Voltage);
                Dictionary<int, (bool, double, bool, double)> d = new Dictionary<int, (bool, double, bool, double)>();
                foreach (int j in stimulatorIDHandler.GetStimulatorIDs(i))
                {
                    d.Add(j, (true, 0, true, 0));
                }
                stimDefFitsMemory.Add(i, d);
            }
        }

        /// <summary>
        /// Status callback from the device. Trigger indexes without a known stimulus ID are
        /// skipped. The message lists indexes concatenated without separators, so 1 and 2 read as
        /// "12".
        /// </summary>
        private void HandleResult(uint resultType, StgStatusNet result, int[] additionalDataTag)
        {
            string startedTriggers = string.Empty;
            string stoppedTriggers = string.Empty;

            // ForeachHelper yields each trigger status with its position. That position is the
            // trigger index, which the handler maps back to a stimulus ID.
            foreach (ForeachHelper.Item<Stg200xTriggerStatusEnumNet> p in ForeachHelper.WithIndex(result.TiggerStatus))
            {
                int stimulationIndex = this.stimulatorIDHandler.GetStimulusIDForTriggerIndex(p.Index);
                bool stimulusIndexFound = this.stimulatorIDHandler.GetStimulusIDs().Contains(stimulationIndex);

                // Trigger indexes that map to no active stimulus ID are ignored entirely, so they
                // neither change a state nor appear in the message.
                if (!stimulusIndexFound) continue;

                // A running trigger marks the stimulus as Running. Only triggers listed as changed
                // in this report are named in the message, so a trigger that stays running is not
                // repeated.
                if (p.Value == Stg200xTriggerStatusEnumNet.CSTG2XX_TS_START)
                {
                    this.stimulusStates[stimulationIndex].TaskStates[enTask.Stimulate] = enState.Running;
                    if (result.ListOfChangedTriggers.Contains((uint)p.Index))
                    {
                        startedTriggers += p.Index;
                    }
                    continue;
                }

                // A stopped trigger marks the stimulus Idle and, if it changed, is added to the
                // stopped list.
                if (p.Value == Stg200xTriggerStatusEnumNet.CSTG2XX_TS_STOP)
                {
                    this.stimulusStates[stimulationIndex].TaskStates[enTask.Stimulate] = enState.Idle;
                    if (result.ListOfChangedTriggers.Contains((uint)p.Index))
                    {
                        stoppedTriggers += p.Index;
                    }
                    continue;
                }

                // An invalid status is handled like a stop. The stimulus becomes Idle and the
                // trigger is reported as stopped when it changed.
                if (p.Value == Stg200xTriggerStatusEnumNet.CSTG2XX_TS_INVALID)
                {
                    if (this.stimulusStates.ContainsKey(stimulationIndex))
                    {
                        this.stimulusStates[stimulationIndex].TaskStates[enTask.Stimulate] = enState.Idle;
                    }
                    if (result.ListOfChangedTriggers.Contains((uint)p.Index))
                    {
                        stoppedTriggers += p.Index;
                    }
                }
            }

            // EvtState is raised on every status callback, even when no trigger changed. In that
            // case both lists in the message are empty.
            List<int> activeStimulatorIDs = this.stimulatorIDHandler.GetStimulusIDs();
            if (this.EvtState != null)
            {
                EvtState(new StateEventArgs(this.stimulusStates, activeStimulatorIDs,
                    "Stimulation started on STG(s) " + startedTriggers + "; Stimulation stopped on STG(s) " + stoppedTriggers));
            }

            // The list index arrives in additionalDataTag at the position given by the stimulus ID
            // count.
            if (listModeStarted)
            {
                // additionalDataTag must have more entries than the stimulus ID count, or the
                // indexer throws.
                int activeStimIndex = stimulatorIDHandler.GetFunctionNetStimulusIDCount();
                OnEvtListModeIndex(additionalDataTag[activeStimIndex]);
            }
        }

        /// <summary>
        /// Connects to the STG device.
        /// Must be called before (prior) calling any other public methods.
        /// </summary>
        public DeviceResult Initialize(bool fromArrival)
        {
            DeviceResult result = DeviceResult.CreateOkResult();

            // Multi-instance detection is only asked of SCU devices; any other device counts as
            // single instance.
            bool isScu = DeviceID.IsScuDevice();
            bool isScuMultiInstance = isScu ? DeviceID.IsScuMultiInstance() : false;

            // Only an SCU multi-instance device reported by an arrival event takes the full-reset
            // path below.
            bool connectToHardware = isScuMultiInstance && fromArrival;
            if (!Initialized)
            {
                CreateStimulusStates();
                Initialized = true;
            }

            try
            {
                // Connect returns false without throwing when the device list has no entry or the
                // device call fails. That produces the fail result in the else branch.
                if (Connect())
                {
                    DeviceID.Ident = DeviceID.DeviceName;

                    if (connectToHardware)
                    {
                        // Every per-ID dictionary is cleared before CreateStimulusStates, because
                        // that method adds keys and would throw on any ID that is already present.
                        stimulusStates.Clear();
                        stimulusData.Clear();
                        stimulusDurations.Clear();
                        sideBands.Clear();
                        stgModes.Clear();
                        stimDefFitsMemory.Clear();

                        CreateStimulusStates();

                        Initialized = true;

                        ResetCacheOnConnect();

                        lastTimeOfStimulus.Clear();
                    }
                    else
                    {
                        // Without the full reset only the stimulus-ID map is recomputed, and the
                        // existing dictionaries are kept.
                        this.stimulatorIDHandler.CalculateFunctionNetStimulusIDMap();
                    }

                    // The order matters: all stimulators are stopped before the trigger maps are
                    // rebuilt and sent. The maps then match the current stimulator set before any
                    // start command can reach them.
                    StopAll();
                    CalculateTriggerToChannelAndSyncMap();
                    // An array of ones, one per trigger map entry, passed to SetupTrigger as the
                    // per-trigger repeat counts.
                    uint[] _triggerToChannelMap = Array.ConvertAll(new uint[triggerToChannelMap.Length], x => (uint)1);
                    stg.SetupTrigger((uint)this.stimulatorIDHandler.GetFunctionNetStimulusIDCount(), triggerToChannelMap, triggerToSyncMap, _triggerToChannelMap);

                    // Resets every stimulus ID to a software start with retrigger Ignore, so no
                    // external input starts stimulation until SetStartMode is called.
                    SetStartModeToNull();

                    // List mode is turned off on MEA21-family devices only when Initialize was not
                    // called from an arrival event.
                    if (!fromArrival && IsBetaScreenConfiguration())
                    {
                        DisableListMode();
                    }

                    // The electrode switches and both memories are cleared before the output
                    // ranges are read from the device.
                    SetupElectrodeAndBlanking();
                    SetStimulusMemoryToZero();
                    SetSyncMemoryToZero();
                    // Channel offset used to read ranges: 9 for an SCU stimulator, otherwise twice
                    // the connector index of the last valid ME2100 headstage.
                    uint offset = 0;
                    if (DeviceID.IsScuDevice())
                    {
                        if (this.isScuStimulator)
                        {
                            offset = 9;
                        }
                        else
                        {
                            var dict = DeviceID.Me2100Settings.HeadstageSettings;
                            // When several valid headstages are present, later entries overwrite
                            // earlier ones, so the offset comes from the last valid entry in the
                            // dictionary's enumeration order.
                            foreach (var pair in dict)
                            {
                                if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(pair.Key))
                                {
                                    offset = (uint)(pair.Value.HeadstageConnectorIndex * 2);
                                }
                            }
                        }
                    }
                    else
                    {
                        offset = 0;
                    }

                    // The ranges and resolutions are read at the offset chosen above and stored on
                    // Property for the rest of the program.
                    Property.CurrentRange = stg.GetCurrentRangeInNanoAmp(offset);
                    Property.CurrentResolution = stg.GetCurrentResolutionInNanoAmp(offset);
                    Property.VoltageRange = stg.GetVoltageRangeInMicroVolt(offset);
                    Property.VoltageResolution = stg.GetVoltageResolutionInMicroVolt(offset);
                }
                else
                {
                    result = DeviceResult.CreateFailResult("Failed to connect to STG device.");
                }
            }
            catch (CUsbExceptionNet ex)
            {
                result = DeviceResult.CreateFailResult(ex.Message);
            }

            return result;

        }

        private bool IsBetaScreenConfiguration()
        {
            // A missing device ID counts as not being an MEA21-family configuration.
            return !(DeviceID == null) && (DeviceID.IsMea21Device() || DeviceID.IsMea21_256Device());
        }

        /// <summary>
        /// Clears the cached stimulus definitions.
        /// </summary>
        private void ResetCacheOnConnect()
        {
            stimulusCache.Clear();
        }

        private void SetStartModeToNull()
        {
            // Used during Initialize so that every stimulus ID starts from a known software
            // trigger with retriggers ignored.
            List<int> ids = stimulatorIDHandler.GetStimulusIDs();
            SetStartMode(ids, StimulatorMEA2100.enStartMode.Software, StimulatorMEA2100.EnRetriggerAction.Ignore);
        }

        /// <summary>
        /// Sets the start mode of the stimulators, but does not issue a request to start the stimulation.
        /// </summary>
        /// <param name="stimulusIDs"></param>
        /// <param name="mode"></param>
        /// <param name="retriggerAction"></param>
        public void SetStartMode(List<int> stimulusIDs, StimulatorMEA2100.enStartMode mode, StimulatorMEA2100.EnRetriggerAction retriggerAction)
        {
            // On SCU devices the trigger source is only set if at least one requested ID belongs
            // to this instance. SetTriggerSourceAndRetriggerMode still receives the full requested
            // list.
            bool triggerSourceSet = false;

            TriggerSourceEnumNet newTriggerSource = 0;
            if (DeviceID.IsScuDevice())
            {
                List<int> scuStimulusIDs = new List<int>();
                List<int> functionNetIDs = this.stimulatorIDHandler.GetStimulusIDs();
                foreach (int i in stimulusIDs)
                {
                    if (functionNetIDs.Contains(i))
                    {
                        scuStimulusIDs.Add(i);
                    }
                }

                if (scuStimulusIDs.Count > 0)
                {
                    newTriggerSource = DetermineTriggerSourceScu(mode);
                    triggerSourceSet = true;
                }
            }
            else if (DeviceID.IsMea21_256Device())
            {
                // 256-channel devices get their own trigger-source helper. Every other non-SCU
                // device uses the ME2100/MEA2100-LP helper.
                newTriggerSource = DetermineTriggerSourceBetaScreen(mode);
                triggerSourceSet = true;
            }
            else
            {
                newTriggerSource = DetermineTriggerSourceMe2100OrMea2100Lp(mode);
                triggerSourceSet = true;
            }

            if (triggerSourceSet)
            {
                SetTriggerSourceAndRetriggerMode(stimulusIDs, retriggerAction, newTriggerSource, mode);
            }
        }

        private TriggerSourceEnumNet DetermineTriggerSourceBetaScreen(StimulatorMEA2100.enStartMode mode)
        {
            return StimulatorMeaTriggerSourceHelper.CreateTriggerSourceBetaScreen(DeviceID, mode);
        }

        private TriggerSourceEnumNet DetermineTriggerSourceScu(StimulatorMEA2100.enStartMode mode)
        {
            return StimulatorMeaTriggerSourceHelper.CreateTriggerSourceScu(DeviceID, mode, isScuStimulator);
        }

        private TriggerSourceEnumNet DetermineTriggerSourceMe2100OrMea2100Lp(StimulatorMEA2100.enStartMode mode)
        {
            return StimulatorMeaTriggerSourceHelper.CreateTriggerSourceMea2100(DeviceID, mode);
        }

        /// <summary>
        /// In list mode every stimulator shares one trigger source. It is the new source only if
        /// the request includes the list stimulus; otherwise the current source of the first
        /// stimulator is kept.
        /// </summary>
        private void SetTriggerSourceAndRetriggerMode(List<int> stimulusIDs, EnRetriggerAction retriggerAction, TriggerSourceEnumNet newTriggerSource, StimulatorMEA2100.enStartMode mode)
        {
            // Outside list mode every stimulator of the requested IDs gets the new source. The
            // stimulator ID is narrowed to sbyte for SetupRetriggerMode.
            RetriggerActionEnumNet deviceRetriggerAction = DetermineRetriggerAction(retriggerAction);
            List<int> allStimulatorIds = stimulatorIDHandler.GetStimulatorIDs(stimulusIDs);

            if (isListModeActive)
            {
                List<int> allStimulusIds = this.stimulatorIDHandler.GetStimulusIDs();
                allStimulatorIds = this.stimulatorIDHandler.GetStimulatorIDs(allStimulusIds);

                int listStimulusId;
                // The list stimulus is the first stimulus ID in ME2100 multi-instance mode and
                // stimulus ID 1 otherwise.
                if (DeviceID.Me2100Settings != null && DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
                {
                    listStimulusId = this.stimulatorIDHandler.GetStimulusIDs().First();
                }
                else
                {
                    listStimulusId = 1;
                }

                TriggerSourceEnumNet triggerSource;
                if (stimulusIDs.Contains(listStimulusId))
                {
                    triggerSource = newTriggerSource;
                }
                else
                {
                    // Reads the source currently set on the first stimulator and writes it back to
                    // all stimulators, so a request that omits the list stimulus leaves the shared
                    // source unchanged.
                    triggerSource = stg.GetTriggerSource((uint)allStimulatorIds.First());
                }

                foreach (int stimulatorId in allStimulatorIds)
                {
                    stg.SetTriggerSource((uint)stimulatorId, triggerSource);
                    stg.SetupRetriggerMode((sbyte)stimulatorId, deviceRetriggerAction, RetriggerActionEnumNet.CSTG2XX_RA_IGNORE);
                }
            }
            else
            {
                foreach (int stimulatorId in allStimulatorIds)
                {
                    stg.SetTriggerSource((uint)stimulatorId, newTriggerSource);
                    stg.SetupRetriggerMode((sbyte)stimulatorId, deviceRetriggerAction, RetriggerActionEnumNet.CSTG2XX_RA_IGNORE);
                }
            }
        }

        /// <summary>
        /// Converts the application enum to the device enum. Any value not listed in the switch
        /// falls back to Ignore.
        /// </summary>
        private static RetriggerActionEnumNet DetermineRetriggerAction(EnRetriggerAction retriggerAction)
        {
            RetriggerActionEnumNet deviceRetriggerAction = RetriggerActionEnumNet.CSTG2XX_RA_IGNORE;
            switch (retriggerAction)
            {
                case EnRetriggerAction.Gate:
                    deviceRetriggerAction = RetriggerActionEnumNet.CSTG2XX_RA_GATE;
                    break;

                case EnRetriggerAction.Ignore:
                    deviceRetriggerAction = RetriggerActionEnumNet.CSTG2XX_RA_IGNORE;
                    break;

                case EnRetriggerAction.Restart:
                    deviceRetriggerAction = RetriggerActionEnumNet.CSTG2XX_RA_RESTART;
                    break;

                case EnRetriggerAction.Stop:
                    deviceRetriggerAction = RetriggerActionEnumNet.CSTG2XX_RA_STOP;
                    break;
            }
            return deviceRetriggerAction;
        }

        /// <summary>
        /// Enables stimulation. Issues a request to start the stimulation on all enabled
        /// stimulators.
        /// </summary>
        public void StartAll()
        {
            // Starts every known stimulus ID. In list mode CalculateTriggerMask replaces them with
            // the list stimulators.
            List<int> l = stimulatorIDHandler.GetStimulusIDs();
            Start(l);
        }

        /// <summary>
        /// Start triggers the start of the given stimuli.
        /// </summary>
        /// <param name="stimulusIDs"></param>
        public void Start(List<int> stimulusIDs)
        {
            // One SendStart call covers all requested stimulators through a single bitmask.
            uint stgIDMask = CalculateTriggerMask(stimulusIDs);
            stg.SendStart(stgIDMask);
        }

        /// <summary>
        /// Builds a bitmask with one bit per stimulator ID. Example: IDs 0 and 2 give 0b101. In
        /// list mode the requested IDs are ignored and the stimulators of the first stimulus ID are
        /// used instead. IDs of 32 or more would overflow the shift.
        /// </summary>
        private uint CalculateTriggerMask(List<int> stimulusIDs)
        {
            uint triggerMask = 0;
            if (!isListModeActive)
            {
                foreach (int stimulatorId in stimulatorIDHandler.GetStimulatorIDs(stimulusIDs))
                {
                    // Adding each bit gives the same result as a bitwise OR only while the
                    // stimulator IDs are distinct.
                    triggerMask += (uint)(1 << stimulatorId);
                }
            }
            else
            {
                // In list mode the stimulators of the first stimulus ID are triggered together,
                // whatever IDs the caller passed.
                foreach (int stimulatorId in GetListStimulators())
                {
                    triggerMask += (uint)(1 << stimulatorId);
                }
            }

            return triggerMask;
        }

        /// <summary>
        /// This method stops the aprropriate stimulation.
        /// </summary>
        public void StopAll()
        {
            // Called by Initialize and Disconnect, so stopping happens before any reconfiguration.
            List<int> l = stimulatorIDHandler.GetStimulusIDs();
            Stop(l);
        }

        /// <summary>
        /// Only the stimulators are started which are connected to the electrodes of the
        /// electrode array (headstage) specified.
        /// </summary>
        /// <param name="stimulusIDs"></param>
        /// <param name="arrayIndex"></param>
        public void StartHeadstageStimulators(List<int> stimulusIDs, int arrayIndex)
        {
            // Keeps only the stimulus IDs whose stimulators belong to the given headstage. An
            // empty result gives a mask of 0 for SendStart, except in list mode, where the list
            // stimulators are used.
            var availableStimulators = stimulusIDs.Where(stimIndex =>
                stimulatorIDHandler.IsStimulatorFromHeadstage(stimIndex, arrayIndex)
            ).ToList();

            Start(availableStimulators);
        }

        /// <summary>
        /// Only the stimulators are stopped which are connected to the electrodes of the
        /// electrode array (headstage) specified.
        /// </summary>
        /// <param name="stimulusIDs"></param>
        /// <param name="arrayIndex"></param>
        public void StopHeadstageStimulators(List<int> stimulusIDs, int arrayIndex)
        {
            // Same filtering as StartHeadstageStimulators, passed to Stop instead.
            var availableStimulators = stimulusIDs.Where(stimIndex =>
                stimulatorIDHandler.IsStimulatorFromHeadstage(stimIndex, arrayIndex)
            ).ToList();

            Stop(availableStimulators);
        }

        /// <summary>
        /// Stop stopps the output of the given stimuli.
        /// </summary>
        /// <param name="stimulusIDs"></param>
        public void Stop(List<int> stimulusIDs)
        {
            // Stop builds the same kind of mask as Start, so it follows the same list-mode rule.
            uint stgIDMask = CalculateTriggerMask(stimulusIDs);
            stg.SendStop(stgIDMask);
        }

        /// <summary>
        /// Stop stopps the output of all stimulators.
        /// </summary>
        public void StopAllUsed()
        {
            // Stops every known stimulus ID, the same set StopAll uses.
            List<int> l = stimulatorIDHandler.GetStimulusIDs();
            Stop(l);
        }

        /// <summary>
        /// Downloads/Loads a stimulus definition into the stimulator.
        /// </summary>
        /// <param name="stimulusID"></param>
        public (bool Success, bool TriedDownload) DownloadStimulus(int stimulusID)
        {
            // An unknown ID returns (false, false) without any device call, so the caller can tell
            // that no download was attempted.
            bool canDownloadStimulusForId = stimulatorIDHandler.GetStimulusIDs().Contains(stimulusID);
            if (!canDownloadStimulusForId) return (false, false);

            List<int> usedElectrodeIDs = stimulatorIDHandler.GetStimulatorIDs(stimulusID);

            STG_DestinationEnumNet target = CalculateStgTarget(stimulusID);

            // Channel and sync data of every stimulator are cleared before the memory check. A
            // download refused below therefore leaves those stimulators empty.
            foreach (int id in usedElectrodeIDs)
            {
                stg.ClearChannelData((uint)id);
                stg.ClearSyncData((uint)id);
            }

            // Every stimulator is checked against the same available-memory figure, read once.
            var availableMemory = stg.GetAvailableMemory();
            foreach (int id in usedElectrodeIDs)
            {
                // IDs without stimulus data skip both memory checks and, further down, the data
                // transfer itself.
                if (stimulusData[stimulusID].Length != 0)
                {
                    var deviceData = stg.Stimulus.PrepareData(id, stimulusData[stimulusID], stimulusDurations[stimulusID], target);
                    // In list mode this records each stimulator's active duration from the
                    // prepared device data, which the list-mode sideband step compares across
                    // stimulators.
                    if (isListModeActive)
                    {
                        long durationNeededForStimulus = CalculateDurationNeededForStimulus(deviceData);
                        lastTimeOfStimulus[id] = durationNeededForStimulus;
                    }
                    // A stimulus or sideband larger than the available memory shows a message box
                    // and returns (false, true). The states stay as they were and no event is
                    // raised.
                    if (deviceData.DeviceDataLength > availableMemory)
                    {
                        MessageBox.Show("Error downloading stimulus definition to " + DeviceID.DeviceName + " hardware."
                            + String.Format("\n\nThe stimulus definition exceeds ({0} byte) the available memory on the device ({1})",
                                deviceData.DeviceDataLength, availableMemory));
                        return (Success: false, TriedDownload: true);
                    }
                    var sidebandDeviceData = stg.Stimulus.PrepareData(id, sideBands[stimulusID].Sideband, sideBands[stimulusID].Duration, STG_DestinationEnumNet.CSTG2XX_DD_SIDEBAND);
                    if (sidebandDeviceData.DeviceDataLength > availableMemory)
                    {
                        MessageBox.Show("Error downloading sideband definition to " + DeviceID.DeviceName + " hardware."
                            + String.Format("\n\nThe sideband definition exceeds ({0} byte) the available memory on the device ({1})",
                                sidebandDeviceData.DeviceDataLength, availableMemory));
                        return (Success: false, TriedDownload: true);
                    }
                }
            }

            // Marked Starting before the transfer, so EvtState handlers see a download in
            // progress. First throws if the stimulus has no stimulators.
            stimulusStates[stimulusID].TaskStates[enTask.DownloadStimulus] = enState.Starting;

            List<int> activeStimulatorIDs = stimulatorIDHandler.GetStimulusIDs();
            if (EvtState != null)
            {
                EvtState(new StateEventArgs(stimulusStates, activeStimulatorIDs, "Downloading stimulus data to STG:" + stimulusID.ToString() + " stimulator: " + usedElectrodeIDs.First().ToString()));
            }

            // Clears again through the function-net stimulator IDs of this stimulus, which
            // ClearStimulusMemory and ClearSyncMemory look up themselves.
            ClearStimulusMemory(stimulusID);
            // Current and voltage mode are mutually exclusive per stimulator, so the mode is set
            // before any data is sent.
            ClearSyncMemory(stimulusID);
            // set stimulation to current OR voltage mode. Not both!
            if (target == STG_DestinationEnumNet.CSTG2XX_DD_CURRENT)
            {
                foreach (int id in usedElectrodeIDs)
                {
                    stg.SetCurrentMode((uint)id);
                }
            }
            else
            {
                foreach (int id in usedElectrodeIDs)
                {
                    stg.SetVoltageMode((uint)id);
                }
            }
            // prepare data (create device data buffer) and set the device data buffer
            foreach (int id in usedElectrodeIDs)
            {
                // Each stimulator gets the stimulus data in its own destination and the sideband
                // in the sideband destination.
                if (stimulusData[stimulusID].Length != 0)
                {
                    stg.PrepareAndSendData((uint)id, stimulusData[stimulusID], stimulusDurations[stimulusID], target);
                    stg.PrepareAndSendData((uint)id, sideBands[stimulusID].Sideband, sideBands[stimulusID].Duration, STG_DestinationEnumNet.CSTG2XX_DD_SIDEBAND);
                }
            }

            // In list mode only the lowest stimulus ID carries the list-advance pulse. Its
            // sideband is stretched so the pulse fires after the longest sideband of all active
            // stimuli; otherwise the list could advance while another stimulator is still running.
            if (isListModeActive)
            {
                int smallestActiveStimIndex = stimulatorIDHandler.GetStimulusIDs().Min();
                // Ends up holding the sideband length of the smallest ID's last visited
                // stimulator, excluding the final list pulse entry.
                ulong sideBandMaxDurationMinusStimulusDuration = 0;

                ulong largestSideBandDurationTime = 0;
                foreach (int activeStimIndex in stimulatorIDHandler.GetStimulusIDs())
                {
                    if (sideBands[activeStimIndex].Sideband.Length != 0)
                    {
                        foreach (int stimulatorId in this.stimulatorIDHandler.GetFunctionNetStimulatorIDs(activeStimIndex))
                        {
                            // CalculateSideBandDuration drops the last unrolled entry, which in
                            // list mode is the list pulse, so only the time before the pulse is
                            // compared.
                            ulong thisSideBandDurationTime = CalculateSideBandDuration(stg.Stimulus.PrepareData(stimulatorId, sideBands[activeStimIndex].Sideband, sideBands[activeStimIndex].Duration,
                                STG_DestinationEnumNet.CSTG2XX_DD_SIDEBAND));

                            if (activeStimIndex == smallestActiveStimIndex)
                            {
                                sideBandMaxDurationMinusStimulusDuration = thisSideBandDurationTime;
                            }

                            if (thisSideBandDurationTime > largestSideBandDurationTime)
                            {
                                largestSideBandDurationTime = thisSideBandDurationTime;
                            }
                        }
                    }
                }
                foreach (int stimulatorId in this.stimulatorIDHandler.GetFunctionNetStimulatorIDs(smallestActiveStimIndex))
                {
                    if (sideBands[smallestActiveStimIndex].Sideband.Length != 0)
                    {
                        // Keeps the value and duration of the final slot, the list pulse, so they
                        // can be appended again after the gap.
                        var lastSideBand = sideBands[smallestActiveStimIndex].Sideband.Last();
                        var lastSideBandDuration = sideBands[smallestActiveStimIndex].Duration.Last();

                        // Zeros the old pulse slot, pads it by the missing time, and then
                        // re-appends the pulse. Example: own 3000 µs against a largest of 4000 µs
                        // inserts a 1000 µs gap before the pulse.
                        if (largestSideBandDurationTime > sideBandMaxDurationMinusStimulusDuration)
                        {
                            var sideband = new List<int>(sideBands[smallestActiveStimIndex].Sideband);
                            var sidebandDurations = new List<ulong>(sideBands[smallestActiveStimIndex].Duration);

                            // The former pulse slot becomes a zero-valued gap of the missing time,
                            // and the pulse follows it.
                            sideband[sideband.Count - 1] = 0;
                            sidebandDurations[sidebandDurations.Count - 1] = largestSideBandDurationTime - sideBandMaxDurationMinusStimulusDuration;

                            sideband.Add(lastSideBand);
                            sidebandDurations.Add(lastSideBandDuration);


                            stg.PrepareAndSendData((uint)stimulatorId, sideband.ToArray(), sidebandDurations.ToArray(),
                                STG_DestinationEnumNet.CSTG2XX_DD_SIDEBAND);
                        }
                        else
                        {
                            // When this sideband is already the longest, it is sent unchanged.
                            stg.PrepareAndSendData((uint)stimulatorId, sideBands[smallestActiveStimIndex].Sideband, sideBands[smallestActiveStimIndex].Duration,
                                STG_DestinationEnumNet.CSTG2XX_DD_SIDEBAND);
                        }

                    }
                }
            }


            // Per-trigger repeat count of 1 for every stimulator.
            uint[] _triggerToChannelMap = Array.ConvertAll(new uint[stimulatorIDHandler.GetStimulatorIDsCount()], a => (uint)1);
            // List mode uses its own trigger layout with the loop count. Otherwise each stimulator
            // is mapped to its own channel and sync bit, with one repeat.
            if (isListModeActive)
            {
                SetupListModeTrigger();
            }
            else
            {
                // The first SetupTrigger argument is the number of stimulus IDs, which Initialize
                // passes the same way.
                uint stimulatorId = (uint)stimulatorIDHandler.GetFunctionNetStimulusIDCount();
                stg.SetupTrigger(stimulatorId, triggerToChannelMap, triggerToSyncMap, _triggerToChannelMap);
            }

            // Back to Idle after the transfer, followed by a success event that carries the same
            // active ID list as the Starting event.
            stimulusStates[stimulusID].TaskStates[enTask.DownloadStimulus] = enState.Idle;
            if (EvtState != null)
            {
                EvtState(new StateEventArgs(stimulusStates, activeStimulatorIDs, "Successfully downloaded stimulus data to " + stimulusID.ToString()));
            }
            return (Success: true, TriedDownload: true);
        }

        /// <summary>
        /// Sets the stimulus in the cache. 
        /// </summary>
        /// <param name="stimulus"></param>
        public void SetStimulus(StimulusDefinition stimulus)
        {
            // IDs that this instance does not own are ignored silently. Nothing is cached and no
            // event is raised.
            int stimulusID = stimulus.StimulusID;
            List<int> stimulusIDs = this.stimulatorIDHandler.GetStimulusIDs();
            if (!stimulusIDs.Contains(stimulusID))
            {
                return;
            }
            STG_DestinationEnumNet target = CalculateStgTarget(stimulusID);

            stgModes[stimulusID] = stimulus.StgMode;
            // Only the first stimulator of the stimulus is used to prepare and unroll data. The
            // results stand for all of its stimulators.
            int functionNetStimulatorID = this.stimulatorIDHandler.GetStimulatorIDs(stimulusID).First();

            List<int> availableStimulusIDs = this.stimulatorIDHandler.GetStimulusIDs();
            if (!availableStimulusIDs.Contains(stimulusID))
            {
                return;
            }

            // Stores the caller's object itself, so SetListMode and later replays read whatever
            // that object holds at that time.
            stimulusCache[stimulusID] = stimulus;

            var pattern = stimulus.StimulusPattern;
            // Copies the pattern into fresh arrays. A pattern with no points gives empty arrays,
            // which DownloadStimulus then skips.
            stimulusData[stimulusID] = new int[pattern.Count];
            stimulusDurations[stimulusID] = new ulong[pattern.Count];
            for (int i = 0; i < pattern.Count; i++)
            {
                stimulusData[stimulusID][i] = pattern[i].Value;
                stimulusDurations[stimulusID][i] = (ulong)pattern[i].Time;
            }

            // PrepareData returns the device buffer together with the unrolled amplitudes and
            // durations. The event, the list-mode timing and the memory test all reuse these.
            CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData deviceDataAndUnrolledStimulusData =
                stg.Stimulus.PrepareData(functionNetStimulatorID, stimulusData[stimulusID], stimulusDurations[stimulusID], target);

            if (EvtStimulusPattern != null)
            {
                List<DataPoint> unrolledStimulus = new List<DataPoint>();
                for (int i = 0; i < deviceDataAndUnrolledStimulusData.UnrolledAmplitude.Length; i++)
                {
                    unrolledStimulus.Add(new DataPoint((long)deviceDataAndUnrolledStimulusData.UnrolledDuration[i],
                        deviceDataAndUnrolledStimulusData.UnrolledAmplitude[i]));
                }

                EvtStimulusPattern(new StimulusPatternEventArgs(stimulusID, unrolledStimulus));
            }

            List<DataPoint> blankingMarker = stimulus.BlankingMarker;
            List<DataPoint> syncSignal = stimulus.SyncSignal;

            (int[] syncData, int[] blankData, ulong[] sidebandDuration) = ConvertDataPointsToStgData(syncSignal, blankingMarker);
            AdjustSidebandToStgRequirements(stimulus.StimulusID, deviceDataAndUnrolledStimulusData.UnrolledDuration,
                deviceDataAndUnrolledStimulusData.UnrolledAmplitude, syncData, blankData, sidebandDuration, functionNetStimulatorID);



            // Current mode always uses the current timing constants. A voltage-mode SCU stimulator
            // keeps its previous sideband here until AdjustStimulusLoopingToStgRequirements
            // creates one below.
            if (stgModes[stimulusID] == enStgMode.Current)
            {
                sideBands[stimulusID] = stg.Stimulus.CreateSideband(
                    blankData, syncData, sidebandDuration,
                Bit0Current,
                Bit3Current,
                Bit4Current);
            }
            else
            {
                if (!isScuStimulator)
                {
                    sideBands[stimulusID] = stg.Stimulus.CreateSideband(
                        blankData, syncData, sidebandDuration,
                    Bit0Voltage,
                    Bit3Voltage,
                    Bit4Voltage);
                }
            }

            // The sideband is unrolled once for the event and for the sync-memory test below.
            CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData unrolledSidebands = stg.Stimulus.PrepareData(functionNetStimulatorID,
                sideBands[stimulusID].Sideband, sideBands[stimulusID].Duration,
                STG_DestinationEnumNet.CSTG2XX_DD_SIDEBAND);
            if (EvtSideBand != null)
            {
                List<DataPoint> unrolledSideBand = new List<DataPoint>();
                for (int i = 0; i < unrolledSidebands.UnrolledAmplitude.Length; i++)
                {
                    unrolledSideBand.Add(new DataPoint((long)unrolledSidebands.UnrolledDuration[i],
                        unrolledSidebands.UnrolledAmplitude[i]));
                }

                EvtSideBand(new SideBandEventArgs(stimulusID, unrolledSideBand));
            }

            // Builds the final data and sideband arrays for loop or single-shot output. It
            // overwrites stimulusData, stimulusDurations and sideBands for this ID.
            AdjustStimulusLoopingToStgRequirements(stimulus.LoopStimulus, stimulusID, blankData, syncData, sidebandDuration, functionNetStimulatorID, target);

            // Memory fit is judged from the prepared sideband and stimulus data computed above.
            TestMemoryCapacity(stimulusID, unrolledSidebands, deviceDataAndUnrolledStimulusData);

            // In list mode the lowest stimulus ID's sideband depends on all the others through
            // lastTimeOfStimulus. Changing any other stimulus therefore recomputes it once that
            // ID has been cached.
            int smallestActiveStimIndex = this.stimulatorIDHandler.GetStimulusIDs().Min();
            // The recursion ends after one level, because the nested call is for the smallest ID
            // itself, for which this condition is false.
            if (isListModeActive && stimulus.StimulusID != smallestActiveStimIndex && stimulusCache.ContainsKey(smallestActiveStimIndex))
            {
                SetStimulus(stimulusCache[smallestActiveStimIndex]);
            }

        }

        /// <summary>
        /// Rebuilds the stimulus and sideband arrays for loop or single-shot use. Current mode
        /// always creates the sideband with the current bit times. Voltage mode on an SCU
        /// stimulator skips settle padding but still creates the voltage sideband.
        /// </summary>
        private void AdjustStimulusLoopingToStgRequirements(bool trialLoop, int stimulusID, int[] blankData, int[] syncData, ulong[] sideBandDurations, int functionNetStimulatorID, STG_DestinationEnumNet target)
        {
            // Works on copies, so the stored arrays are only replaced at the end of each branch.
            int[] stimData = stimulusData[stimulusID].ToArray();
            ulong[] stimDurations = stimulusDurations[stimulusID].ToArray();
            enStgMode mode = stgModes[stimulusID];

            if (mode == enStgMode.Current)
            {
                // Loop padding is applied only outside list mode. In list mode the reserved list
                // slots stay the last entries.
                if (trialLoop)
                {
                    if (!isListModeActive)
                    {
                        AddLoopPadding(ref stimData, ref stimDurations, ref blankData, ref syncData, ref sideBandDurations);
                    }
                }
                else
                {
                    try
                    {
                        // The settle target is the largest bit time for the mode, giving 20 µs in
                        // current mode and 800 µs in voltage mode.
                        ulong targetTime = Math.Max(Math.Max(Bit0Current, Bit3Current), Bit4Current);
                        // Any exception from the settle padding is swallowed, and the sideband
                        // below is then built from the unpadded arrays.
                        FixSidebandsToStgTestModeRequirement(stg.Stimulus, functionNetStimulatorID, target, ref blankData, ref syncData, ref sideBandDurations, targetTime);
                    }
                    catch (Exception)
                    {

                    }
                }

                // The stored arrays and the sideband are replaced together, so DownloadStimulus
                // always sends a matching set.
                stimulusData[stimulusID] = stimData;
                stimulusDurations[stimulusID] = stimDurations;
                sideBands[stimulusID] = stg.Stimulus.CreateSideband(
                        blankData, syncData, sideBandDurations,
                    Bit0Current,
                    Bit3Current,
                    Bit4Current);
                return;
            }

            // The voltage branch mirrors the current branch but uses the voltage timing constants.
            if (trialLoop)
            {
                if (!isListModeActive)
                {
                    AddLoopPadding(ref stimData, ref stimDurations, ref blankData, ref syncData, ref sideBandDurations);
                }
            }
            else if (!isScuStimulator)
            {
                try
                {
                    ulong targetTime = Math.Max(Math.Max(Bit0Voltage, Bit3Voltage), Bit4Voltage);
                    FixSidebandsToStgTestModeRequirement(stg.Stimulus, functionNetStimulatorID, target, ref blankData, ref syncData, ref sideBandDurations, targetTime);
                }
                catch (Exception)
                {

                }
            }

            stimulusData[stimulusID] = stimData;
            stimulusDurations[stimulusID] = stimDurations;
            sideBands[stimulusID] = stg.Stimulus.CreateSideband(
                    blankData, syncData, sideBandDurations,
                Bit0Voltage,
                Bit3Voltage,
                Bit4Voltage);
        }

        /// <summary>
        /// Rebuilds the per-stimulator fit table as fits at 0%. A flag is set to false, with its
        /// usage percent, only for stimulators whose prepared data exceeds their capacity. Example:
        /// 1500 bytes against a capacity of 1000 gives 150.
        /// </summary>
        private void TestMemoryCapacity(int stimulusID, CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData dataSideBands,
            CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData data)
        {
            // Every stimulator starts as fitting both memories. Only the checks below can mark one
            // as not fitting.
            Dictionary<int, (bool, double, bool, double)> d = new Dictionary<int, (bool, double, bool, double)>();
            foreach (int id in stimulatorIDHandler.GetStimulatorIDs(stimulusID))
            {
                d.Add(id, (true, 0, true, 0));
            }
            stimDefFitsMemory[stimulusID] = d;

            try
            {
                //test sync channel memory
                if (Property.SyncCapacity != null)
                {
                    foreach (int stimulatorId in stimulatorIDHandler.GetFunctionNetStimulatorIDs(stimulusID))
                    {
                        if (dataSideBands.DeviceDataLength > (long)Property.SyncCapacity[stimulatorId])
                        {
                            // Only the sync half of the tuple is replaced; the stimulus-memory
                            // flag and percentage are carried over.
                            stimDefFitsMemory[stimulusID][stimulatorId] = (stimDefFitsMemory[stimulusID][stimulatorId].Item1,
                                stimDefFitsMemory[stimulusID][stimulatorId].Item2, false,
                                (((double)dataSideBands.DeviceDataLength) / ((double)Property.SyncCapacity[stimulatorId]) * 100));
                        }
                    }
                }
            }
            catch (CUsbExceptionNet)
            {
                // exceptions are insignificant at this point
            }
            try
            {
                //test stimulus channel memory
                if (Property.ChannelCapacity != null)
                {
                    foreach (int devID in stimulatorIDHandler.GetFunctionNetStimulatorIDs(stimulusID))
                    {
                        if (data.DeviceDataLength > (long)Property.ChannelCapacity[devID])
                        {
                            // Only the stimulus half is replaced; the sync flag and percentage set
                            // above are kept.
                            stimDefFitsMemory[stimulusID][devID] = (false,
                                (((double)data.DeviceDataLength) / ((double)Property.ChannelCapacity[devID]) * 100),
                                stimDefFitsMemory[stimulusID][devID].Item3, stimDefFitsMemory[stimulusID][devID].Item4);
                        }
                    }
                }
            }
            catch (CUsbExceptionNet)
            {
                // exceptions are insignificant at this point
            }
        }

        private (int[] syncData, int[] blankData, ulong[] sideBandDurations) ConvertDataPointsToStgData(List<DataPoint> syncSignal, List<DataPoint> blankingMarker)
        {
            // Decides whether the two reserved list-mode slots are added.
            bool retFlag = isListModeActive;

            int[] syncData, blankData;
            ulong[] sideBandDurations;
            int requiredMemoryPlus = 0;
            if (retFlag)
            {
                requiredMemoryPlus = 2;
            }
            // Two extra slots are reserved in list mode for the wait segment and the list pulse
            // that FixSidebandToFitListMode fills. The blanking list is indexed in step with the
            // sync list, so it must have at least as many entries.
            syncData = new int[syncSignal.Count + requiredMemoryPlus];
            blankData = new int[syncSignal.Count + requiredMemoryPlus];
            sideBandDurations = new ulong[syncSignal.Count + requiredMemoryPlus];

            for (int i = 0; i < syncSignal.Count; i++)
            {
                // A sync value of 1 with a nonzero duration sets the sync bit (bit 7). Any other
                // value is passed through as raw sideband bits.
                if (syncSignal[i].Time != 0 && syncSignal[i].Value == 1)
                {
                    // For example, a sync point of value 1 lasting 50 becomes the word 128 for 50.
                    syncData[i] = 1 << SideBandBitForSyncChannel;
                }
                else
                {
                    syncData[i] = syncSignal[i].Value;
                }

                // Where blanking is active, bit 6 is also set on the sync word so the sideband
                // marks stimulus-nonzero.
                if (blankingMarker[i].Value == 1)
                {
                    // For example, sync value 1 together with blanking value 1 gives 128 | 64 =
                    // 192.
                    syncData[i] |= 1 << SideBandBitForStimulusNonZero;
                }

                blankData[i] = blankingMarker[i].Value;
                // The sideband durations come only from the sync points' times.
                sideBandDurations[i] = (ulong)syncSignal[i].Time;
            }

            return (syncData, blankData, sideBandDurations);
        }

        private void AdjustSidebandToStgRequirements(int stimulusID, ulong[] unrolledDurations, int[] unrolledAmplitudes, int[] syncData, int[] blankData, ulong[] sideBandDurations, int functionNetStimulatorID)
        {
            // Outside list mode the arrays are left as ConvertDataPointsToStgData built them.
            if (isListModeActive)
            {
                FixSidebandToFitListMode(functionNetStimulatorID, stimulusID, unrolledDurations, unrolledAmplitudes, syncData, blankData, sideBandDurations);
            }
        }

        private STG_DestinationEnumNet CalculateStgTarget(int stimulusID)
        {
            // Current mode always targets the current destination. Voltage mode targets the SCU
            // voltage destination on an SCU stimulator and the normal voltage destination
            // otherwise.
            enStgMode currentMode = stgModes[stimulusID];
            STG_DestinationEnumNet target ;
            if (currentMode == enStgMode.Current)
            {
                target = STG_DestinationEnumNet.CSTG2XX_DD_CURRENT;
            }
            else
            {
                target = isScuStimulator ? STG_DestinationEnumNet.CSTG2XX_DD_SCU_VOLTAGE : STG_DestinationEnumNet.CSTG2XX_DD_VOLTAGE;
            }

            return target;
        }

        /// <summary>
        /// Ensures the blanking sideband ends with at least targetTime of zero-amplitude trailing
        /// segments, so the switches settle before the pattern ends. A trailing zero segment for
        /// the shortfall is appended. The method does nothing for empty arrays or when a negative
        /// last value already marks the data.
        /// </summary>
        private void FixSidebandsToStgTestModeRequirement(CStimulusFunctionNet stim, int stimulatorID, STG_DestinationEnumNet target, ref int[] blankData, ref int[] syncData, ref ulong[] sideBandDurations, ulong targetTime)
        {
            int blankDataLength = blankData.Length;
            int syncDataLength = syncData.Length;
            if (blankDataLength == 0 || syncDataLength == 0 || sideBandDurations.Length == 0)
            {
                return;
            }
            if (blankData.Last() < 0 || syncData.Last() < 0)
            {
                return;
            }

            // The blanking array is unrolled against the sideband durations to find how much
            // zero-valued time it already ends with.
            var deviceDataAndUnrolledStimulusData = stim.PrepareData(stimulatorID, blankData, sideBandDurations, target);

            ulong sum = 0;
            int j;
            // Walks back over trailing zero unrolled segments. It indexes sideBandDurations by the
            // unrolled index, which assumes unrolling kept the segment count.
            for (j = deviceDataAndUnrolledStimulusData.UnrolledAmplitude.Length - 1; j >= 0; j--)
            {
                if (deviceDataAndUnrolledStimulusData.UnrolledAmplitude[j] != 0)
                {
                    break;
                }

                sum += sideBandDurations[j];
            }

            // Example: targetTime 800 and trailing zeros 300 append a 500 µs zero segment.
            if (sum < targetTime)
            {
                // targetTime now holds only the shortfall, which becomes the length of the
                // appended zero segment.
                targetTime = targetTime - sum;

                // The new slot sits at the old length, which assumes the blank, sync and duration
                // arrays have equal lengths, as ConvertDataPointsToStgData creates them.
                int newTriggerIndex = sideBandDurations.Length;

                int[] newTriggerBlankBuf = new int[blankData.Length + 1];
                Array.Copy(blankData, newTriggerBlankBuf, blankData.Length);
                newTriggerBlankBuf[newTriggerIndex] = 0;
                blankData = newTriggerBlankBuf;

                int[] newTriggerSyncBuf = new int[syncData.Length + 1];
                Array.Copy(syncData, newTriggerSyncBuf, syncData.Length);
                newTriggerSyncBuf[newTriggerIndex] = 0;
                syncData = newTriggerSyncBuf;

                ulong[] newTriggerTimesBuf = new ulong[sideBandDurations.Length + 1];
                Array.Copy(sideBandDurations, newTriggerTimesBuf, sideBandDurations.Length);
                newTriggerTimesBuf[newTriggerIndex] = targetTime;
                sideBandDurations = newTriggerTimesBuf;
            }
        }

        /// <summary>
        /// For looped stimuli, adds a zero-length leading entry and a trailing -1 entry with zero
        /// duration to both stimulus and sideband arrays. FixSidebandsToStgTestModeRequirement
        /// skips arrays whose last value is negative.
        /// </summary>
        private void AddLoopPadding(ref int[] stimData, ref ulong[] stimDurations, ref int[] blankData, ref int[] syncData, ref ulong[] sideBandDurations)
        {
            // Example: stimulus 5, -5 lasting 100, 200 becomes 0, 5, -5, -1 lasting 0, 100, 200,
            // 0. The sideband arrays are padded the same way, so all arrays stay equal in length.
            List<int> paddedStimData = new List<int>();
            paddedStimData.Add(0);
            paddedStimData.AddRange(stimData);
            paddedStimData.Add(-1);
            stimData = paddedStimData.ToArray();

            List<ulong> paddedStimDurations = new List<ulong>();
            paddedStimDurations.Add(0);
            paddedStimDurations.AddRange(stimDurations);
            paddedStimDurations.Add(0);
            stimDurations = paddedStimDurations.ToArray();

            List<int> paddedBlankData = new List<int>();
            paddedBlankData.Add(0);
            paddedBlankData.AddRange(blankData);
            paddedBlankData.Add(-1);
            blankData = paddedBlankData.ToArray();

            List<int> paddedSyncData = new List<int>();
            paddedSyncData.Add(0);
            paddedSyncData.AddRange(syncData);
            paddedSyncData.Add(-1);
            syncData = paddedSyncData.ToArray();

            List<ulong> paddedSideBandDurations = new List<ulong>();
            paddedSideBandDurations.Add(0);
            paddedSideBandDurations.AddRange(sideBandDurations);
            paddedSideBandDurations.Add(0);
            sideBandDurations = paddedSideBandDurations.ToArray();
        }

        /// <summary>
        /// Rewrites the last two sideband slots in list mode; ConvertDataPointsToStgData reserves
        /// exactly these two slots whenever list mode is active. It records this stimulator's
        /// active duration, then sizes the wait slot so that every stimulator's sideband lasts as
        /// long as the longest stimulus.
        /// </summary>
        private void FixSidebandToFitListMode(int stimulatorID, int stimulusID, ulong[] unrolledDurations, int[] unrolledAmplitudes, int[] syncData, int[] blankData, ulong[] sideBandDurations)
        {
            // Records how long this stimulator drives a nonzero value, based on the unrolled
            // stimulus.
            long durationNeededForStimulus = CalculateDurationNeededForStimulus(unrolledDurations, unrolledAmplitudes);
            lastTimeOfStimulus[stimulatorID] = durationNeededForStimulus;

            long durationNeeded = 0;
            // Takes the largest duration recorded for any stimulator so far, including entries
            // from other stimuli and from earlier downloads.
            foreach (KeyValuePair<int, long> v in lastTimeOfStimulus)
            {
                if (v.Value > durationNeeded)
                {
                    durationNeeded = v.Value;
                }
            }
            // Sums every sideband segment except the two reserved slots. Below four entries the
            // sum stays 0, so the wait slot falls back to the full longest stimulus duration.
            ulong sideBastDurationInCalcEnvironment = 0;
            if (sideBandDurations.Length >= 4)
            {
                for (int i = 0; i < sideBandDurations.Length - 2; i++)
                {
                    sideBastDurationInCalcEnvironment += sideBandDurations[i];
                }
            }

            long waitTimeNeeded;
            // The minimum wait depends on the mode of the stimulus being built, not on the other
            // stimuli.
            if (stgModes[stimulusID] == enStgMode.Current)
            {
                waitTimeNeeded = PostTimeToWaitBeforeSwitchesAreChangedCurrent;
            }
            else
            {
                waitTimeNeeded = PostTimeToWaitBeforeSwitchesAreChangedVoltage;
            }

            // The wait slot is never shorter than the switch settle time, 20 µs for current and
            // 800 µs for voltage. Example: longest stimulus 5000 µs and existing sideband 3000 µs
            // give a 2000 µs wait; 3100 µs and 3000 µs give 800 µs in voltage mode.
            ulong sideBastDurationSum = (ulong)waitTimeNeeded;
            if (durationNeeded > (long)sideBastDurationInCalcEnvironment)
            {
                sideBastDurationSum = (ulong)Math.Max(durationNeeded - (long)sideBastDurationInCalcEnvironment, waitTimeNeeded);
            }

            // The second-to-last slot becomes the wait. Both arrays were allocated with the same
            // length, so the sync length also indexes the blank array.
            syncData[syncData.Length - 2] = 0;
            blankData[syncData.Length - 2] = 0;
            sideBandDurations[syncData.Length - 2] = sideBastDurationSum;


            // The final slot is a 100 µs pulse on bit 8. SetListModeTriggerSources adds the same
            // offset to the analog input source, so this pulse is the one that advances the list.
            syncData[syncData.Length - 1] = 1 << SideBandForListMode;
            // The pulse slot is not blanked, so only the list bit is set during the 100 µs pulse.
            blankData[syncData.Length - 1] = 0;
            sideBandDurations[syncData.Length - 1] = DurationOfListModeSideBandPulse;
        }

        internal static long CalculateDurationNeededForStimulus(CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData deviceDataAndUnrolledStimulusData)
        {
            // Unwraps the prepared device data so both callers share one calculation.
            return CalculateDurationNeededForStimulus(deviceDataAndUnrolledStimulusData.UnrolledDuration,
                deviceDataAndUnrolledStimulusData.UnrolledAmplitude);
        }

        /// <summary>
        /// Returns the total duration minus any trailing zero-amplitude segments, that is, the time
        /// until the stimulus last drives a nonzero value. Example: durations 100,200,300 with
        /// values 5,-5,0 give 300. An all-zero pattern gives 0.
        /// </summary>
        internal static long CalculateDurationNeededForStimulus(ulong[] durations, int[] data)
        {
            long totalDuration = 0;

            // Sums every segment first. The loop below then subtracts trailing zero-valued
            // segments.
            for (int i = 0; i < durations.Length; i++)
            {
                ulong duration = durations[i];

                totalDuration += (long)duration;
            }

            for (int i = durations.Length - 1; i >= 0; i--)
            {
                ulong d = durations[i];
                // data is indexed in step with durations, so it must be at least as long as
                // durations.
                if (data[i] != 0)
                {
                    break;
                }

                totalDuration -= (long)d;
            }

            return totalDuration;
        }

        /// <summary>
        /// Adds up every unrolled duration except the last entry. In list mode that last entry is
        /// the list-mode pulse appended by FixSidebandToFitListMode.
        /// </summary>
        internal static ulong CalculateSideBandDuration(CStimulusFunctionNet.StimulusDeviceDataAndUnrolledData deviceDataAndUnrolledStimulusData)
        {
            // With no unrolled entries the loop bound is -1, the loop does not run, and the result
            // is 0.
            ulong totalDuration = 0;

            for (int i = 0; i < deviceDataAndUnrolledStimulusData.UnrolledDuration.Length - 1; i++)
            {
                ulong duration = deviceDataAndUnrolledStimulusData.UnrolledDuration[i];

                totalDuration += duration;
            }

            return totalDuration;
        }

        public void UpdateElectrodeConfiguration(Dictionary<int, List<int>> selectedElectrodeIDs,
            Dictionary<int, enArtefactSuppression> artefactSuppression,
            MeaLayout layout, int arrayIndex, bool disableHardAndSoftBlanking = false,
            bool allElectrodes = true)
        {
            // Routes a set of selected electrodes to their stimulators and programs modes,
            // multiplexers, enables and blanking. ME2100 and MEA2100-LP devices with all
            // electrodes first drop stimulators from other headstages.
            bool isMeDevice = DeviceID.IsMe2100OrMea2100LpDevice();
            if (isMeDevice && allElectrodes)
            {
                Dictionary<int, List<int>> sel = new Dictionary<int, List<int>>();
                foreach (var pair in selectedElectrodeIDs)
                {
                    // In ME2100 multi-instance mode the headstage comes from the device ID;
                    // otherwise arrayIndex is used.
                    int headstageConnectorIndex = DeviceID.Me2100Settings.IsMe2100MultiInstanceMode ? DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() : arrayIndex;

                    if (!stimulatorIDHandler.IsStimulatorFromHeadstage(pair.Key, headstageConnectorIndex))
                        continue;

                    sel.Add(pair.Key, pair.Value);
                }

                (int elAmp, int elCon, int elOff) elTuple = stimulatorIDHandler.GetElectrodeValues(false, arrayIndex);
                int stimDev = elTuple.elAmp;
                int elCon = elTuple.elCon;
                int off = elTuple.elOff;

                // elOff only shifts the electrode IDs in this mapping. elCon is passed below as
                // the base index that those shifted IDs are reduced by.
                Dictionary<int, int> galvaCathodIDsToStimulatorIDs = CreateGalvaCathodToStimulatorIDs(sel, (stimDev, elCon, off));

                bool[] b = CalculateBlankingSettingsForSelectedElectrodes(artefactSuppression, disableHardAndSoftBlanking, false, stimDev, galvaCathodIDsToStimulatorIDs, elCon, arrayIndex);

                var electrodeModes = SetupSelectedAndOtherElectrodes(artefactSuppression, layout, arrayIndex, disableHardAndSoftBlanking, false, stimDev, galvaCathodIDsToStimulatorIDs, elCon, out var electrodeDacMuxArray, out var electrodeEnables, out var blankings);

                // The blanking array from the calculation above replaces the per-electrode
                // blankings, which go to the amplifier protection switches instead.
                SetElectrodesAndBlankings(elCon, electrodeEnables, b, electrodeModes, electrodeDacMuxArray, blankings, arrayIndex);
                return;
            }
            else
            {
                (int elAmp, int elCon, int elOff) elTuple = this.stimulatorIDHandler.GetElectrodeValues(allElectrodes, arrayIndex);

                int stimDev = elTuple.elAmp;
                int elCon = elTuple.elCon;
                int off = elTuple.elOff;

                // Without the ME all-electrodes path the full selection is mapped, and the
                // electrode values follow the allElectrodes argument.
                Dictionary<int, int> galvaCathodIDsToStimulatorIDs = CreateGalvaCathodToStimulatorIDs(selectedElectrodeIDs, (stimDev, elCon, off));

                bool[] b = CalculateBlankingSettingsForSelectedElectrodes(artefactSuppression, disableHardAndSoftBlanking, allElectrodes, stimDev, galvaCathodIDsToStimulatorIDs, elCon, arrayIndex);

                ElectrodeModeEnumNet[] electrodeModes = SetupSelectedAndOtherElectrodes(artefactSuppression, layout, arrayIndex, disableHardAndSoftBlanking, allElectrodes, stimDev, galvaCathodIDsToStimulatorIDs, elCon, out var electrodeDacMuxArray, out var electrodeEnables, out var blankings);

                SetElectrodesAndBlankings(elCon, electrodeEnables, b, electrodeModes, electrodeDacMuxArray, blankings, arrayIndex);
            }
        }

        private void SetElectrodesAndBlankings(int off, bool[] electrodeEnables, bool[] blanking,
            ElectrodeModeEnumNet[] electrodeModes, ElectrodeDacMuxEnumNet[] electrodeMuxArray,
            bool[] protections, int arrayIndex)
        {
            bool isMe2100OrLpDevice = DeviceID.IsMe2100OrMea2100LpDevice();
            if (isMe2100OrLpDevice)
            {
                // ME devices are addressed by headstage index with list slot 0. The index is the
                // virtual device index in multi-instance mode and arrayIndex otherwise.
                if (DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
                {
                    var index = (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();
                    stg.SetBlankingEnable(index, 0, blanking);
                    stg.SetElectrodeMode(index, 0, electrodeModes);
                    stg.SetElectrodeDacMux(index, 0, 0, electrodeMuxArray);
                    stg.SetElectrodeEnable(index, 0, 0, electrodeEnables);
                }
                else
                {
                    stg.SetBlankingEnable((uint)arrayIndex, 0, blanking);
                    stg.SetElectrodeMode((uint)arrayIndex, 0, electrodeModes);
                    stg.SetElectrodeDacMux((uint)arrayIndex, 0, 0, electrodeMuxArray);
                    stg.SetElectrodeEnable((uint)arrayIndex, 0, 0, electrodeEnables);
                }
            }
            else
            {
                // Other devices are addressed by the electrode base index with list slot 0.
                stg.SetBlankingEnable((uint)off, blanking);
                stg.SetElectrodeMode((uint)off, electrodeModes);
                stg.SetElectrodeDacMux((uint)off, 0, electrodeMuxArray);
                stg.SetElectrodeEnable((uint)off, 0, electrodeEnables);
            }

            // Amplifier protection switches are written only in test mode.
            if (TestModeEnabled)
            {
                SetAmplifierProtectionSwitches(off, protections, arrayIndex);
            }
        }

        /// <summary>
        /// Defaults every electrode to disabled, multiplexer channel pos, not enabled and blanked.
        /// Selected electrodes on the matching headstage are then enabled and routed to their
        /// stimulator.
        /// </summary>
        private ElectrodeModeEnumNet[] SetupSelectedAndOtherElectrodes(Dictionary<int, enArtefactSuppression> artefactSuppression, MeaLayout layout,
            int arrayIndex, bool disableHardAndSoftBlanking,
            bool allElectrodes, int electrodeCount, Dictionary<int, int> galvaCathodeIDsToStimulatorIDs, int off,
            out ElectrodeDacMuxEnumNet[] electrodeDacMuxArray, out bool[] electrodeEnables, out bool[] blankings)
        {
            // Every electrode starts disabled, routed to the positive channel, not enabled and
            // blanked. Only electrodes in the mapping are changed below.
            ElectrodeModeEnumNet[] electrodeModes = Array.ConvertAll(new ElectrodeModeEnumNet[electrodeCount], a =>
                                                                                                       {
                                                                                                           return ElectrodeModeEnumNet.CSTG2XX_EM_DISABLED;
                                                                                                       });

            electrodeDacMuxArray = Array.ConvertAll(new ElectrodeDacMuxEnumNet[electrodeCount], a =>
                                                                                        {
                                                                                            return ElectrodeDacMuxEnumNet.CSTG2XX_DM_CHANNEL_POS;
                                                                                        });

            electrodeEnables = Array.ConvertAll(new bool[electrodeCount], a =>
                          false);

            blankings = Array.ConvertAll(new bool[electrodeCount], a =>
                                                            true);

            foreach (var elePairWithStimId in galvaCathodeIDsToStimulatorIDs)
            {
                int meaElectrodeId = elePairWithStimId.Key;
                int stimulatorId = elePairWithStimId.Value;

                // Electrodes on another headstage are left at the defaults.
                bool isProperElectrode = HeadstageMatches(arrayIndex, meaElectrodeId, layout, allElectrodes);
                if (!isProperElectrode)
                    continue;

                // Converts the shifted electrode ID to an index into the arrays, which must fall
                // in the range from zero to the electrode count.
                int funcNetElectrodeId = meaElectrodeId - off;
                // The suppression setting is looked up by the electrode's stimulator. A stimulator
                // missing from artefactSuppression makes the indexer throw.
                enArtefactSuppression currentStimulatorArtefactSupression = artefactSuppression[galvaCathodeIDsToStimulatorIDs[meaElectrodeId]];

                if (currentStimulatorArtefactSupression == enArtefactSuppression.Dedicated ||
                    currentStimulatorArtefactSupression == enArtefactSuppression.BlankingAndDedicated)
                {
                    electrodeModes[funcNetElectrodeId] = ElectrodeModeEnumNet.CSTG2XX_EM_ENABLED_DEDICATED;
                }

                int stimulatorIndexToUse = stimulatorId;
                // SCU and 256-channel devices number stimulators differently for the multiplexer,
                // so the ID is converted first.
                if (DeviceID.IsScuDevice() || DeviceID.IsMea21_256Device())
                {
                    stimulatorIndexToUse = this.stimulatorIDHandler.GetMeaStimulatorIndexFromScuStimulatorIndex(stimulatorId);
                }
                // The multiplexer value is the stimulator index cast to the multiplexer enum.
                electrodeDacMuxArray[funcNetElectrodeId] = (ElectrodeDacMuxEnumNet)stimulatorIndexToUse;

                electrodeEnables[funcNetElectrodeId] = true;
                // The blanked default stays in place unless test mode and the disable flag are
                // both set.
                if (TestModeEnabled && disableHardAndSoftBlanking)
                {
                    blankings[funcNetElectrodeId] = false;
                }
            }

            return electrodeModes;
        }

        private (ElectrodeDacMuxEnumNet[], bool[]) SetupAllElectrodes(MeaLayout layout, int arrayIndex, int electrodeCount, int off, Dictionary<int, int> galvaCathodeIDsToStimulatorIDs, bool allElectrodes)
        {
            // The list-mode variant of the setup above: it builds only multiplexer routing and
            // enables, with no electrode modes or blanking.
            var electrodeDacMuxArray = Array.ConvertAll(new ElectrodeDacMuxEnumNet[electrodeCount], a => ElectrodeDacMuxEnumNet.CSTG2XX_DM_CHANNEL_POS);
            bool[] electrodeEnables = Array.ConvertAll(new bool[electrodeCount], a => false);

            foreach (var elePairWithStimId in galvaCathodeIDsToStimulatorIDs)
            {
                int meaElectrodeId = elePairWithStimId.Key;
                int stimulatorId = elePairWithStimId.Value;

                bool isProperElectrode = HeadstageMatches(arrayIndex, meaElectrodeId, layout, allElectrodes);
                if (!isProperElectrode)
                    continue;

                int funcNetElectrodeId = meaElectrodeId - off;
                int stimulatorIndexToUse = stimulatorId;
                if (DeviceID.IsScuDevice() || DeviceID.IsMea21_256Device())
                {
                    stimulatorIndexToUse = this.stimulatorIDHandler.GetMeaStimulatorIndexFromScuStimulatorIndex(stimulatorId);
                }
                electrodeDacMuxArray[funcNetElectrodeId] = (ElectrodeDacMuxEnumNet)stimulatorIndexToUse;

                electrodeEnables[funcNetElectrodeId] = true;
            }

            return (electrodeDacMuxArray, electrodeEnables);
        }

        /// <summary>
        /// Returns all false when blanking is disabled in test mode. For a full SCU configuration
        /// it blanks each stimulator's electrode range. Otherwise it blanks every electrode as soon
        /// as one selected electrode uses blanking.
        /// </summary>
        private bool[] CalculateBlankingSettingsForSelectedElectrodes(Dictionary<int, enArtefactSuppression> artefactSuppression, bool disableHardAndSoftBlanking, bool allElectrodes, int electrodeCount, Dictionary<int, int> galvaCathodeIDsToStimulatorIDs, int off, int arrayIndex)
        {
            // Starts with no blanking. Each path below either returns this array or turns entries
            // on.
            bool[] blankings = Array.ConvertAll(new bool[electrodeCount], a => false);

            if (TestModeEnabled && disableHardAndSoftBlanking)
            {
                return blankings;
            }

            if (DeviceID.IsScuDevice() && allElectrodes)
            {
                // Collects each stimulator once, so a stimulator driving several electrodes blanks
                // its range only once.
                List<int> stimList = new List<int>();
                foreach (int stimulAmpElectrodeID in galvaCathodeIDsToStimulatorIDs.Values)
                {
                    if (stimList.Contains(stimulAmpElectrodeID))
                    {
                        continue;
                    }
                    stimList.Add(stimulAmpElectrodeID);
                }
                foreach (int stimulAmpElectrodeID in stimList)
                {
                    int index = 0;
                    // Multi-instance SCU devices start their range at index 0. Single-instance
                    // devices ask the handler for the stimulator's first electrode.
                    int amount = stimulatorIDHandler.CalculateAmountOfElectrodesForOneStimulusAmplifier(stimulAmpElectrodeID, arrayIndex);
                    if (!DeviceID.IsScuMultiInstance())
                    {
                        index = stimulatorIDHandler.CalculateElectrodeIndexForStimulusAmplifierElectrode(stimulAmpElectrodeID, arrayIndex);
                    }
                    for (int currentIndex = index; currentIndex < index + amount; currentIndex++)
                    {
                        blankings[currentIndex] = true;
                    }
                }
                return blankings;
            }

            // Example: base 60 and count 60 check electrodes 60 through 119. The first selected
            // one whose stimulator uses blanking turns the whole array to true.
            for (int electrodeId = off; electrodeId < off + electrodeCount; electrodeId++)
            {
                if (galvaCathodeIDsToStimulatorIDs.ContainsKey(electrodeId))
                {
                    enArtefactSuppression suppression = artefactSuppression[galvaCathodeIDsToStimulatorIDs[electrodeId]];
                    if (suppression == enArtefactSuppression.Blanking || suppression == enArtefactSuppression.BlankingAndDedicated)
                    {
                        blankings = Array.ConvertAll(blankings, a => true);
                        return blankings;
                    }
                }
            }

            return blankings;
        }

        /// <summary>
        /// Maps each selected electrode, shifted by the offset, to its stimulator; the first
        /// stimulator claiming an electrode wins.
        /// </summary>
        private Dictionary<int, int> CreateGalvaCathodToStimulatorIDs(Dictionary<int, List<int>> selectedElectrodeIDs, (int elAmp, int elCon, int elOff) elValues)
        {
            // Example: {stimulator 0: electrodes 3, 5; stimulator 1: electrode 5} with offset 10
            // gives {13: 0, 15: 0}.
            Dictionary<int, int> electrodeToStimulatorIDs = new Dictionary<int, int>();
            foreach (int stimulatorID in selectedElectrodeIDs.Keys)
            {
                foreach (int electrodeID in selectedElectrodeIDs[stimulatorID])
                {
                    int shiftedElectrodeID = electrodeID + elValues.elOff;
                    if (!electrodeToStimulatorIDs.ContainsKey(shiftedElectrodeID))
                    {
                        electrodeToStimulatorIDs.Add(shiftedElectrodeID, stimulatorID);
                    }
                }
            }

            return electrodeToStimulatorIDs;
        }

        private void SetAmplifierProtectionSwitches(int stimulatorId, bool[] protections, int device)
        {
            // On 256-channel and BetaScreen devices the switches are set only when the device is
            // also an MEA2100-LP or ME2100, using the device-indexed call. Other devices use the
            // plain call.
            if (DeviceID.IsMea21_256Device() || DeviceID.IsBetaScreenDevice())
            {
                if (DeviceID.IsMea2100LpDevice() || DeviceID.IsMe2100Device())
                {
                    stg.SetEnableAmplifierProtectionSwitch((uint)device, (uint)stimulatorId, protections);
                }
                return;
            }

            stg.SetEnableAmplifierProtectionSwitch((uint)stimulatorId, protections);
        }

        /// <summary>
        /// Electrodes on other headstages are rejected only on ME2100, MEA2100-LP and 256-channel
        /// devices.
        /// </summary>
        private bool HeadstageMatches(int arrayIndex, int electrodeId, MeaLayout layout, bool allElectrodes)
        {
            // Multi-instance SCU devices count every electrode as headstage 0.
            bool isScuAndMultiInstance = DeviceID.IsScuMultiInstance();
            int headstageIndex;
            if (!isScuAndMultiInstance)
            {
                headstageIndex = layout.GetArrayFromHardwareID(electrodeId);
            }
            else
            {
                headstageIndex = 0;
            }

            // A matching headstage or the allElectrodes flag accepts the electrode at once.
            bool hasConnectorIndex = headstageIndex == arrayIndex || allElectrodes;
            if (hasConnectorIndex)
            {
                return true;
            }

            // The remaining device families accept electrodes from any headstage.
            if (DeviceID.IsMe2100Device() || DeviceID.IsMea2100LpDevice() || DeviceID.IsMea21_256Device())
            {
                return false;
            }

            return true;
        }

        private void SetupElectrodeAndBlanking()
        {
            // SCU stimulator instances leave the electrode switches untouched.
            if (isScuStimulator)
            {
                return;
            }
            int electrodeCount = stimulatorIDHandler.ElectrodeCount;
            int functionNetStimId = this.stimulatorIDHandler.ElectrodeIdOffset;

            // In SCU multi-instance mode the base index comes from the first stimulus ID's
            // electrode range instead of the handler's offset.
            if (DeviceID.IsScuMultiInstance())
            {
                int myId = this.stimulatorIDHandler.GetStimulusIDs()[0];
                functionNetStimId = this.stimulatorIDHandler.CalculateElectrodeIndexForStimulusAmplifierElectrode(myId, 0);
            }

            // Every electrode is reset to the positive channel, disabled mode, not enabled and not
            // blanked, with amplifier protection switches set to true.
            ElectrodeDacMuxEnumNet[] electrodeDacMuxes = Array.ConvertAll(new ElectrodeDacMuxEnumNet[electrodeCount], a => ElectrodeDacMuxEnumNet.CSTG2XX_DM_CHANNEL_POS);
            ElectrodeModeEnumNet[] electrodeModes = Array.ConvertAll(new ElectrodeModeEnumNet[electrodeCount], a => ElectrodeModeEnumNet.CSTG2XX_EM_DISABLED);

            if (DeviceID.IsMe2100OrMea2100LpDevice())
            {
                if (DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
                {
                    var index = (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();

                    // Same reset sequence as below, addressed by the virtual device index:
                    // multiplexer, enable, blanking, protection switches, then mode.
                    stg.SetElectrodeDacMux(index, (uint)functionNetStimId, 0, electrodeDacMuxes);

                    bool[] electrodeDacMuxArray = Array.ConvertAll<bool, bool>(new bool[electrodeCount], a => false);
                    stg.SetElectrodeEnable(index, (uint)functionNetStimId, 0, electrodeDacMuxArray);

                    bool[] noBlanking = Array.ConvertAll<bool, bool>(new bool[electrodeCount], a => false);
                    stg.SetBlankingEnable(index, (uint)functionNetStimId, noBlanking);

                    bool[] bs = Array.ConvertAll(new bool[electrodeCount], a => true);
                    SetAmplifierProtectionSwitches(functionNetStimId, bs, 0);

                    stg.SetElectrodeMode(index, (uint)functionNetStimId, electrodeModes);
                }
                else
                {
                    stg.SetElectrodeDacMux((uint)functionNetStimId, 0, electrodeDacMuxes);

                    bool[] electrodeDacMuxArray = Array.ConvertAll<bool, bool>(new bool[electrodeCount], a => false);
                    stg.SetElectrodeEnable((uint)functionNetStimId, 0, electrodeDacMuxArray);

                    bool[] noBlanking = Array.ConvertAll<bool, bool>(new bool[electrodeCount], a => false);
                    stg.SetBlankingEnable((uint)functionNetStimId, noBlanking);

                    bool[] walkThough = Array.ConvertAll<bool, bool>(new bool[electrodeCount], a => true);
                    SetAmplifierProtectionSwitches(functionNetStimId, walkThough, 0);

                    stg.SetElectrodeMode((uint)functionNetStimId, electrodeModes);
                }
                return;
            }

            stg.SetElectrodeDacMux((uint)functionNetStimId, 0, electrodeDacMuxes);

            bool[] electrodeEnables = Array.ConvertAll<bool, bool>(new bool[electrodeCount], a => false);
            stg.SetElectrodeEnable((uint)functionNetStimId, 0, electrodeEnables);

            bool[] noBlankings = Array.ConvertAll<bool, bool>(new bool[electrodeCount], a => false);
            stg.SetBlankingEnable((uint)functionNetStimId, noBlankings);

            bool[] b = Array.ConvertAll(new bool[electrodeCount], a => true);
            SetAmplifierProtectionSwitches(functionNetStimId, b, 0);

            stg.SetElectrodeMode((uint)functionNetStimId, electrodeModes);
        }

        private void ClearStimulusMemory(int functionNetStimulusID)
        {
            // Clears each stimulator of the stimulus. The ID is a stimulus ID, not a stimulator
            // ID.
            List<int> functionNetStimulatorIDs = this.stimulatorIDHandler.GetFunctionNetStimulatorIDs(functionNetStimulusID);
            foreach (int functionNetStimulatorId in functionNetStimulatorIDs)
            {
                this.stg.ClearChannelData((uint)functionNetStimulatorId);
            }
        }

        private void SetStimulusMemoryToZero()
        {
            // Clears the stimulus memory of every known stimulus ID; used by Initialize and
            // Disconnect.
            List<int> functionNetStimulusIDs = stimulatorIDHandler.GetStimulusIDs();
            foreach (int functionNetStimulusId in functionNetStimulusIDs)
            {
                ClearStimulusMemory(functionNetStimulusId);
            }
        }

        private void ClearSyncMemory(int functionNetStimulusID)
        {
            // The sync counterpart of ClearStimulusMemory.
            List<int> functionNetStimulatorIDs = this.stimulatorIDHandler.GetFunctionNetStimulatorIDs(functionNetStimulusID);
            foreach (int functionNetStimulatorId in functionNetStimulatorIDs)
            {
                this.stg.ClearSyncData((uint)functionNetStimulatorId);
            }
        }

        private void SetSyncMemoryToZero()
        {
            List<int> functionNetStimulusIDs = stimulatorIDHandler.GetStimulusIDs();
            foreach (int functionNetStimulusId in functionNetStimulusIDs)
            {
                ClearSyncMemory(functionNetStimulusId);
            }
        }

        /// <summary>
        /// Establishes the connection to the hardware.
        /// </summary>
        public bool Connect()
        {
            bool success;
            try
            {
                // Looks up this device in the device list. A missing entry makes Connect return
                // false without raising EvtError.
                CBranelorUsbListEntryNet entry = Branelor.DeviceList.DeviceList.GetListEntryForDeviceID(DeviceID, DeviceEnumNet.BRANELOR_MEA_DEVICE);

                uint lockMask = DeviceID.PropDeviceConfig.LockMaskStg;
                if (isScuStimulator)
                {
                    // An SCU stimulator claims the auxiliary device lock instead of the STG lock.
                    lockMask = DeviceID.PropDeviceConfig.LockMaskAuxDevice1;
                }

                if (entry == null)
                {
                    return false;
                }

                // Any result other than OK is reported as failure without an exception.
                if (stg.Connect(entry, lockMask) != (uint)CUsbExceptionNumberEnumNet.CUSBE_OK)
                {
                    return false;
                }
                // Each successful connection clears the stimulus cache, so definitions have to be
                // set again through SetStimulus.
                ResetCacheOnConnect();

                success = true;
            }
            catch (CUsbExceptionNet e)
            {
                success = false;
                // A USB exception is reported through EvtError and gives false.
                EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, e.Message));
            }
            if (success)
            {
                // After a connection every known stimulus becomes Idle for both tasks.
                foreach (int id in stimulusStates.Keys)
                {
                    stimulusStates[id].TaskStates[enTask.DownloadStimulus] = enState.Idle;
                    stimulusStates[id].TaskStates[enTask.Stimulate] = enState.Idle;
                }
            }
            return success;
        }

        public bool IsConnected()
        {
            return stg.IsConnected();
        }

        /// <summary>
        /// After the device is removed (plugout), the library will throw exceptions while trying to reconfigure the device.
        /// This method exists to clean up what we can so stray references don't exist.
        /// </summary>
        public void DisconnectAfterRemoval()
        {
            try
            {
                // Only the disconnect is tried. Any USB exception becomes an EvtError event
                // instead of being thrown.
                stg.Disconnect();
            }
            catch (CUsbExceptionNet e)
            {
                EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, e.Message));
            }
        }

        public void Disconnect()
        {
            try
            {
                // The order matters: outputs are stopped, electrodes reset and memories cleared
                // while the device is still connected, and only then is it disconnected. A USB
                // exception at any step skips the steps after it.
                StopAll();
                SetupElectrodeAndBlanking();
                SetStimulusMemoryToZero();
                SetSyncMemoryToZero();
                ResetCacheOnConnect();

                stg.Disconnect();

                foreach (int id in stimulusStates.Keys.ToList())
                {
                    // Disabled tells EvtState consumers that the stimulus cannot be used until the
                    // next Connect.
                    stimulusStates[id].TaskStates[enTask.DownloadStimulus] = enState.Disabled;
                    stimulusStates[id].TaskStates[enTask.Stimulate] = enState.Disabled;
                }
            }
            catch (CUsbExceptionNet e)
            {
                EvtError?.Invoke(new DeviceErrorArgs(DateTime.Now.Ticks, enError.Unknown, e.Message));
            }
        }

        public List<FirmwareInfo> GetFirmwareInfo()
        {
            List<FirmwareInfo> firmwareInfos = new List<FirmwareInfo>();
            // TestConnect returns true only if it had to open the connection. TestDisconnect then
            // closes it again only in that case and keeps an existing connection open.
            bool success = TestConnect();

            try
            {
                if (stg.IsConnected())
                {
                    DriverVersionNet driverVersion = stg.GetVersion();
                    // One FirmwareInfo per version entry, pairing a destination name with its
                    // version string.
                    for (uint i = 0; i < driverVersion.GetNumEntries(); i++)
                    {
                        FirmwareInfo firmwareInfo = new FirmwareInfo(driverVersion.GetDestinationName(i), driverVersion.GetVersionString(i));
                        firmwareInfos.Add(firmwareInfo);
                    }
                }
            }
            finally
            {
                TestDisconnect(success);
            }
            return firmwareInfos;
        }

        /// <summary>
        /// Gets an XML string representing the object.
        /// </summary>
        /// <returns></returns>
        public string GetXmlString()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
            // The XML declaration is left out and the output is indented.
            XmlWriter writer = XmlWriter.Create(sb, settings);
            try
            {
                WriteXML(writer);
            }
            finally
            {
                if (writer != null)
                    writer.Dispose();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes the object to the XMLWriter provided.
        /// </summary>
        /// <param name="writer"></param>
        internal void WriteXML(XmlWriter writer)
        {
            // Writes the device ID and the properties inside one MEA2100Stimulator element, the
            // form ReadXML reads back.
            writer.WriteStartElement("MEA2100Stimulator");
            {
                DeviceID.Write(writer);
                Property.Write(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Creates the object from settings in the XmlString.
        /// </summary>
        /// <param name="xmlString"></param>
        public void FromXmlString(string xmlString)
        {
            XmlReader reader;
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString));
            // The string is encoded as UTF-8 before parsing.
            reader = XmlReader.Create(stream);
            ReadXML(reader);
        }

        /// <summary>
        /// Loads a stimulator configuration.
        /// </summary>
        /// <param name="reader"></param>
        private void ReadXML(XmlReader reader)
        {
            // Replaces DeviceID and Property with fresh objects first, so values missing from the
            // XML come from their defaults rather than from earlier state.
            this.DeviceID = new DeviceID();
            Property = new PropertyStimulatorMEA2100();
            reader.MoveToContent();
            while (reader.Read())
            {
                // Only detect start elements.
                XmlNodeType nType = reader.NodeType;
                if (nType == XmlNodeType.Element)
                {
                    // Empty elements are skipped, so an empty DeviceID or
                    // PropertyStimulatorMEA2100 element leaves the fresh default in place.
                    if (reader.IsEmptyElement) continue;
                    if (!reader.IsStartElement()) continue;

                    // Get element name and switch on it.
                    if (reader.Name == "DeviceID")
                    {
                        this.DeviceID.Read(reader);
                    }
                    if (reader.Name == "PropertyStimulatorMEA2100")
                    {
                        Property.Read(reader);
                    }
                }
            }
        }

        /// <summary>
        /// A thread safe test connect.
        /// </summary>
        private bool TestConnect()
        {
            Monitor.Enter(testConnectLock);
            bool success = false;
            try
            {
                // The lock stays held when this returns normally and is released in
                // TestDisconnect. A USB exception releases it in the catch block instead.
                bool connected = stg.IsConnected();
                if (!connected)
                {
                    if (Connect())
                    {
                        success = true;
                    }
                }
            }
            catch (CUsbExceptionNet)
            {
                Monitor.Exit(testConnectLock);
            }
            return success;
        }

        /// <summary>
        /// A thread safe test disconnect.
        /// </summary>
        private void TestDisconnect(bool success)
        {
            if (success)
            {
                Disconnect();
            }
            // IsEntered checks only the current thread, so the release happens on the thread that
            // took the lock.
            if (Monitor.IsEntered(testConnectLock))
            {
                Monitor.Exit(testConnectLock);
            }
        }

        /// <summary>
        /// One entry per stimulator, mapping it to its own channel and sync bit. This keeps the
        /// previous arrays when DeviceID is null.
        /// </summary>
        private void CalculateTriggerToChannelAndSyncMap()
        {
            // Example: stimulators 0 and 2 give channel and sync maps of 1 and 4.
            if (DeviceID != null)
            {
                List<int> l = this.stimulatorIDHandler.GetStimulatorIDs();
                triggerToChannelMap = new uint[l.Count];
                triggerToSyncMap = new uint[l.Count];
                for (int i = 0; i < l.Count; i++)
                {
                    triggerToChannelMap[i] = (uint)(1 << l[i]);
                    triggerToSyncMap[i] = (uint)(1 << l[i]);
                }
            }
        }

        public void InitAvailableStimulatorsAndStimuli(List<(int, int)> stimIDs)
        {
            // Passes the available ID pairs to the handler, which every later mapping depends on.
            this.stimulatorIDHandler.SetAvailableStimulatorIdsAndStimulusIds(stimIDs);
        }

        /// <summary>
        /// Actives or deactivates an external electrode.
        /// 
        /// Note that external electrodes are deprecated, which means their usage is neither tested nor supported.
        /// </summary>
        /// <param name="elTuple">If enabled is true the electrode will be actived, otherwise the electrode will be deactived</param>
        public void SetExternalStimulationElectrode((bool enabled, int electrodeId) elTuple)
        {
            // The electrode ID is converted from one-based to zero-based before it is sent to the
            // device.
            this.stg.SetExternalElectrodeEnable((uint)(elTuple.electrodeId - 1), 0, elTuple.enabled);
        }

        /// <summary>
        /// Get the electrode activation state for a given stimulator.
        /// 
        /// Note that external electrodes are deprecated, which means their usage is neither tested nor supported.
        /// </summary>
        /// <param name="stimIndex">The stimulator index to query</param>
        /// <returns>True if the stimulator's electrode is active</returns>
        public bool GetExternalStimulationElectrode(int stimIndex)
        {
            // The stimulator index is passed to the device unchanged, without the one-based
            // conversion used by the setter.
            return this.stg.GetExternalElectrodeEnable((uint)stimIndex, 0);
        }

        /// <summary>
        /// Should be called when a DeviceID is created from a device list entry.
        /// </summary>
        public void DeviceIDLoaded()
        {
            // Lets the ID handler refresh its mappings from the current device ID.
            this.stimulatorIDHandler.OnNewDeviceID(this.DeviceID);
        }

        /// <summary>
        /// Downloads the electrode configurations for the list mode and starts the list mode.
        /// </summary>
        public void DownloadListMode(List<Dictionary<int, List<int>>> selectedElectrodeIDsList,
            Dictionary<int, enArtefactSuppression> artefactSuppression,
            MeaLayout layout, int arrayIndex, bool allElectrodes, bool loop, int loopCount)
        {
            // Steps in order: compute the repeat count, store one electrode configuration per list
            // slot, set the index range, choose trigger inputs, start list mode, then install the
            // list-mode trigger.
            listModeLoopCount = CalculateListModeLoopCount(loop, loopCount, selectedElectrodeIDsList.Count);
            (int elAmp, int elCon, int elOff) elTuple = stimulatorIDHandler.GetElectrodeValues(allElectrodes, arrayIndex);
            int stimDev = elTuple.elAmp;
            int elCon = elTuple.elCon;
            int off = elTuple.elOff;

            int listIndex = 0;
            foreach (Dictionary<int, List<int>> selectedElectrodeIDs in selectedElectrodeIDsList)
            {
                // The list index is the slot on the device that each configuration is stored in.
                SetupListModeElectrodes(selectedElectrodeIDs, layout, arrayIndex, allElectrodes, stimDev, elCon, off, listIndex);
                listIndex++;
            }

            // Index range 0 to Count - 1 with mode 0. DisableListMode later sets range 0 with mode
            // 1.
            SetListModeIndexRange(selectedElectrodeIDsList.Count - 1, 0);
            SetListModeTriggerSources();
            // StartListMode sets listModeStarted, so later status callbacks carry the list index.
            StartListMode();
            SetupListModeTrigger();
        }

        /// <summary>
        /// 1 when not looping; 0 when looping with loopCount -1, which the device is given as its
        /// repeat count; otherwise the loops times the list length. Example: 3 loops of 4 entries
        /// give 12.
        /// </summary>
        private int CalculateListModeLoopCount(bool loop, int loopCount, int listCount)
        {
            if (!loop)
            {
                return 1;
            }
            if (loopCount == -1)
            {
                return 0;
            }
            return loopCount * listCount;
        }

        private void SetListModeTriggerSources()
        {
            foreach (int stimulatorId in GetListStimulators())
            {
                // MEA21 devices always take external TTL input 7, whatever the stimulator.
                if (DeviceID.IsMea21Device())
                {
                    stg.SetListmodeTriggerSource((uint)stimulatorId, TriggerSourceEnumNet.CSTG2XX_TS_EXT_TTL7);
                    continue;
                }

                if (DeviceID.IsMea21_256Device())
                {
                    // The serial number suffix selects the input bank. A 256-channel device with
                    // neither suffix gets no list trigger source.
                    if (DeviceID.SerialNumber.EndsWith("-A"))
                    {
                        stg.SetListmodeTriggerSource((uint)stimulatorId,
                            (TriggerSourceEnumNet)(SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_1 + SideBandForListMode));
                    }
                    else if (DeviceID.SerialNumber.EndsWith("-B"))
                    {
                        stg.SetListmodeTriggerSource((uint)stimulatorId,
                            (TriggerSourceEnumNet)(SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_7 + SideBandForListMode));
                    }
                    continue;
                }

                // Families other than MEA21, 256-channel, ME2100 and MEA2100-LP get no list
                // trigger source.
                if (!DeviceID.IsMe2100OrMea2100LpDevice())
                {
                    continue;
                }

                var pin = SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_DEFAULT;
                if (DeviceID.SerialNumber.EndsWith("-A"))
                {
                    switch (stimulatorId)
                    {
                        case 0:
                            pin = SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_1;
                            break;
                        case 2:
                            pin = SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_2;
                            break;
                        case 4:
                            pin = SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_3;
                            break;
                        case 6:
                            pin = SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_4;
                            break;
                    }
                }
                else if (DeviceID.SerialNumber.EndsWith("-B"))
                {
                    switch (stimulatorId)
                    {
                        case 0:
                            pin = SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_7;
                            break;
                        case 2:
                            pin = SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_8;
                            break;
                        case 4:
                            pin = SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_9;
                            break;
                        case 6:
                            pin = SCUDigitalSourceEnumNet.CSTG2XX_SCU_DSO_ANALOG_IN_10;
                            break;
                    }
                }

                // The list trigger input is the per-stimulator analog input offset by 8, matching
                // the bit of the list-mode sideband pulse. Stimulators other than 0, 2, 4 and 6
                // keep the default pin.
                stg.SetListmodeTriggerSource((uint)stimulatorId, (TriggerSourceEnumNet)((int)pin + SideBandForListMode));
            }
        }

        private void SetListModeIndexRange(int indexRangeMaxEl, int mode)
        {
            List<int> l = GetListStimulators();
            foreach (int item in l)
            {
                // The same range and mode are written to every list stimulator.
                stg.SetListmodeIndexRange((uint)item, 0, (uint)indexRangeMaxEl, (uint)mode);
            }
        }

        private void StartListMode()
        {
            List<int> l = GetListStimulators();
            for (int i = 0; i < l.Count; i++)
            {
                // Each list stimulator gets its own start command with a single-bit mask.
                stg.ListModeSendStart(1u << l[i]);
            }
            listModeStarted = true;
            // Asks the device for a status report, which reaches HandleResult and with it the
            // first list index.
            stg.ForceStatusEvent();
        }

        private List<int> GetListStimulators()
        {
            // The list stimulators are those of the first stimulus ID. First throws when there are
            // no stimulus IDs.
            int functionNetStimulusID = stimulatorIDHandler.GetStimulusIDs().First();
            return stimulatorIDHandler.GetStimulatorIDs(functionNetStimulusID);
        }

        private void SetupListModeElectrodes(Dictionary<int, List<int>> selectedElectrodeIDs, MeaLayout layout, int arrayIndex,
            bool allElectrodes, int dev, int elCon, int off, int listIndex)
        {
            Dictionary<int, int> elIdToStimId = CreateGalvaCathodToStimulatorIDs(selectedElectrodeIDs, (dev, elCon, off));

            // Here dev is the electrode count and elCon the base index that the shifted electrode
            // IDs are reduced by.
            var (dacMuxArray, electrodeEnables) = SetupAllElectrodes(layout, arrayIndex, dev, elCon, elIdToStimId, allElectrodes);

            if (DeviceID.IsMe2100OrMea2100LpDevice())
            {
                if (DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
                {
                    var index = (uint)DeviceID.GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();

                    // Each configuration is stored in the slot given by listIndex rather than slot
                    // 0.
                    stg.SetElectrodeDacMux(index, (uint)elCon, (uint)listIndex, dacMuxArray);

                    stg.SetElectrodeEnable(index, (uint)elCon, (uint)listIndex, electrodeEnables);
                }
                else
                {
                    stg.SetElectrodeDacMux((uint)arrayIndex, (uint)elCon, (uint)listIndex, dacMuxArray);

                    stg.SetElectrodeEnable((uint)arrayIndex, (uint)elCon, (uint)listIndex, electrodeEnables);
                }
            }
            else
            {
                stg.SetElectrodeDacMux((uint)elCon, (uint)listIndex, dacMuxArray);

                stg.SetElectrodeEnable((uint)elCon, (uint)listIndex, electrodeEnables);
            }
        }

        /// <summary>
        /// Enables or disables the list mode and downloads the cached stimuli again.
        /// </summary>
        public void SetListMode(bool enabled, Dictionary<int, (enStartMode, EnRetriggerAction)> startModes)
        {
            // The flag is set before the rebuild, so SetStimulus and DownloadStimulus below use
            // the new layout.
            isListModeActive = enabled;
            if (enabled)
            {
                // In list mode only the list stimulus's start mode is applied, and
                // SetTriggerSourceAndRetriggerMode spreads it to all stimulators.
                SetListModeStartMode(startModes);
            }
            else
            {
                DisableListMode();
                SetStartModes(startModes);
            }

            List<int> stimulusIDs = stimulatorIDHandler.GetStimulusIDs();
            // All cached stimuli are rebuilt before any is downloaded, so the list-mode sideband
            // step sees every stimulator's duration and sideband.
            foreach (int stimulusID in stimulusIDs)
            {
                if (stimulusCache.ContainsKey(stimulusID))
                {
                    SetStimulus(stimulusCache[stimulusID]);
                }
            }
            foreach (int stimulusID in stimulusIDs)
            {
                if (stimulusCache.ContainsKey(stimulusID))
                {
                    DownloadStimulus(stimulusID);
                }
            }
        }

        private void SetListModeStartMode(Dictionary<int, (enStartMode, EnRetriggerAction)> startModes)
        {
            int stimulusID;
            // Outside ME2100 multi-instance mode the stimulus ID is the first entry the dictionary
            // enumerates. The dictionary must then contain at least one entry.
            if (DeviceID.Me2100Settings != null && DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
            {
                stimulusID = stimulatorIDHandler.GetStimulusIDs().First();
            }
            else
            {
                stimulusID = startModes.First().Key;
            }

            enStartMode mode = startModes[stimulusID].Item1;
            EnRetriggerAction retriggerAction = startModes[stimulusID].Item2;
            SetStartMode(new List<int>() { stimulusID }, mode, retriggerAction);
        }

        private void SetStartModes(Dictionary<int, (enStartMode, EnRetriggerAction)> startModes)
        {
            // Applies each stimulus ID's own start mode and retrigger action one at a time.
            foreach (var pair in startModes)
            {
                List<int> ids = new List<int>() { pair.Key };
                SetStartMode(ids, pair.Value.Item1, pair.Value.Item2);
            }
        }

        /// <summary>
        /// Sets the index range back to 0 with mode 1, then briefly starts and stops list mode on
        /// each list stimulator.
        /// </summary>
        public void DisableListMode()
        {
            listModeStarted = false;
            // Range 0 with mode 1 is written before the start and stop pair, so list mode ends on
            // that single slot.
            SetListModeIndexRange(0, 1);
            List<int> l = GetListStimulators();
            for (int i = 0; i < l.Count; i++)
            {
                stg.ListModeSendStart(1u << l[i]);
                stg.ListModeSendStop(1u << l[i]);
            }
        }

        /// <summary>
        /// Only trigger slot 0 is filled: it covers numberOfME2100StimulatorsPerHeadstage channels
        /// (or 3 otherwise) starting at the stimulator bit. Example: 4 stimulators at ID 2 give
        /// 0b111100.
        /// </summary>
        public void SetupListModeTrigger()
        {
            List<int> allStimulatorIDs = stimulatorIDHandler.GetStimulatorIDs();
            uint[] channelMap = new uint[allStimulatorIDs.Count];
            uint[] syncMap = new uint[allStimulatorIDs.Count];
            // Only slot 0 gets a repeat count. The other entries stay 0 from array initialization.
            uint[] repeats = new uint[stimulatorIDHandler.GetStimulatorIDsCount()];
            repeats[0] = (uint)(listModeLoopCount.HasValue ? listModeLoopCount.Value : 1);
            List<int> listStimulators = GetListStimulators();
            for (int i = 0; i < allStimulatorIDs.Count; i++)
            {
                channelMap[i] = 0;
                syncMap[i] = 0;
            }

            foreach (int stimulatorId in listStimulators)
            {
                if (DeviceID.IsMe2100OrMea2100LpDevice())
                {
                    // Example: 2 stimulators per headstage at ID 0 give (4 - 1) << 0 = 0b11. Slot
                    // 0 is overwritten on each pass, so each SetupTrigger call sends the mask for
                    // its own stimulator.
                    channelMap[0] = ((1u << numberOfME2100StimulatorsPerHeadstage) - 1u) << stimulatorId;
                    syncMap[0] = ((1u << numberOfME2100StimulatorsPerHeadstage) - 1u) << stimulatorId;
                }
                else
                {
                    channelMap[0] = 7u << stimulatorId;
                    syncMap[0] = 7u << stimulatorId;
                }
                // Called once per list stimulator with the same repeat array.
                stg.SetupTrigger((uint)stimulatorId, channelMap, syncMap, repeats);
            }
        }

        public void ListModeRestart()
        {
            // Sends the list-mode start commands again and requests a fresh status report. Index
            // ranges and electrode slots are not rewritten.
            StartListMode();
        }
    }
}

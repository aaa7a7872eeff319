/*
 * Drives a multi-headstage stimulator through the Device alias and turns its sideband digital data
 * into events. SetW2100StgInfos supplies the headstage list. It keeps opto, neuro and IoCurve
 * settings per serial and a two-way map between serial and timeslot. Most device work first
 * selects a timeslot on _stg, acts on it, then restores the earlier selection. Sideband packets
 * pass through DoContinuousWork into a DigitalEventTool whose definitions Setup_DET builds, and
 * detections leave on the event output port. Headstage state callbacks and data start or stop
 * update the GUI start/stop text through EvtGuiStateChanged.
 */
using Branelor.DeviceTools;
using GalteLio.InstrumentManagement;
using Branelor.DigitalEventTool;
using GalteLio.Parameter;
using NorneMex.Core;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using Branelor.Tools;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using YAXLib;
using Device = JaldeVia;

namespace AlnoTra.DraneDor
{
    [BranelorExtensionMetadata(
        UniqueName = "W2100Stimulator",
        Description = "Stimulus definition and control of W2100 Stimulator",
        DisplayName = "W2100 Stimulator",
        DeviceCategory = "StimulatorW2100",
        PaletteCategory = "Stimulators",
        Guid = "F8E39A38-AE2B-4D84-9E29-D6BD3973AA0D",
        OperationMode = "Experimenter",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        SupportedDevices = "[(0x1E26, 0xC588)]",
        BundleName = "AlnoTra",
        Cardinality = "Single",
        Author = "Contoso Labs",
        Copyright = "(c) 2015 Contoso Labs. All rights reserved.",
        Url = "http://www.contoso-labs.example",
        IconImagePath = "Resources/StimulatorIcon.png"
    )]
    public class W2100Stimulator : DataProcessingInstrument, IW2100Stimulator, IDevice, IStimulator
    {
        /// <summary>
        /// Identifies the controlled device. Initialize and FromXmlString set it, ToXmlString
        /// writes it, and every GUI state event carries it.
        /// </summary>
        private DeviceID _devID;
        /// <summary>
        /// Folder the stimulus file dialogs open in. Initialize and SetStimulusFilesPath set it,
        /// and it moves to the folder of each opto file chosen when loading or saving.
        /// </summary>
        private string _path;
        /// <summary>
        /// Device manager whose arrival and removal events this instance listens to; Initialize
        /// moves the subscriptions when a new manager is passed in.
        /// </summary>
        private Device.DeviceManager _devManager;
        /// <summary>
        /// Device object for the stimulator, null until Initialize and again after HandleRemove. It
        /// holds one selected headstage timeslot at a time, and downloads, trigger settings, starts
        /// and stops act on that slot.
        /// </summary>
        private Device.StimulatorW2100 _stg;
        /// <summary>
        /// View model shared with the UI. It holds the headstage list, the selected headstage,
        /// continuous mode and the neuro tab index that DownloadStimulus reads.
        /// </summary>
        private W2100StimulatorViewModel _viewModel;
        /// <summary>
        /// Serials whose stimulus was sent to the device through DownloadStimulus. SetW2100StgInfos
        /// skips downloading these again, and StartUpAfterSleepMode downloads them again.
        /// </summary>
        private List<string> _startedW2100HeadStages;
        /// <summary>
        /// Serials started through Start. Cleared when data processing starts, replayed by
        /// DoResumeDataProcessing and trimmed by StopHeadstage.
        /// </summary>
        private List<string> _manuallyStartedW2100HeadStages;
        /// <summary>
        /// Two-way map: a serial key gives its timeslot, and an int key gives the serial, which is
        /// how timeslots reported by the device are turned back into serials.
        /// </summary>
        private BiDirectionalDictionary<string, int> _headstageTimeSlotNumbers;
        /// <summary>
        /// Latest known state per serial, seeded by SetW2100StgInfos and replaced by
        /// OnHeadstageState; its running flags decide whether the GUI is sent a start or a stop
        /// text.
        /// </summary>
        private Dictionary<string, Device.StimulatorW2100.HeadstageState> _headstageStates;
        /// <summary>
        /// Settings of the single event output port; SetOutStreamSettings rebuilds its info stream
        /// and its stream ID tags every event and progress notice sent.
        /// </summary>
        private StreamSettings _streamsettings_Out_Event;
        /// <summary>
        /// Watches four sideband bits and raises EvtDetect for each edge matching a definition from
        /// Setup_DET.
        /// </summary>
        private DigitalEventTool _digitalEventTool;
        /// <summary>
        /// Label per detector event ID, refilled together with the definitions each time Setup_DET
        /// runs.
        /// </summary>
        private Dictionary<int, string> _detectedEventLabels = new Dictionary<int, string>();
        /// <summary>
        /// False at construction and while SetW2100StgInfos rebuilds the list; OnHeadstageState
        /// sends start/stop texts only while it is true.
        /// </summary>
        private bool _headstageListSentToGui;
        private Action<StgW2100StatusChangedEventArgs> _evtStatusChanged;
        /// <summary>
        /// Each accessor reads the current delegate, builds the combined or reduced one and swaps
        /// it in with Interlocked.CompareExchange. If another thread changed the field in between,
        /// the loop retries with the fresh value, so concurrent subscriptions are not lost and no
        /// lock is taken. The other three events below use the same scheme.
        /// </summary>
        public event Action<StgW2100StatusChangedEventArgs> EvtStatusChanged
        {
            add
            {
                Action<StgW2100StatusChangedEventArgs> initHandler = _evtStatusChanged;
                Action<StgW2100StatusChangedEventArgs> useHandler;

                do
                {
                    useHandler = initHandler;
                    Action<StgW2100StatusChangedEventArgs> newHandler = (Action<StgW2100StatusChangedEventArgs>)Delegate.Combine(useHandler, value);
                    initHandler = System.Threading.Interlocked.CompareExchange(ref _evtStatusChanged, newHandler, useHandler);
                }
                while (initHandler != useHandler);
            }
            remove
            {
                Action<StgW2100StatusChangedEventArgs> initHandler = _evtStatusChanged;
                Action<StgW2100StatusChangedEventArgs> useHandler;

                do
                {
                    useHandler = initHandler;
                    Action<StgW2100StatusChangedEventArgs> removedHandler = (Action<StgW2100StatusChangedEventArgs>)Delegate.Remove(useHandler,value);
                    initHandler = System.Threading.Interlocked.CompareExchange(ref _evtStatusChanged, removedHandler, useHandler);
                }
                while (initHandler != useHandler);
            }
        }

        private Action<StimulusDownloadEventArgs> _evtBeforeStimulusDownload;
        /// <summary>
        /// Raised by DownloadStimulus just before a neuro download, with the sleep-mode flag; opto
        /// downloads do not raise it.
        /// </summary>
        public event Action<StimulusDownloadEventArgs> EvtBeforeStimulusDownload
        {
            add
            {
                Action<StimulusDownloadEventArgs> initHandler = _evtBeforeStimulusDownload;
                Action<StimulusDownloadEventArgs> useHandler;

                do
                {
                    useHandler = initHandler;
                    Action<StimulusDownloadEventArgs> newHandler = (Action<StimulusDownloadEventArgs>)Delegate.Combine(useHandler, value);
                    initHandler = System.Threading.Interlocked.CompareExchange(ref _evtBeforeStimulusDownload, newHandler, useHandler);
                }
                while (initHandler != useHandler);
            }
            remove
            {
                Action<StimulusDownloadEventArgs> initHandler = _evtBeforeStimulusDownload;
                Action<StimulusDownloadEventArgs> useHandler;

                do
                {
                    useHandler = initHandler;
                    Action<StimulusDownloadEventArgs> removedHandler = (Action<StimulusDownloadEventArgs>)Delegate.Remove(useHandler, value);
                    initHandler = System.Threading.Interlocked.CompareExchange(ref _evtBeforeStimulusDownload, removedHandler, useHandler);
                }
                while (initHandler != useHandler);
            }
        }

        private Action<StimulusDownloadEventArgs> _evtAfterStimulusDownload;
        /// <summary>
        /// Raised after the neuro download returns, whether or not it succeeded.
        /// </summary>
        public event Action<StimulusDownloadEventArgs> EvtAfterStimulusDownload
        {
            add
            {
                Action<StimulusDownloadEventArgs> initHandler = _evtAfterStimulusDownload;
                Action<StimulusDownloadEventArgs> useHandler;

                do
                {
                    useHandler = initHandler;
                    Action<StimulusDownloadEventArgs> newHandler = (Action<StimulusDownloadEventArgs>)Delegate.Combine(useHandler, value);
                    initHandler = System.Threading.Interlocked.CompareExchange(ref _evtAfterStimulusDownload, newHandler, useHandler);
                }
                while (initHandler != useHandler);
            }
            remove
            {
                Action<StimulusDownloadEventArgs> initHandler = _evtAfterStimulusDownload;
                Action<StimulusDownloadEventArgs> useHandler;

                do
                {
                    useHandler = initHandler;
                    Action<StimulusDownloadEventArgs> removedHandler = (Action<StimulusDownloadEventArgs>)Delegate.Remove(useHandler, value);
                    initHandler = System.Threading.Interlocked.CompareExchange(ref _evtAfterStimulusDownload, removedHandler, useHandler);
                }
                while (initHandler != useHandler);
            }
        }

        private Action<StimGuiStateChangedEventArgs> _evtGuiStateChanged;
        /// <summary>
        /// Carries the GUI start/stop text together with flags taken from the trigger setup and the
        /// headstage list; raised from SetW2100StgInfos, OnHeadstageState and data start and stop.
        /// </summary>
        public event Action<StimGuiStateChangedEventArgs> EvtGuiStateChanged
        {
            add
            {
                Action<StimGuiStateChangedEventArgs> initHandler = _evtGuiStateChanged;
                Action<StimGuiStateChangedEventArgs> useHandler;

                do
                {
                    useHandler = initHandler;
                    Action<StimGuiStateChangedEventArgs> newHandler = (Action<StimGuiStateChangedEventArgs>)Delegate.Combine(useHandler, value);
                    initHandler = System.Threading.Interlocked.CompareExchange(ref _evtGuiStateChanged, newHandler, useHandler);
                }
                while (initHandler != useHandler);
            }
            remove
            {
                Action<StimGuiStateChangedEventArgs> initHandler = _evtGuiStateChanged;
                Action<StimGuiStateChangedEventArgs> useHandler;

                do
                {
                    useHandler = initHandler;
                    Action<StimGuiStateChangedEventArgs> removedHandler = (Action<StimGuiStateChangedEventArgs>)Delegate.Remove(useHandler, value);
                    initHandler = System.Threading.Interlocked.CompareExchange(ref _evtGuiStateChanged, removedHandler, useHandler);
                }
                while (initHandler != useHandler);
            }
        }

        /// <summary>
        /// Name of the event output stream; the constructor gives it to the out-port and
        /// ExtractInfos puts it at the end of the info stream label.
        /// </summary>
        public static string OutputEventStreamName
        {
            get { return "W2100 STG Events"; }
        }

        private Dictionary<string, OptoStimulatorProperty> _optoStimulatorProperties;
        /// <summary>
        /// Opto settings keyed by headstage serial. SetW2100StgInfos only adds missing entries and
        /// Load replaces them, and nothing here removes them, so a headstage that leaves the list
        /// and returns gets its earlier settings back.
        /// </summary>
        public Dictionary<string, OptoStimulatorProperty> OptoStimulatorProperties
        {
            get
            {
                return _optoStimulatorProperties;
            }
            private set
            {
                _optoStimulatorProperties = value;
            }
        }
        private Dictionary<string, NeuroStimulatorProperty> _neuroStimulatorProperties;
        /// <summary>
        /// Neuro settings keyed by serial, kept the same way; a serial's first neuro entry also
        /// adds an IoCurveProperties entry for it.
        /// </summary>
        public Dictionary<string, NeuroStimulatorProperty> NeuroStimulatorProperties
        {
            get
            {
                return _neuroStimulatorProperties;
            }
            private set
            {
                _neuroStimulatorProperties = value;
            }
        }
        private Dictionary<string, IoCurveProperty> _ioCurveProperties;
        /// <summary>
        /// IoCurve settings keyed by neuro serial, read by DownloadStimulus when the second neuro
        /// tab is active.
        /// </summary>
        public Dictionary<string, IoCurveProperty> IoCurveProperties
        {
            get
            {
                return _ioCurveProperties;
            }
            private set
            {
                _ioCurveProperties = value;
            }
        }

        /// <summary>
        /// Typed view of the base Settings object; the getter cast throws InvalidCastException if
        /// Settings holds another type.
        /// </summary>
        public W2100StimulatorSettings W2100StimulatorSettings
        {
            get { return (W2100StimulatorSettings)Settings; }
            set { Settings = value; }
        }
        /// <summary>
        /// Sets up ports, the event detector and empty bookkeeping; no device is touched until
        /// Initialize.
        /// </summary>
        public W2100Stimulator()
        {
            Settings = new W2100StimulatorSettings();
            // Sideband data arrives on the data acquisition's stimulator sideband stream and
            // detected events leave on an event output named OutputEventStreamName.
            StreamSettings datasettings = new SampledDataStreamSettings(EnStreamType.DigitalAux4Mc, EnStreamSpecificType.SidebandStimulus, "Stimulator Sideband Data", true);
            AddDataInPort(datasettings);
            // The event output uses a user-event info stream, and SetOutStreamSettings later fills
            // its entities from the detector definitions.
            _streamsettings_Out_Event = new StreamSettings(EnStreamType.Event, EnStreamSpecificType.Experiment, OutputEventStreamName, true);
            _streamsettings_Out_Event.InfoStream = new Branelor.DataStream.InfoStreamEvent();
            ((Branelor.DataStream.InfoStreamEvent)_streamsettings_Out_Event.InfoStream).DataSubType = Branelor.DataStream.enEventSubType.UserEvent;
            AddDataOutPort(_streamsettings_Out_Event);
            // The detector is created once and reused; Setup_DET replaces its definitions whenever
            // the input stream changes.
            _digitalEventTool = new DigitalEventTool(0, "W2100 STG Sideband Event Detector", false);
            _digitalEventTool.SetDataQueueLimit(false, long.MaxValue);
            // Four bits to match Setup_DET: bits 0 and 1 get the "STG 1" definitions and bits 2
            // and 3 the "STG 2" ones.
            _digitalEventTool.SetDigitalBits(4);
            // Every detection goes straight to HandleDigitalEventToolEvtDetect, which sends it to
            // the event out-port.
            _digitalEventTool.EvtDetect += HandleDigitalEventToolEvtDetect;
            OptoStimulatorProperties = new Dictionary<string, OptoStimulatorProperty>();
            NeuroStimulatorProperties = new Dictionary<string, NeuroStimulatorProperty>();
            IoCurveProperties = new Dictionary<string, IoCurveProperty>();
            _viewModel = new W2100StimulatorViewModel(this);
            // _stg stays null until Initialize creates the device object.
            _stg = null;
            _startedW2100HeadStages = new List<string>();
            _manuallyStartedW2100HeadStages = new List<string>();
            _headstageTimeSlotNumbers = new BiDirectionalDictionary<string, int>();
            _headstageStates = new Dictionary<string, Device.StimulatorW2100.HeadstageState>();
        }

        /// <summary>
        /// Rebuilds the headstage list from a report and brings the maps, selection, GUI, started
        /// lists and downloads in line with it. Only opto and neuro entries are kept; None and
        /// Audio entries are left out of the GUI list and both maps. Example: A (opto, slot 0), B
        /// (audio, slot 1) and C (neuro, slot 2) give the list A, C and the maps A to 0 and C to 2.
        /// </summary>
        public void SetW2100StgInfos(List<W2100StgInfo> w2100StgInfos)
        {
            // Holds back GUI start/stop texts from OnHeadstageState while the maps are being
            // rebuilt.
            _headstageListSentToGui = false;
            List<W2100StgInfo> stgInfos = new List<W2100StgInfo>();
            // Both maps are rebuilt from scratch on each call, while the property dictionaries
            // keep their entries.
            _headstageTimeSlotNumbers.Clear();
            _headstageStates.Clear();
            foreach (var stgInfo in w2100StgInfos)
            {
                switch (stgInfo.StimulationType)
                {
                    case EnW2100StimulationType.Opto:
                        // Settings are created only for a serial not seen before, so earlier
                        // trigger and waveform choices survive a repeated report.
                        if (OptoStimulatorProperties.ContainsKey(stgInfo.SerialNumber) == false)
                        {
                            OptoStimulatorProperties.Add(stgInfo.SerialNumber,
                                new OptoStimulatorProperty(stgInfo.CurrentRangeInNanoAmp, stgInfo.CurrentResolutionInNanoAmp, stgInfo.VoltageRangeInMicroVolt, stgInfo.VoltageResolutionInMicroVolt, stgInfo.TimeResolutionInNanoSeconds));
                        }
                        stgInfos.Add(stgInfo);
                        _headstageTimeSlotNumbers.Add(stgInfo.SerialNumber, stgInfo.TimeslotNumber);
                        // _headstageStates is a Dictionary, so a serial repeated within one report
                        // makes this Add throw ArgumentException; serials must be unique per call.
                        _headstageStates.Add(stgInfo.SerialNumber, new Device.StimulatorW2100.HeadstageState(stgInfo.TimeslotNumber));
                        break;
                    case EnW2100StimulationType.Neuro:
                        if (NeuroStimulatorProperties.ContainsKey(stgInfo.SerialNumber) == false)
                        {
                            NeuroStimulatorProperties.Add(stgInfo.SerialNumber,
                                new NeuroStimulatorProperty(stgInfo.CurrentRangeInNanoAmp, stgInfo.CurrentResolutionInNanoAmp, stgInfo.VoltageRangeInMicroVolt, stgInfo.VoltageResolutionInMicroVolt, stgInfo.TimeResolutionInNanoSeconds));
                            IoCurveProperties.Add(stgInfo.SerialNumber, new IoCurveProperty());
                        }
                        stgInfos.Add(stgInfo);
                        _headstageTimeSlotNumbers.Add(stgInfo.SerialNumber, stgInfo.TimeslotNumber);
                        _headstageStates.Add(stgInfo.SerialNumber, new Device.StimulatorW2100.HeadstageState(stgInfo.TimeslotNumber));
                        break;
                    case EnW2100StimulationType.None:
                        break;
                    case EnW2100StimulationType.Audio:
                        break;
                }
            }
            // Keeps the user's selection by serial: the same serial is chosen again if still
            // listed, else the first entry, else a placeholder with an empty serial, type None and
            // timeslot -1 that neither map contains.
            if (_viewModel.SelectedStgInfo == null)
            {
                _viewModel.StgInfos = stgInfos;
                if (_viewModel.StgInfos.Count > 0)
                {
                    _viewModel.SelectedStgInfo = _viewModel.StgInfos.First();
                }
                else
                {
                    _viewModel.SelectedStgInfo = new W2100StgInfo() { SerialNumber = string.Empty, StimulationType = EnW2100StimulationType.None, TimeslotNumber = -1 };
                }
            }
            else
            {
                string serial = _viewModel.SelectedStgInfo.SerialNumber;
                _viewModel.StgInfos = stgInfos;
                W2100StgInfo newSelectedStgInfo = _viewModel.StgInfos.Find(stgInfo => stgInfo.SerialNumber == serial);
                if (newSelectedStgInfo != null)
                {
                    _viewModel.SelectedStgInfo = newSelectedStgInfo;
                }
                else if (stgInfos.Count > 0)
                {
                    _viewModel.SelectedStgInfo = stgInfos.First();
                }
                else
                {
                    _viewModel.SelectedStgInfo = new W2100StgInfo() { SerialNumber = string.Empty, StimulationType = EnW2100StimulationType.None, TimeslotNumber = -1 };
                }
            }

            // Tells the GUI about the new list; apart from the device ID, the only value that
            // depends on the list is whether it is non-empty.
            if (null != _evtGuiStateChanged)
            {
                _evtGuiStateChanged(new StimGuiStateChangedEventArgs(_devID, "", false, 0, 0, false, stgInfos.Count > 0, false, null));
            }
            // From here on, OnHeadstageState may send start/stop texts again.
            _headstageListSentToGui = true;
            // Drops every started or manually started serial that is no longer listed. A serial in
            // both lists is collected twice, and the Contains checks make the second removal do
            // nothing.
            List<string> removedSerials = new List<string>();
            foreach (string alreadyStartedSerial in _startedW2100HeadStages)
            {
                bool notfound = true;
                foreach (var newStgInfo in stgInfos)
                {
                    if (newStgInfo.SerialNumber == alreadyStartedSerial)
                    {
                        notfound = false;
                        break;
                    }
                }
                if (notfound)
                {
                    removedSerials.Add(alreadyStartedSerial);
                }
            }
            foreach (string manuallyStartedHStg in _manuallyStartedW2100HeadStages)
            {
                bool notfound = true;
                foreach (var newStgInfo in stgInfos)
                {
                    if (newStgInfo.SerialNumber == manuallyStartedHStg)
                    {
                        notfound = false;
                        break;
                    }
                }
                if (notfound)
                {
                    removedSerials.Add(manuallyStartedHStg);
                }
            }
            foreach (string removedSerial in removedSerials)
            {
                if (_startedW2100HeadStages.Contains(removedSerial)) _startedW2100HeadStages.Remove(removedSerial);
                if (_manuallyStartedW2100HeadStages.Contains(removedSerial)) _manuallyStartedW2100HeadStages.Remove(removedSerial);
            }
            // Each listed headstage not yet in _startedW2100HeadStages gets a download. Example:
            // with A on slot 0 already started and B on slot 2 new, only slot 2 is downloaded.
            List<int> timeSlotNumbersToDownload = new List<int>();
            foreach (var stgInfo in stgInfos)
            {
                if (!_startedW2100HeadStages.Contains(stgInfo.SerialNumber))
                {
                    timeSlotNumbersToDownload.Add(stgInfo.TimeslotNumber);
                }
            }
            if (timeSlotNumbersToDownload.Count > 0)
            {
                DownloadAllStimuli(timeSlotNumbersToDownload);
            }
            // One status entry per occupied slot 0 to 3, built from the slot number alone without
            // copying running flags; slots with no listed headstage stay null.
            StgW2100StatusChangedEventArgs.HeadstageState headstate0 = null;
            StgW2100StatusChangedEventArgs.HeadstageState headstate1 = null;
            StgW2100StatusChangedEventArgs.HeadstageState headstate2 = null;
            StgW2100StatusChangedEventArgs.HeadstageState headstate3 = null;
            for (int round = 0; round < 4; round++)
            {
                foreach (Device.StimulatorW2100.HeadstageState headstageState in _headstageStates.Values)
                {
                    switch (headstageState.TimeSlotNumber)
                    {
                        case 0:
                            headstate0 = new StgW2100StatusChangedEventArgs.HeadstageState(0);
                            break;
                        case 1:
                            headstate1 = new StgW2100StatusChangedEventArgs.HeadstageState(1);
                            break;
                        case 2:
                            headstate2 = new StgW2100StatusChangedEventArgs.HeadstageState(2);
                            break;
                        case 3:
                            headstate3 = new StgW2100StatusChangedEventArgs.HeadstageState(3);
                            break;
                    }
                }
            }
            if (null != _evtStatusChanged)
            {
                _evtStatusChanged(new StgW2100StatusChangedEventArgs(headstate0, headstate1, headstate2, headstate3));
            }
        }

        /// <summary>
        /// Sends one download per given timeslot, each with both stimulus entries left null, then
        /// selects the earlier slot again. Does nothing without a device object, and an earlier
        /// selection of -1 is not restored.
        /// </summary>
        private void DownloadAllStimuli(List<int> timeSlotNumbers)
        {
            if (null == _stg) return;
            int currentTimeSlotNumber = _stg.GetSelectedHeadstageTimeSlot();
            foreach (int timeSlotNumber in timeSlotNumbers)
            {
                _stg.SelectHeadstage(timeSlotNumber);
                _stg.StimulusData = new Tuple<List<long>, List<int>>[2];
                if (_viewModel.SelectedStgInfo.StimulationType == EnW2100StimulationType.Opto)
                {
                    _stg.Download(false, Device.StimulatorW2100.EnStgDestination.Opto);
                }
                else if (_viewModel.SelectedStgInfo.StimulationType == EnW2100StimulationType.Neuro)
                {
                    _stg.Download(false, Device.StimulatorW2100.EnStgDestination.Neuro);
                }
            }
            if (currentTimeSlotNumber != -1)
            {
                _stg.SelectHeadstage(currentTimeSlotNumber);
            }
        }

        #region Initialization
        /// <summary>
        /// Each call builds a new view bound to the same view model, so state shown in the UI lives
        /// in the view model.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            W2100StimulatorUI view = new W2100StimulatorUI { DataContext = _viewModel };
            view.InitDataContext();
            return view;
        }
        /// <summary>
        /// Connects this instance to a device: drops the old device object and manager hooks, wires
        /// the new ones, clears both started lists and shows the sample rate. The result reflects
        /// only the device Initialize call, and the wiring stays in place when it fails.
        /// dataAcquisitionTickInMicroSec must be nonzero, since decimal division by zero throws; a
        /// tick of 50 shows 1000000 / 50 = 20000.
        /// </summary>
        public ResultTuple Initialize(DeviceID devID, Device.DeviceManager devManager, string stimFilePath, long dataAcquisitionTickInMicroSec)
        {
            _path = stimFilePath;
            if (null != _stg)
            {
                // Unsubscribe before replacing _stg, so the old object no longer feeds
                // OnHeadstageState.
                _stg.EvtHeadstageState -= OnHeadstageState;
                if (_stg.IsConnected())
                {
                    _stg.Disconnect();
                }
            }
            // Removing first keeps the handlers from being attached twice when Initialize runs
            // again with the same manager.
            if (null != _devManager)
            {
                _devManager.EvtDeviceArrival -= OnDeviceArrival;
                _devManager.EvtDeviceRemoval -= OnDeviceRemoval;
            }
            _devManager = devManager;
            _devManager.EvtDeviceArrival += OnDeviceArrival;
            _devManager.EvtDeviceRemoval += OnDeviceRemoval;
            _devID = devID;
            _stg = new Device.StimulatorW2100(_devID);
            _stg.EvtHeadstageState += OnHeadstageState;
            // A new device object has nothing downloaded or started by this instance, so both
            // lists start empty.
            _startedW2100HeadStages.Clear();
            _manuallyStartedW2100HeadStages.Clear();
            _viewModel.DisplaySampleRate(1000000m / dataAcquisitionTickInMicroSec);
            _viewModel.ChangeFeedbackTriggerEnabled(devID.IsRealtimeFeedbackAvailable());
            DeviceResult devResult = _stg.Initialize();
            if (devResult.IsOK())
            {
                return ResultTuple.CreateOkTuple();
            }
            return ResultTuple.CreateFailTuple(devResult.Message);
        }

        /// <summary>
        /// Initializes the device object again on any arrival; devID is not compared with _devID.
        /// </summary>
        private void OnDeviceArrival(DeviceID devID)
        {
            if (null != _stg) _stg.Initialize();
        }

        private void OnDeviceRemoval(DeviceID devID)
        {
        }

        /// <summary>
        /// Merges a four-slot status report into _headstageStates and forwards it. HS1 to HS4 map
        /// by position to status entries 0 to 3, and a position whose timeslot is not in the map is
        /// neither stored nor forwarded, leaving that entry null. Example: with A on slot 0 and C
        /// on slot 2, a report with timeslots 0, 1, 2, 3 updates A and C and sends entries 0 and 2
        /// only.
        /// </summary>
        private void OnHeadstageState(Device.StimulatorW2100.HeadstageStateEventArgs obj)
        {
            StgW2100StatusChangedEventArgs.HeadstageState headstate0 = null;
            StgW2100StatusChangedEventArgs.HeadstageState headstate1 = null;
            StgW2100StatusChangedEventArgs.HeadstageState headstate2 = null;
            StgW2100StatusChangedEventArgs.HeadstageState headstate3 = null;

            if (_headstageTimeSlotNumbers.ContainsValue(obj.HS1.TimeSlotNumber))
            {
                // The int key turns the reported timeslot into the serial whose stored state is
                // replaced.
                _headstageStates[_headstageTimeSlotNumbers[obj.HS1.TimeSlotNumber]] = obj.HS1;
                headstate0 = new StgW2100StatusChangedEventArgs.HeadstageState(obj.HS1.TimeSlotNumber)
                {
                    Channel1Running = obj.HS1.Channel1Running,
                    Channel2Running = obj.HS1.Channel2Running
                };
            }
            if (_headstageTimeSlotNumbers.ContainsValue(obj.HS2.TimeSlotNumber))
            {
                _headstageStates[_headstageTimeSlotNumbers[obj.HS2.TimeSlotNumber]] = obj.HS2;
                headstate1 = new StgW2100StatusChangedEventArgs.HeadstageState(obj.HS2.TimeSlotNumber)
                {
                    Channel1Running = obj.HS2.Channel1Running,
                    Channel2Running = obj.HS2.Channel2Running
                };
            }
            if (_headstageTimeSlotNumbers.ContainsValue(obj.HS3.TimeSlotNumber))
            {
                _headstageStates[_headstageTimeSlotNumbers[obj.HS3.TimeSlotNumber]] = obj.HS3;
                headstate2 = new StgW2100StatusChangedEventArgs.HeadstageState(obj.HS3.TimeSlotNumber)
                {
                    Channel1Running = obj.HS3.Channel1Running,
                    Channel2Running = obj.HS3.Channel2Running
                };
            }
            if (_headstageTimeSlotNumbers.ContainsValue(obj.HS4.TimeSlotNumber))
            {
                _headstageStates[_headstageTimeSlotNumbers[obj.HS4.TimeSlotNumber]] = obj.HS4;
                headstate3 = new StgW2100StatusChangedEventArgs.HeadstageState(obj.HS4.TimeSlotNumber)
                {
                    Channel1Running = obj.HS4.Channel1Running,
                    Channel2Running = obj.HS4.Channel2Running
                };
            }
            if (null != _evtStatusChanged)
            {
                _evtStatusChanged(new StgW2100StatusChangedEventArgs(headstate0, headstate1, headstate2, headstate3));
            }
            // The start and stop GUI texts are sent only once SetW2100StgInfos has told the GUI
            // about the headstage list. If any channel runs, the GUI offers stop; if none runs, it
            // offers start. Exactly one of the two applies.
            if (_headstageListSentToGui)
            {
                if (_headstageStates.Values.Any(i => i.Channel1Running || i.Channel2Running))
                {
                    if (null != _evtGuiStateChanged)
                    {
                        // The flag here is whether any listed headstage has a downloaded channel
                        // with a manual stop trigger.
                        _evtGuiStateChanged(new StimGuiStateChangedEventArgs(_devID, "Stop all manual stimuli", IsAnyStimulatorProgramedToStop(), 0, 0, false, _viewModel.StgInfos.Count > 0, false, null));
                    }
                }
                if (_headstageStates.Values.All(i => !i.Channel1Running && !i.Channel2Running))
                {
                    if (null != _evtGuiStateChanged)
                    {
                        // The flag here is whether any listed headstage has a downloaded channel
                        // with a manual start trigger.
                        _evtGuiStateChanged(new StimGuiStateChangedEventArgs(_devID, "Start all manual stimuli", IsAnyStimulatorProgramedToStart(), 0, 0, false, _viewModel.StgInfos.Count > 0, false, null));
                    }
                }
            }
        }
        #endregion
        #region IW2100Stimulator
        public DeviceID GetDeviceID()
        {
            return _devID;
        }
        /// <summary>
        /// False before Initialize and after HandleRemove, when _stg is null.
        /// </summary>
        public bool IsConnected()
        {
            return _stg != null && _stg.IsConnected();
        }
        /// <summary>
        /// Disconnects and drops the device object; later device calls guarded by a null check are
        /// skipped until Initialize runs again.
        /// </summary>
        public void HandleRemove()
        {
            if (null != _stg)
            {
                if (_stg.IsConnected())
                {
                    _stg.Disconnect();
                }
                _stg = null;
            }
        }

        /// <summary>
        /// True when any listed opto or neuro headstage has a channel marked for download whose
        /// start trigger is manual. Index 0 of StartTrigger is channel 1 and index 1 is channel 2.
        /// Every listed opto or neuro serial got a property entry in SetW2100StgInfos, and the
        /// placeholder has type None and is skipped, so the dictionary lookups find their keys.
        /// </summary>
        private bool IsAnyStimulatorProgramedToStart()
        {
            bool opto = _viewModel.StgInfos.Any(stgInfo =>
                    (stgInfo.StimulationType == EnW2100StimulationType.Opto)
                    &&
                    (
                        (OptoStimulatorProperties[stgInfo.SerialNumber].DownloadChannel1 && (OptoStimulatorProperties[stgInfo.SerialNumber].StartTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual))
                        ||
                        (OptoStimulatorProperties[stgInfo.SerialNumber].DownloadChannel2 && (OptoStimulatorProperties[stgInfo.SerialNumber].StartTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual))
                    ));

            bool neuro = false;
            foreach (var stgInfo in _viewModel.StgInfos)
            {
                if (stgInfo.StimulationType == EnW2100StimulationType.Neuro)
                {
                    NeuroStimulatorProperty prop = NeuroStimulatorProperties[stgInfo.SerialNumber];
                    if ((prop.DownloadChannel1 && (prop.StartTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual))
                        || (prop.DownloadChannel2 && (prop.StartTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual)))
                    {
                        neuro = true;
                        break;
                    }
                }
            }
            return opto || neuro;
        }

        /// <summary>
        /// Same test as IsAnyStimulatorProgramedToStart, but against StopTrigger.
        /// </summary>
        private bool IsAnyStimulatorProgramedToStop()
        {
            bool opto = _viewModel.StgInfos.Any(stgInfo =>
                    (stgInfo.StimulationType == EnW2100StimulationType.Opto)
                    &&
                    (
                        (OptoStimulatorProperties[stgInfo.SerialNumber].DownloadChannel1 && (OptoStimulatorProperties[stgInfo.SerialNumber].StopTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual))
                        ||
                        (OptoStimulatorProperties[stgInfo.SerialNumber].DownloadChannel2 && (OptoStimulatorProperties[stgInfo.SerialNumber].StopTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual))
                    ));

            bool neuro = false;
            foreach (var stgInfo in _viewModel.StgInfos)
            {
                if (stgInfo.StimulationType == EnW2100StimulationType.Neuro)
                {
                    NeuroStimulatorProperty prop = NeuroStimulatorProperties[stgInfo.SerialNumber];
                    if ((prop.DownloadChannel1 && (prop.StopTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual))
                        || (prop.DownloadChannel2 && (prop.StopTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual)))
                    {
                        neuro = true;
                        break;
                    }
                }
            }
            return opto || neuro;
        }
        #endregion
        #region DataProcessingInstrument
        /// <summary>
        /// Starts event detection and offers a manual start for the new run. The manual list is
        /// emptied first, so only starts made during this run are replayed on resume.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            _digitalEventTool.Start();
            _viewModel.IsDacqSampling = true;
            _manuallyStartedW2100HeadStages.Clear();
            if (null != _evtGuiStateChanged)
            {
                _evtGuiStateChanged(new StimGuiStateChangedEventArgs(_devID, "Start all manual stimuli", IsAnyStimulatorProgramedToStart(), 0, 0, false, _viewModel.StgInfos.Count > 0, false, null));
            }
            return ResultTuple.CreateOkTuple();
        }
        /// <summary>
        /// Does not stop the detector or touch the manual list; it resets the GUI to a start text
        /// and passes false where the start handler passes IsAnyStimulatorProgramedToStart.
        /// </summary>
        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            _viewModel.IsDacqSampling = false;
            if (null != _evtGuiStateChanged)
            {
                _evtGuiStateChanged(new StimGuiStateChangedEventArgs(_devID, "Start all manual stimuli", false, 0, 0, false, _viewModel.StgInfos.Count > 0, false, null));
            }
            return ResultTuple.CreateOkTuple();
        }
        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }
        /// <summary>
        /// Downloads again the stimulus of each headstage in _startedW2100HeadStages, one slot at a
        /// time, then restores the earlier selection. After the select, the selected slot belongs
        /// to the serial being handled, which is already listed, so DownloadStimulus adds nothing
        /// and the list is not changed during the loop. fromSleepMode is true only when daqStatus
        /// is Sleeping.
        /// </summary>
        public void StartUpAfterSleepMode(EnDaqStatus daqStatus)
        {
            int currentTimeSlotNumber = GetSelectedHeadStageTimeSlot();
            foreach (string serial in _startedW2100HeadStages)
            {
                if (_headstageTimeSlotNumbers.ContainsKey(serial))
                {
                    SelectW2100HeadStage(_headstageTimeSlotNumbers[serial]);
                    DownloadStimulus(daqStatus == EnDaqStatus.Sleeping);
                }
            }
            SelectW2100HeadStage(currentTimeSlotNumber);
        }

        /// <summary>
        /// Updates the shown sample rate; a tick of 40 shows 1000000 / 40 = 25000. The tick must be
        /// nonzero.
        /// </summary>
        public void SetDataAcquisitionTick(long dataAcquisitionTick)
        {
            _viewModel.DisplaySampleRate(1000000m/dataAcquisitionTick);
        }

        /// <summary>
        /// Restarts each headstage that was started manually before the pause: select its slot,
        /// send its trigger setup, then start it. Serials no longer in the slot map are skipped.
        /// One failed start makes the whole result fail, but only after the loop has run through,
        /// and the earlier selection is restored either way.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            bool ok = true;
            int currentTimeSlotNumber = GetSelectedHeadStageTimeSlot();
            foreach (var serial in _manuallyStartedW2100HeadStages.ToList())
            {
                if(!_headstageTimeSlotNumbers.ContainsKey(serial)) continue;
                SelectW2100HeadStage(_headstageTimeSlotNumbers[serial]);
                DownloadTriggerConfig(GetW2100StgInfo(serial));
                // The loop runs over a copy. The serial is taken out first, so Start can add it
                // back to the list.
                _manuallyStartedW2100HeadStages.Remove(serial);
                if(!Start(GetW2100StgInfo(serial)).IsOK()) ok = false;
            }
            SelectW2100HeadStage(currentTimeSlotNumber);
            if (ok) return ResultTuple.CreateOkTuple();
            return ResultTuple.CreateFailTuple("Could not start all stimulators");
        }

        /// <summary>
        /// Turns one sideband packet into event output. The first-data notice goes out with the
        /// packet's end time, then the detector runs and may send events through
        /// HandleDigitalEventToolEvtDetect, and the progress notice with the same end time comes
        /// last. Nothing is sent when no input stream is connected or acquisition is canceled.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            StreamSettings inStreamSettings = ReferenceToAnalogOutStreamSettings();
            if (null == inStreamSettings) return;
            if (IsDataAcquisitionCanceled) return;
            DataPacketEventArgs packetArgs = (DataPacketEventArgs)dataArgs;
            Ports.GetDataOutPort(EnStreamType.Event).SendEvtFirstData(new ProgressEventArgs(packetArgs.DataPacket.To, _streamsettings_Out_Event.StreamID));
            // The detector takes unsigned samples, so each chunk is copied with its ID, timestamp
            // and last flag and its int samples cast to uint. Under the default unchecked
            // conversion the 32-bit pattern is kept, so -1 becomes 0xFFFFFFFF and the four low
            // bits are unchanged.
            Branelor.DataStream.RawDataPacket<uint> packet = new Branelor.DataStream.RawDataPacket<uint>(packetArgs.DataPacket.From, packetArgs.DataPacket.To, new Dictionary<int, Branelor.DataStream.DataChunk<uint>>());
            foreach (KeyValuePair<int, Branelor.DataStream.DataChunk<int>> pair in packetArgs.DataPacket.Data)
            {
                Branelor.DataStream.DataChunk<uint> newchunk = new Branelor.DataStream.DataChunk<uint>(pair.Value.ID, pair.Value.TimeStamp, pair.Value.Last, Array.ConvertAll(pair.Value.Data, x => (uint)x));
                packet.Data.Add(pair.Key, newchunk);
            }
            _digitalEventTool.Work(packet);
            Ports.GetDataOutPort(EnStreamType.Event).SendEvtProgress(new ProgressEventArgs(packetArgs.DataPacket.To, _streamsettings_Out_Event.StreamID));
        }
        /// <summary>
        /// Rebuilds the detector definitions for every channel of the input stream, in ascending
        /// channel ID order. Each channel gets eight definitions with consecutive event IDs counted
        /// from 1: a rising and then a falling edge on bit 0, bit 1, bit 2 and bit 3, with all
        /// other bits set to Ignore. Example: channels 7 and 3 give IDs 1 to 8 on channel 3 and 9
        /// to 16 on channel 7.
        /// </summary>
        private void Setup_DET(Branelor.MeaConfigurations.MeaLayout layout, Branelor.DataStream.InfoStreamAnalog infoStreamAnalog)
        {
            _digitalEventTool.Settings.SetInputStream(infoStreamAnalog);
            _digitalEventTool.Settings.SetOutputStreamDataSubType(Branelor.DataStream.enEventSubType.UserEvent);
            int eventid = 0;
            _digitalEventTool.Settings.ClearEventDefinitions();
            // Definitions and labels are cleared together, so IDs restart at 1 and the label Adds
            // below never meet an old key.
            _detectedEventLabels.Clear();

            List<int> ids = new List<int>(infoStreamAnalog.Entities.GetIDs());
            ids.Sort();
            foreach (int id in ids)
            {
                Branelor.DataStream.InfoChannel analogchannel = infoStreamAnalog.Entities.GetItem(id);
                string preLabel = "";
                // With a multi-linear layout, each label starts with the serial for the channel's
                // hardware ID and a space; otherwise it starts with "STG".
                if (null != layout.GetMultiLinearLayoutInfo())
                {
                    preLabel = layout.GetMultiLinearLayoutInfo().GetSerialNumberForHwID(analogchannel.ID) + " ";
                }

                // stimNr only changes label text: bits 0 and 1 are labelled "STG 1" and bits 2 and
                // 3 "STG 2".
                int stimNr = 1;
                EventDefinition newdefinition = new EventDefinition();
                newdefinition.EventID = ++eventid;
                newdefinition.DigitalChannelID = analogchannel.ID;
                newdefinition.Label = preLabel + "STG " + stimNr + " Single Pulse Start";
                newdefinition.CombineMode = enCombineMode.OR;
                // Four states, all Ignore except the one watched bit set just below.
                newdefinition.BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 4));
                newdefinition.BitStates[0] = enBitState.RisingEdge;
                _digitalEventTool.Settings.SetEventDefinition(newdefinition);
                _detectedEventLabels.Add(eventid, newdefinition.Label);

                EventDefinition newdefinition1 = new EventDefinition();
                newdefinition1.EventID = ++eventid;
                newdefinition1.DigitalChannelID = analogchannel.ID;
                newdefinition1.Label = preLabel + "STG " + stimNr + " Single Pulse Stop";
                newdefinition1.CombineMode = enCombineMode.OR;
                newdefinition1.BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 4));
                newdefinition1.BitStates[0] = enBitState.FallingEdge;
                _digitalEventTool.Settings.SetEventDefinition(newdefinition1);
                _detectedEventLabels.Add(eventid, newdefinition1.Label);

                EventDefinition newdefinition2 = new EventDefinition();
                newdefinition2.EventID = ++eventid;
                newdefinition2.DigitalChannelID = analogchannel.ID;
                newdefinition2.Label = preLabel + "STG " + stimNr + " Stimulation Start";
                newdefinition2.CombineMode = enCombineMode.OR;
                newdefinition2.BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 4));
                newdefinition2.BitStates[1] = enBitState.RisingEdge;
                _digitalEventTool.Settings.SetEventDefinition(newdefinition2);
                _detectedEventLabels.Add(eventid, newdefinition2.Label);

                EventDefinition newdefinition3 = new EventDefinition();
                newdefinition3.EventID = ++eventid;
                newdefinition3.DigitalChannelID = analogchannel.ID;
                newdefinition3.Label = preLabel + "STG " + stimNr + " Stimulation Stop";
                newdefinition3.CombineMode = enCombineMode.OR;
                newdefinition3.BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 4));
                newdefinition3.BitStates[1] = enBitState.FallingEdge;
                _digitalEventTool.Settings.SetEventDefinition(newdefinition3);
                _detectedEventLabels.Add(eventid, newdefinition3.Label);

                stimNr = 2;
                EventDefinition newdefinition4 = new EventDefinition();
                newdefinition4.EventID = ++eventid;
                newdefinition4.DigitalChannelID = analogchannel.ID;
                newdefinition4.Label = preLabel + "STG " + stimNr + " Single Pulse Start";
                newdefinition4.CombineMode = enCombineMode.OR;
                newdefinition4.BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 4));
                newdefinition4.BitStates[2] = enBitState.RisingEdge;
                _digitalEventTool.Settings.SetEventDefinition(newdefinition4);
                _detectedEventLabels.Add(eventid, newdefinition4.Label);

                EventDefinition newdefinition5 = new EventDefinition();
                newdefinition5.EventID = ++eventid;
                newdefinition5.DigitalChannelID = analogchannel.ID;
                newdefinition5.Label = preLabel + "STG " + stimNr + " Single Pulse Stop";
                newdefinition5.CombineMode = enCombineMode.OR;
                newdefinition5.BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 4));
                newdefinition5.BitStates[2] = enBitState.FallingEdge;
                _digitalEventTool.Settings.SetEventDefinition(newdefinition5);
                _detectedEventLabels.Add(eventid, newdefinition5.Label);

                EventDefinition newdefinition6 = new EventDefinition();
                newdefinition6.EventID = ++eventid;
                newdefinition6.DigitalChannelID = analogchannel.ID;
                newdefinition6.Label = preLabel + "STG " + stimNr + " Stimulation Start";
                newdefinition6.CombineMode = enCombineMode.OR;
                newdefinition6.BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 4));
                newdefinition6.BitStates[3] = enBitState.RisingEdge;
                _digitalEventTool.Settings.SetEventDefinition(newdefinition6);
                _detectedEventLabels.Add(eventid, newdefinition6.Label);

                EventDefinition newdefinition7 = new EventDefinition();
                newdefinition7.EventID = ++eventid;
                newdefinition7.DigitalChannelID = analogchannel.ID;
                newdefinition7.Label = preLabel + "STG " + stimNr + " Stimulation Stop";
                newdefinition7.CombineMode = enCombineMode.OR;
                newdefinition7.BitStates = new List<enBitState>(Enumerable.Repeat(enBitState.Ignore, 4));
                newdefinition7.BitStates[3] = enBitState.FallingEdge;
                _digitalEventTool.Settings.SetEventDefinition(newdefinition7);
                _detectedEventLabels.Add(eventid, newdefinition7.Label);
            }
        }

        /// <summary>
        /// Forwards one detection to the event out-port twice, as an event timestamp and as a
        /// trigger timestamp, both on the output stream's ID; the detector's info values are cast
        /// to int for the output event.
        /// </summary>
        private void HandleDigitalEventToolEvtDetect(DigitalEventTool.DetectEventArgs obj)
        {
            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Event);
            Branelor.DataStream.DataEvent<int> newDataEvent = new Branelor.DataStream.DataEvent<int>(obj.DataEvent.EventID, obj.DataEvent.TimeStamp, obj.DataEvent.Duration, obj.DataEvent.Last, Array.ConvertAll(obj.DataEvent.Info, x => (int)x));
            EventTimestampsEventArgs sendtimestamps = new EventTimestampsEventArgs(_streamsettings_Out_Event.StreamID, newDataEvent);
            outPort.SendEvtNewEventTimestamps(sendtimestamps);
            TriggerTimestampsEventArgs sendtriggertimestamps = new TriggerTimestampsEventArgs(_streamsettings_Out_Event.StreamID, newDataEvent);
            outPort.SendEvtNewTriggerTimestamps(sendtriggertimestamps);
        }

        /// <summary>
        /// Returns null for a serial not in the current list, including one that SetW2100StgInfos
        /// has dropped.
        /// </summary>
        public Device.StimulatorW2100.HeadstageState GetHeadstageState(string headStageSerial)
        {
            if (_headstageStates.ContainsKey(headStageSerial)) return _headstageStates[headStageSerial];
            return null;
        }
        #endregion

        #region StreamSettings Handling

        /// <summary>
        /// Reacts to changes on the sideband input. On connect, the channel map, out-port settings,
        /// detector definitions and output info stream are rebuilt in that order, since
        /// SetOutStreamSettings reads the definitions Setup_DET creates. On disconnect only the
        /// out-port's channel map and layout are cleared. notifyOutPort is set to true for every
        /// action.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs streamSettingsChangedEventArgs, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID devID)
        {
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.Connected:
                    CheckChannelStateMapHasChanged(streamSettingsChangedEventArgs);
                    SetSampledDataStreamSettings(streamSettingsChangedEventArgs);
                    Setup_DET(streamSettingsChangedEventArgs.StreamSettings.MeaLayout, (Branelor.DataStream.InfoStreamAnalog)streamSettingsChangedEventArgs.StreamSettings.InfoStream);
                    SetOutStreamSettings();
                    break;
                case EnStreamSettingsChangedAction.Disconnected:
                    DataOutPort disconnectedOutPort = Ports.GetDataOutPort(EnStreamType.Event);
                    disconnectedOutPort.OutPortStreamSettings.ChannelStateMap = null;
                    disconnectedOutPort.OutPortStreamSettings.MeaLayout = null;
                    break;

                case EnStreamSettingsChangedAction.SinglePortChange:
                case EnStreamSettingsChangedAction.SelectedAdcBitDepthChange:
                case EnStreamSettingsChangedAction.ConversionFactorChange:
                case EnStreamSettingsChangedAction.DigitalAnalogConversionFactorChange:

                    // For these changes the stored input stream is refreshed first, then the same
                    // rebuild runs, and the out-port sends the change onward itself with the same
                    // action.
                    SetInStream(streamSettingsChangedEventArgs);
                    SetSampledDataStreamSettings(streamSettingsChangedEventArgs);
                    Setup_DET(streamSettingsChangedEventArgs.StreamSettings.MeaLayout, (Branelor.DataStream.InfoStreamAnalog)streamSettingsChangedEventArgs.StreamSettings.InfoStream);
                    SetOutStreamSettings();
                    DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Event);
                    StreamSettingsChangedEventArgs outSettingsChangedEventArgs = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, changedAction);
                    outSettingsChangedEventArgs.SourcePort.SendEvtStreamSettingsChanged(outSettingsChangedEventArgs);
                    break;
                case EnStreamSettingsChangedAction.SelectedArrayIndexChanged:
                    break;
                case EnStreamSettingsChangedAction.ChannelStateMappingChanged:
                    break;
                case EnStreamSettingsChangedAction.ADCSamplingRateChanged:
                    break;
                case EnStreamSettingsChangedAction.AdcBitDepthCapabilitiesChanged:
                    break;
                case EnStreamSettingsChangedAction.ADCSamplingRateCapabilitiesChanged:
                    break;
                case EnStreamSettingsChangedAction.ChannelSelectedStateChanged:
                    break;
                case EnStreamSettingsChangedAction.FilteringChanged:
                    break;
                case EnStreamSettingsChangedAction.UserDefinedNameChanged:
                    break;
                case EnStreamSettingsChangedAction.StorageRateChanged:
                    break;
                case EnStreamSettingsChangedAction.EvaluationRateChanged:
                    break;
                case EnStreamSettingsChangedAction.HighPassFilterChanged:
                    break;
                case EnStreamSettingsChangedAction.LowPassFilterChanged:
                    break;
                case EnStreamSettingsChangedAction.AnalogFilterChanged:
                    break;
                default:
                    break;
            }

            notifyOutPort = true;
        }

        /// <summary>
        /// Updates the stored input stream whose GUID matches the changed one. A null incoming map
        /// clears the stored map; otherwise the stored map is first copied from the incoming one
        /// when absent, then merged with the incoming selection. Needs at least one matching stream
        /// on the sideband in-port.
        /// </summary>
        private void CheckChannelStateMapHasChanged(StreamSettingsChangedEventArgs args)
        {
            var currentInStreams =
                (Ports.GetDataInPort(EnStreamType.DigitalAux4Mc, EnStreamSpecificType.SidebandStimulus))
                .InPortStreamSettings.FindAll(p => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            if (null == args.StreamSettings.ChannelStateMap)
            {
                currentInStreams[0].ChannelStateMap = null;
            }
            else
            {
                if (null == currentInStreams[0].ChannelStateMap)
                {
                    currentInStreams[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                }
                currentInStreams[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
            }
        }

        /// <summary>
        /// Copies the input's channel map (as a copy, or null), layout and selected array index
        /// onto the event out-port. The incoming settings must be SampledDataStreamSettings.
        /// </summary>
        private void SetSampledDataStreamSettings(StreamSettingsChangedEventArgs args)
        {
            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Event);
            if (null != args.StreamSettings.ChannelStateMap)
            {
                outPort.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
            }
            else
            {
                outPort.OutPortStreamSettings.ChannelStateMap = null;
            }
            outPort.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;
            SampledDataStreamSettings sampledDatastreamSettings = args.StreamSettings as SampledDataStreamSettings;
            outPort.OutPortStreamSettings.SelectedArrayIndex = sampledDatastreamSettings.SelectedArrayIndex;
        }

        /// <summary>
        /// Creates the info stream for the event stream.
        /// </summary>
        private void SetOutStreamSettings()
        {
            // Reads the first sideband input stream, so one must be connected. Each detector
            // definition becomes an info event with the same ID and label, whose source channel
            // and group come from the input channel carrying the definition's channel ID; two
            // input channels with eight definitions each yield sixteen info events.
            SampledDataStreamSettings sampledDatastreamSettings = ReferenceToAnalogOutStreamSettings() as SampledDataStreamSettings;

            ((Branelor.DataStream.InfoStreamEvent)_streamsettings_Out_Event.InfoStream).Entities.Clear();
            ExtractInfos(_streamsettings_Out_Event);
            _streamsettings_Out_Event.InfoStream.Stream = _streamsettings_Out_Event.StreamID.Guid;
            _streamsettings_Out_Event.InfoStream.SourceStream = sampledDatastreamSettings.StreamID.Guid;
            _streamsettings_Out_Event.InfoStream.StreamType = Branelor.DataStream.enStreamType.Event;

            ((Branelor.DataStream.InfoStreamEvent)_streamsettings_Out_Event.InfoStream).DataSubType = Branelor.DataStream.enEventSubType.UserEvent;
            foreach (EventDefinition eventDefinition in _digitalEventTool.Settings.GetEventDefinitions().Values)
            {
                Branelor.DataStream.InfoChannel intInfoChannel = new Branelor.DataStream.InfoChannel();
                foreach (Branelor.DataStream.InfoChannel analogInfoChannel in ((Branelor.DataStream.InfoStreamAnalog)sampledDatastreamSettings.InfoStream).Entities.GetItems().Values)
                {
                    if (analogInfoChannel.ID == eventDefinition.DigitalChannelID)
                    {
                        intInfoChannel.Copy(analogInfoChannel);
                        break;
                    }
                }
                Branelor.DataStream.InfoEvent infoEventNew = new Branelor.DataStream.InfoEvent()
                {
                    ID = eventDefinition.EventID,
                    Label = eventDefinition.Label
                };
                infoEventNew.SourceChannels[intInfoChannel.ID] = intInfoChannel;
                infoEventNew.GroupID = intInfoChannel.GroupID;
                infoEventNew.RawDataType = Branelor.DataStream.enRawDataType.Int;
                ((Branelor.DataStream.InfoStreamEvent)_streamsettings_Out_Event.InfoStream).Entities.Add(infoEventNew);
            }
        }


        /// <summary>
        /// Returns the first stream on the sideband input port, or null when none is connected;
        /// DoContinuousWork uses that null to skip packets.
        /// </summary>
        private StreamSettings ReferenceToAnalogOutStreamSettings()
        {
            StreamSettings settings = null;
            DataInPort inputPort = Ports.GetDataInPort(EnStreamType.DigitalAux4Mc, EnStreamSpecificType.SidebandStimulus);
            if (inputPort.InPortStreamSettings.Count > 0)
            {
                settings = inputPort.InPortStreamSettings[0];
            }
            return settings;
        }

        /// <summary>
        /// Builds the info stream label from the instrument label, an optional user name wrapped in
        /// semicolons and the stream name. Example: label L, user name Main and stream "W2100 STG
        /// Events" give "L;Main; W2100 STG Events"; without a user name the result is "L W2100 STG
        /// Events".
        /// </summary>
        private void ExtractInfos(StreamSettings streamSettings)
        {
            string additionalLabelParts = string.Empty;

            if (string.IsNullOrEmpty(UserDefinedInstrumentName) == false)
            {
                additionalLabelParts += ";" + UserDefinedInstrumentName + ";";

            }

            string label = ID.GetLabel() + additionalLabelParts + " " + streamSettings.StreamID.Name;
            streamSettings.InfoStream.Label = label;
        }

        /// <summary>
        /// Copies the unit handler, selected array index and a copy of the info stream from the
        /// changed settings onto the stored sideband stream with the same GUID, so later reads of
        /// the in-port see the new values. A matching stream must exist, and both settings must be
        /// SampledDataStreamSettings.
        /// </summary>
        private void SetInStream(StreamSettingsChangedEventArgs args)
        {
            DataInPort inputPort = Ports.GetDataInPort(EnStreamType.DigitalAux4Mc, EnStreamSpecificType.SidebandStimulus);
            List<StreamSettings> currentInStreams =
                inputPort.InPortStreamSettings.FindAll(p => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

            // pass all parameters to the SampledDataStreamSettings of the sideband DataInPort
            SampledDataStreamSettings sideBandSettings = currentInStreams[0] as SampledDataStreamSettings;
            sideBandSettings.PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            currentInStreams[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            currentInStreams[0].InfoStream = args.StreamSettings.InfoStream.Copy();
        }
        #endregion
        #region Handle User Defined Name
        /// <summary>
        /// Relabels the output info stream and tells downstream listeners through the out-port;
        /// without an out-port the label still changes but nothing is sent.
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            _viewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
            ExtractInfos(_streamsettings_Out_Event);

            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Event);
            if (outPort == null) return;
            // indicate that the stream settings property has changed
            StreamSettingsChangedEventArgs outSettingsChangedEventArgs = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.UserDefinedNameChanged);
            outPort.SendEvtStreamSettingsChanged(outSettingsChangedEventArgs);

        }

        #endregion

        #region GUI logic
        /// <summary>
        /// Selected the current timeslot in the W2100 stimulator device.
        /// </summary>
        /// <param name="w2100TimeSlotNr"> The W2100 time slot number.</param>
        public void SelectW2100HeadStage(int w2100TimeSlotNr)
        {
            // Does nothing before Initialize.
            if (null != _stg) _stg.SelectHeadstage(w2100TimeSlotNr);
        }

        /// <summary>
        /// Gets the current timeslot from the W2100 stimulator device.
        /// </summary>
        /// <returns>The current timeslot.</returns>
        public int GetSelectedHeadStageTimeSlot()
        {
            // Callers pass this value back to SelectW2100HeadStage to restore the selection; -1
            // comes only with no device object, and then that select does nothing too.
            if (null != _stg) return _stg.GetSelectedHeadstageTimeSlot();
            return -1;
        }

        /// <summary>
        /// Downloads Triggerconfiguration of stimuli of the selected W2100 stimulator.
        /// </summary>
        /// <param name="selectedStgInfo">The selected W2100StgInfo.</param>
        public void DownloadTriggerConfig(W2100StgInfo selectedStgInfo)
        {
            if (null != _stg)
            {
                // For each channel, the stored start and stop triggers are sent only if that
                // channel is marked for download. Otherwise both are reset to Manual, which sets no
                // trigger source, with bit 0 and falling edge, so no trigger is left on the device
                // from an earlier setup.
                switch (selectedStgInfo.StimulationType)
                {
                    case EnW2100StimulationType.None:
                        break;
                    case EnW2100StimulationType.Opto:
                        // The serial must have come through SetW2100StgInfos, otherwise the
                        // dictionary lookup throws KeyNotFoundException.
                        OptoStimulatorProperty optoStimulatorProperty = OptoStimulatorProperties[selectedStgInfo.SerialNumber];
                        List<Trigger> channelStartTrigger = optoStimulatorProperty.StartTrigger;
                        List<Trigger> channelStopTrigger = optoStimulatorProperty.StopTrigger;
                        if (optoStimulatorProperty.DownloadChannel1)
                        {
                            _stg.SetStartTrigger(0, channelStartTrigger[0].TriggerType, channelStartTrigger[0].DigInBit,
                                channelStartTrigger[0].TriggerEdge);
                            _stg.SetStopTrigger(0, channelStopTrigger[0].TriggerType, channelStopTrigger[0].DigInBit,
                                channelStopTrigger[0].TriggerEdge);
                        }
                        else
                        {
                            _stg.SetStartTrigger(0, Device.StimulatorW2100.enTrigger.Manual, 0,
                                Device.StimulatorW2100.enEdge.Falling);
                            _stg.SetStopTrigger(0, Device.StimulatorW2100.enTrigger.Manual, 0,
                                Device.StimulatorW2100.enEdge.Falling);
                        }
                        if (optoStimulatorProperty.DownloadChannel2)
                        {
                            _stg.SetStartTrigger(1, channelStartTrigger[1].TriggerType, channelStartTrigger[1].DigInBit,
                                channelStartTrigger[1].TriggerEdge);
                            _stg.SetStopTrigger(1, channelStopTrigger[1].TriggerType, channelStopTrigger[1].DigInBit,
                                channelStopTrigger[1].TriggerEdge);
                        }
                        else
                        {
                            _stg.SetStartTrigger(1, Device.StimulatorW2100.enTrigger.Manual, 0,
                                Device.StimulatorW2100.enEdge.Falling);
                            _stg.SetStopTrigger(1, Device.StimulatorW2100.enTrigger.Manual, 0,
                                Device.StimulatorW2100.enEdge.Falling);
                        }
                        break;
                    case EnW2100StimulationType.Neuro:
                        NeuroStimulatorProperty neuroStimulatorProperty = NeuroStimulatorProperties[selectedStgInfo.SerialNumber];
                        List<Trigger> channelStartTriggerNeuro = neuroStimulatorProperty.StartTrigger;
                        List<Trigger> channelStopTriggerNeuro = neuroStimulatorProperty.StopTrigger;
                        if (neuroStimulatorProperty.DownloadChannel1)
                        {
                            _stg.SetStartTrigger(0, channelStartTriggerNeuro[0].TriggerType, channelStartTriggerNeuro[0].DigInBit,
                                channelStartTriggerNeuro[0].TriggerEdge);
                            _stg.SetStopTrigger(0, channelStopTriggerNeuro[0].TriggerType, channelStopTriggerNeuro[0].DigInBit,
                                channelStopTriggerNeuro[0].TriggerEdge);
                        }
                        else
                        {
                            _stg.SetStartTrigger(0, Device.StimulatorW2100.enTrigger.Manual, 0,
                                Device.StimulatorW2100.enEdge.Falling);
                            _stg.SetStopTrigger(0, Device.StimulatorW2100.enTrigger.Manual, 0,
                                Device.StimulatorW2100.enEdge.Falling);
                        }
                        if (neuroStimulatorProperty.DownloadChannel2)
                        {
                            _stg.SetStartTrigger(1, channelStartTriggerNeuro[1].TriggerType, channelStartTriggerNeuro[1].DigInBit,
                                channelStartTriggerNeuro[1].TriggerEdge);
                            _stg.SetStopTrigger(1, channelStopTriggerNeuro[1].TriggerType, channelStopTriggerNeuro[1].DigInBit,
                                channelStopTriggerNeuro[1].TriggerEdge);
                        }
                        else
                        {
                            _stg.SetStartTrigger(1, Device.StimulatorW2100.enTrigger.Manual, 0,
                                Device.StimulatorW2100.enEdge.Falling);
                            _stg.SetStopTrigger(1, Device.StimulatorW2100.enTrigger.Manual, 0,
                                Device.StimulatorW2100.enEdge.Falling);
                        }
                        break;
                    case EnW2100StimulationType.Audio:
                        break;
                }
            }
        }

        /// <summary>
        /// Downloads the current selected stimulus either of Opto or Neuro type, depending on the selected device.
        /// </summary>
        /// <returns>True if everything worked fine</returns>
        public ResultTuple DownloadStimulus(bool fromSleepMode)
        {
            // Builds the waveform for each marked channel of the headstage selected in the view
            // model and downloads it to the device's selected slot. The array is replaced on each
            // call, so a channel not marked stays null and holds no data from an earlier call.
            ResultTuple result = ResultTuple.CreateOkTuple();
            if (null != _stg)
            {
                _stg.StimulusData = new Tuple<List<long>, List<int>>[2];
                switch (_viewModel.SelectedStgInfo.StimulationType)
                {
                    case EnW2100StimulationType.Opto:
                        OptoStimulatorProperty optoStimulatorProperty =
                            OptoStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber];
                        if (optoStimulatorProperty.DownloadChannel1)
                        {
                            _stg.StimulusData[0] = optoStimulatorProperty.GenerateStimulus(0);
                        }
                        if (optoStimulatorProperty.DownloadChannel2)
                        {
                            _stg.StimulusData[1] = optoStimulatorProperty.GenerateStimulus(1);
                        }
                        DeviceResult res = _stg.Download(_viewModel.ContMode, Device.StimulatorW2100.EnStgDestination.Opto);
                        if (!res.IsOK())
                        {
                            result = ResultTuple.CreateFailTuple(res.Message);
                        }
                        break;
                    case EnW2100StimulationType.Neuro:
                        NeuroStimulatorProperty neuroStimulatorProperty =
                            NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber];
                        // Tab 0 sends the stimulus waveforms and tab 1 an IoCurve for each marked
                        // channel. Any other index records a failure, but the download and both
                        // events still run, and a later download failure replaces that message.
                        if (_viewModel.CurrentNeuroStimulatorTabIndex == 0)
                        {
                            if (neuroStimulatorProperty.DownloadChannel1)
                            {
                                _stg.StimulusData[0] = neuroStimulatorProperty.GenerateStimulus(0);
                            }
                            if (neuroStimulatorProperty.DownloadChannel2)
                            {
                                _stg.StimulusData[1] = neuroStimulatorProperty.GenerateStimulus(1);
                            }
                        }
                        else if (_viewModel.CurrentNeuroStimulatorTabIndex == 1)
                        {
                            IoCurveProperty ioCurveProperty =
                                IoCurveProperties[_viewModel.SelectedStgInfo.SerialNumber];
                            if (neuroStimulatorProperty.DownloadChannel1)
                            {
                                _stg.StimulusData[0] = ioCurveProperty.GenerateIoCurve();
                            }
                            if (neuroStimulatorProperty.DownloadChannel2)
                            {
                                _stg.StimulusData[1] = ioCurveProperty.GenerateIoCurve();
                            }
                        }
                        else
                        {
                            result = ResultTuple.CreateFailTuple("wrong stimulator type tab index");
                        }
                        // The neuro download sits between the before and after events, and the
                        // sleep-mode flag is passed through unchanged.
                        OnEvtBeforeStimulusDownload(new StimulusDownloadEventArgs(fromSleepMode));
                        DeviceResult res2 = _stg.Download(_viewModel.ContMode, Device.StimulatorW2100.EnStgDestination.Neuro);
                        if (!res2.IsOK())
                        {
                            result = ResultTuple.CreateFailTuple(res2.Message);
                        }
                        OnEvtAfterStimulusDownload(new StimulusDownloadEventArgs(fromSleepMode));
                        break;
                }
            }
            else
            {
                result = ResultTuple.CreateFailTuple("W2100Stimulator is not initialized.");
            }
            // The serial of the selected slot is recorded as started whatever the result. With no
            // device object the slot is -1, so nothing is recorded unless a listed headstage uses
            // slot -1.
            int timeSlotNumber = GetSelectedHeadStageTimeSlot();
            if (_headstageTimeSlotNumbers.ContainsValue(timeSlotNumber) && !_startedW2100HeadStages.Contains(_headstageTimeSlotNumbers[timeSlotNumber]))
            {
                _startedW2100HeadStages.Add(_headstageTimeSlotNumbers[timeSlotNumber]);
            }
            return result;
        }
        /// <summary>
        /// Starts the download stimulus
        /// </summary>
        /// <returns>True if everything worked fine</returns>
        public ResultTuple Start(W2100StgInfo selectedStgInfo)
        {
            // Starts the manual-start channels of the given info on the device's currently
            // selected slot, then records that slot's serial, so callers select the slot first.
            // The result is a failure when the slot is not in the map or its serial is already
            // recorded, even though the start command has been sent.
            if (null == _stg)
            {
                return ResultTuple.CreateFailTuple("Could not start W2100 STG, no STG object");
            }
            _stg.Start(StimuliSelection(selectedStgInfo));
            int timeSlotNumber = GetSelectedHeadStageTimeSlot();
            if (_headstageTimeSlotNumbers.ContainsValue(timeSlotNumber) && !_manuallyStartedW2100HeadStages.Contains(_headstageTimeSlotNumbers[timeSlotNumber]))
            {
                _manuallyStartedW2100HeadStages.Add(_headstageTimeSlotNumbers[timeSlotNumber]);
                return ResultTuple.CreateOkTuple();
            }
            return ResultTuple.CreateFailTuple("Could not start W2100 STG, wrong timeslot");
        }

        /// <summary>
        /// Builds the start mask: 1 for channel 1 and 2 for channel 2, each only when the channel
        /// is marked for download and starts manually. Example: both channels give 3, only channel
        /// 2 gives 2, neither gives 0; None and Audio give 0.
        /// </summary>
        private int StimuliSelection(W2100StgInfo selectedStgInfo)
        {
            int selection = 0;
            switch (selectedStgInfo.StimulationType)
            {
                case EnW2100StimulationType.Opto:
                    OptoStimulatorProperty optoStimulatorProperty = OptoStimulatorProperties[selectedStgInfo.SerialNumber];
                    if ((optoStimulatorProperty.StartTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual) && optoStimulatorProperty.DownloadChannel1)
                    {
                        selection += 1;
                    }
                    if ((optoStimulatorProperty.StartTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual) && optoStimulatorProperty.DownloadChannel2)
                    {
                        selection += 2;
                    }
                    break;
                case EnW2100StimulationType.Neuro:
                    NeuroStimulatorProperty neuroStimulatorProperty = NeuroStimulatorProperties[selectedStgInfo.SerialNumber];
                    if ((neuroStimulatorProperty.StartTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual) && neuroStimulatorProperty.DownloadChannel1)
                    {
                        selection += 1;
                    }
                    if ((neuroStimulatorProperty.StartTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual) && neuroStimulatorProperty.DownloadChannel2)
                    {
                        selection += 2;
                    }
                    break;
                case EnW2100StimulationType.Audio:
                    break;
            }
            return selection;
        }

        /// <summary>
        /// Sends the stop stimulus command
        /// </summary>
        /// <returns>True if everything worked fine</returns>
        public ResultTuple Stop()
        {
            return StopHeadstage(_viewModel.SelectedStgInfo);
        }

        /// <summary>
        /// Always reports success; the manual-start record is dropped only when the selected slot's
        /// serial is in it.
        /// </summary>
        private ResultTuple StopHeadstage(W2100StgInfo stgInfo)
        {
            if (null != _stg)
            {
                // The stop mask comes from the given info, not from the headstage currently
                // selected on the device.
                _stg.Stop(StimulusSelection(stgInfo));
                int timeSlotNumber = GetSelectedHeadStageTimeSlot();

                if (_headstageTimeSlotNumbers.ContainsValue(timeSlotNumber) && _manuallyStartedW2100HeadStages.Contains(_headstageTimeSlotNumbers[timeSlotNumber]))
                {
                    _manuallyStartedW2100HeadStages.Remove(_headstageTimeSlotNumbers[timeSlotNumber]);
                }
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Builds the stop mask like StimuliSelection but from StopTrigger alone, without the
        /// download marks. Example: a manual stop on channel 1 and a non-manual stop on channel 2
        /// give 1.
        /// </summary>
        private int StimulusSelection(W2100StgInfo selectedStgInfo)
        {
            int selection = 0;
            switch (selectedStgInfo.StimulationType)
            {
                case EnW2100StimulationType.Opto:
                    OptoStimulatorProperty optoStimulatorProperty = OptoStimulatorProperties[selectedStgInfo.SerialNumber];
                    if (optoStimulatorProperty.StopTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual)
                    {
                        selection += 1;
                    }
                    if (optoStimulatorProperty.StopTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual)
                    {
                        selection += 2;
                    }
                    break;
                case EnW2100StimulationType.Neuro:
                    NeuroStimulatorProperty neuroStimulatorProperty = NeuroStimulatorProperties[selectedStgInfo.SerialNumber];
                    if (neuroStimulatorProperty.StopTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual)
                    {
                        selection += 1;
                    }
                    if (neuroStimulatorProperty.StopTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual)
                    {
                        selection += 2;
                    }
                    break;
                case EnW2100StimulationType.Audio:
                    break;
            }
            return selection;
        }
        /// <summary>
        /// Loads the stimulus from a file for the current selected stimulation type.
        /// </summary>
        public void Load()
        {
            // Replaces the selected headstage's settings with a file the user picks; the selected
            // headstage's type decides the file kind and the serializer.
            switch (_viewModel.SelectedStgInfo.StimulationType)
            {
                case EnW2100StimulationType.Opto:
                    OpenFileDialog openFileDialogOpto = new OpenFileDialog
                    {
                        DefaultExt = ".osf",
                        Filter = "OptoStimulatorFile (.osf)|*.osf",
                        InitialDirectory = _path

                    };
                    bool? resultOpto = openFileDialogOpto.ShowDialog();
                    if (resultOpto == true)
                    {
                        _path = Path.GetDirectoryName(openFileDialogOpto.FileName);
                        YAXSerializer ser = new YAXSerializer(typeof(OptoStimulatorProperty));
                        // Any exception while opening or reading the file is caught and dropped,
                        // so a bad file shows no message.
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(openFileDialogOpto.FileName))
                            {
                                object obj = ser.Deserialize(reader);
                                if (obj != null)
                                {
                                    OptoStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber] = (OptoStimulatorProperty)obj;
                                    _viewModel.OptoStimulatorProperty = OptoStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber];

                                    // InitTriggerLists runs when the file has no start triggers,
                                    // because the start and stop checks index StartTrigger[0] and
                                    // [1].
                                    if (OptoStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].StartTrigger == null)
                                    {
                                        OptoStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].InitTriggerLists();
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                break;
                case EnW2100StimulationType.Neuro:
                    OpenFileDialog openFileDialogNeuro = new OpenFileDialog
                    {
                        DefaultExt = ".nsf",
                        Filter = "NeuroStimulatorFile (.nsf)|*.nsf",
                        InitialDirectory = _path

                    };
                    bool? resultNeuro = openFileDialogNeuro.ShowDialog();
                    if (resultNeuro == true)
                    {
                        YAXSerializer ser = new YAXSerializer(typeof(NeuroStimulatorProperty));
                        try
                        {
                            using (XmlReader reader = XmlReader.Create(openFileDialogNeuro.FileName))
                            {
                                object obj = ser.Deserialize(reader);
                                if (obj != null)
                                {
                                    // Range and resolution values reported for this headstage are
                                    // kept over those in the file, so a file saved from another
                                    // headstage still uses this headstage's limits.
                                    int currentRange = NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].CurrentRangeInNanoAmp;
                                    int currentResolution = NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].CurrentResolutionInNanoAmp;
                                    int voltageRange = NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].VoltageRangeInMicroVolt;
                                    int voltageResolution = NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].VoltageResolutionInMicroVolt;
                                    int timeResolution = NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].TimeResolutionInNanoSeconds;
                                    NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber] =
                                    (NeuroStimulatorProperty)obj;
                                    NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].CurrentRangeInNanoAmp = currentRange;
                                    NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].CurrentResolutionInNanoAmp = currentResolution;
                                    NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].VoltageRangeInMicroVolt = voltageRange;
                                    NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].VoltageResolutionInMicroVolt = voltageResolution;
                                    NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].TimeResolutionInNanoSeconds = timeResolution;
                                    _viewModel.NeuroStimulatorProperty = NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber];

                                    if (NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].StartTrigger == null)
                                    {
                                        NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber].InitTriggerLists();
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes the selected headstage's opto or neuro settings to a user-chosen file with the
        /// serializer Load uses; only the opto branch moves _path to the chosen folder.
        /// </summary>
        public void Save()
        {
            switch (_viewModel.SelectedStgInfo.StimulationType)
            {
                case EnW2100StimulationType.Opto:
                    SaveFileDialog saveFileDialogOpto = new SaveFileDialog
                    {
                        DefaultExt = ".osf",
                        Filter = "OptoStimulatorFile (.osf)|*.osf",
                        InitialDirectory = _path
                    };
                    bool? resultOpto = saveFileDialogOpto.ShowDialog();
                    if (resultOpto == true)
                    {
                        _path = Path.GetDirectoryName(saveFileDialogOpto.FileName);
                        YAXSerializer ser = new YAXSerializer(typeof(OptoStimulatorProperty));
                        using (XmlWriter writer = XmlWriter.Create(saveFileDialogOpto.FileName))
                        {
                            ser.Serialize(OptoStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber], writer);
                            writer.Flush();
                        }
                    }
                    break;
                case EnW2100StimulationType.Neuro:
                    SaveFileDialog saveFileDialogNeuro = new SaveFileDialog
                    {
                        DefaultExt = ".nsf",
                        Filter = "NeuroStimulatorFile (.nsf)|*.nsf",
                        InitialDirectory = _path
                    };
                    bool? resultNeuro = saveFileDialogNeuro.ShowDialog();
                    if (resultNeuro == true)
                    {
                        YAXSerializer ser = new YAXSerializer(typeof(NeuroStimulatorProperty));
                        using (XmlWriter writer = XmlWriter.Create(saveFileDialogNeuro.FileName))
                        {
                            ser.Serialize(NeuroStimulatorProperties[_viewModel.SelectedStgInfo.SerialNumber], writer);
                            writer.Flush();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes the first child of the given settings node and parses it into a new settings
        /// object. That object is stored even when the returned result is a failure, and its
        /// user-defined name is then copied to the instrument and the view model.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            W2100StimulatorSettings w2100StimSettings;
            ResultTuple resultTuple = W2100StimulatorSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out w2100StimSettings);
            W2100StimulatorSettings = w2100StimSettings;

            UserDefinedInstrumentName = W2100StimulatorSettings.UserDefinedName;
            if (null != _viewModel)
            {
                _viewModel.UserDefinedInstrumentName = W2100StimulatorSettings.UserDefinedName;
            }
            return resultTuple;
        }

        #endregion

        #region Methods for Serialisation

        /// <summary>
        /// Writes indented XML without a declaration, holding only the W2100Stimulator element with
        /// the device ID inside.
        /// </summary>
        public override string GetInstrumentXmlString()
        {
            StringBuilder builder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true };
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                ToXmlString(writer);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Any exception while reading becomes a failed result carrying its message.
        /// </summary>
        public override ResultTuple SetDataFromXmlString(string instrumentDataString)
        {
            // deserialize stimulator data
            try
            {
                FromXmlString(instrumentDataString);
            }
            catch (Exception e)
            {
                return ResultTuple.CreateFailTuple(e.Message);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Serializes this instance to a XML string.
        /// </summary>
        /// <param name="writer">xml writer</param>
        private void ToXmlString(XmlWriter writer)
        {
            writer.WriteStartElement("W2100Stimulator");

            _devID.Write(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the device id of this stimulator from a XML string.
        /// </summary>
        /// <param name="xmlString">The XML string.</param>
        public void FromXmlString(string xmlString)
        {
            // The string is encoded as UTF-8 into a memory stream and read by the private
            // overload.
            XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xmlString)));
            FromXmlString(reader);
        }

        /// <summary>
        /// Reads the device id of this stimulator from a XmlReader.
        /// </summary>
        /// <param name="reader">A xml reader containing the stimulator data</param>
        private void FromXmlString(XmlReader reader)
        {
            // Replaces the device ID before reading, so input without a non-empty DeviceID element
            // leaves a new, unfilled ID. Each non-empty DeviceID start element is passed to
            // DeviceID.Read, and self-closing elements are skipped.
            _devID = new DeviceID();

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.IsEmptyElement)
                            break;
                        if (reader.IsStartElement())
                        {
                            switch (reader.Name)
                            {
                                case "DeviceID": // a device id (type, family, serialnumber)
                                    _devID.Read(reader);
                                    break;
                            }
                        }
                        break;
                }
            }
        }
        #endregion

        public ResultTuple SetSelectedTimeslotNr(int timeslotNumber)
        {
            // Requires Initialize first, since _stg is used directly.
            return _stg.SetSelectedTimeslotNr(timeslotNumber);
        }

        public ResultTuple DownloadStimulation(int stimulusId)
        {
            return DownloadStimulus(false);
        }

        /// <summary>
        /// Linear search of the view model list by serial; null when the serial is not listed.
        /// </summary>
        private W2100StgInfo GetW2100StgInfo(string serial)
        {
            foreach (var stgInfo in _viewModel.StgInfos)
            {
                if(stgInfo.SerialNumber == serial) return stgInfo;
            }
            return null;
        }

        /// <summary>
        /// Starts every listed headstage that has a downloaded channel with a manual start trigger:
        /// its slot is selected, its trigger setup sent and Start called. Serials that fail are
        /// joined with a comma and a space into the failure message, and the earlier selection is
        /// restored at the end.
        /// </summary>
        public ResultTuple StartAllStimulators()
        {
            List<string> failedSerials = new List<string>();
            int currentTimeSlotNumber = GetSelectedHeadStageTimeSlot();
            foreach (var stgInfo in _viewModel.StgInfos)
            {
                string serial = stgInfo.SerialNumber;
                if (!CanStimulatorBeStarted(stgInfo, serial))
                {
                    continue;
                }
                if (_headstageTimeSlotNumbers.ContainsKey(serial))
                {
                    SelectW2100HeadStage(_headstageTimeSlotNumbers[serial]);
                    DownloadTriggerConfig(GetW2100StgInfo(serial));
                    ResultTuple res = Start(GetW2100StgInfo(serial));
                    if (!res.IsOK())
                    {
                        failedSerials.Add(serial);
                    }
                }
            }
            SelectW2100HeadStage(currentTimeSlotNumber);
            if (failedSerials.Count > 0)
            {
                return ResultTuple.CreateFailTuple(String.Join(", ", failedSerials.ToArray()));
            }
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Works like StartAllStimulators but for stopping, picking headstages with a downloaded
        /// channel whose stop trigger is manual. StopHeadstage always reports success, so the
        /// result is OK whenever the loop completes.
        /// </summary>
        public ResultTuple StopStimulation()
        {
            List<string> failedSerials = new List<string>();
            int currentTimeSlotNumber = GetSelectedHeadStageTimeSlot();
            foreach (var stgInfo in _viewModel.StgInfos)
            {
                string serial = stgInfo.SerialNumber;
                if (!CanStimulatorBeStopped(stgInfo, serial))
                {
                    continue;
                }
                if (_headstageTimeSlotNumbers.ContainsKey(serial))
                {
                    SelectW2100HeadStage(_headstageTimeSlotNumbers[serial]);
                    DownloadTriggerConfig(GetW2100StgInfo(serial));
                    ResultTuple res = StopHeadstage(stgInfo);
                    if (!res.IsOK())
                    {
                        failedSerials.Add(serial);
                    }
                }
            }
            SelectW2100HeadStage(currentTimeSlotNumber);
            if (failedSerials.Count > 0)
            {
                return ResultTuple.CreateFailTuple(String.Join(", ", failedSerials.ToArray()));
            }
            return ResultTuple.CreateOkTuple();
        }

        public void HandleCloseDown()
        {}

        public void SetStimulationToolStimulatorConnected(bool connected)
        {
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as (channel 1 downloaded and manual
        /// start) or (channel 2 downloaded and manual start); other types return false.
        /// </summary>
        private bool CanStimulatorBeStarted(W2100StgInfo w2100StgInfo, string serial)
        {
            switch (w2100StgInfo.StimulationType)
            {
                case EnW2100StimulationType.Neuro:
                    return NeuroStimulatorProperties[serial].DownloadChannel1 && NeuroStimulatorProperties[serial].StartTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual ||
                    NeuroStimulatorProperties[serial].DownloadChannel2 && NeuroStimulatorProperties[serial].StartTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual;
                case EnW2100StimulationType.Opto:
                    return OptoStimulatorProperties[serial].DownloadChannel1 && OptoStimulatorProperties[serial].StartTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual ||
                    OptoStimulatorProperties[serial].DownloadChannel2 && OptoStimulatorProperties[serial].StartTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual;
            }
            return false;
        }

        /// <summary>
        /// Same test as CanStimulatorBeStarted, but with StopTrigger.
        /// </summary>
        private bool CanStimulatorBeStopped(W2100StgInfo w2100StgInfo, string serial)
        {
            switch (w2100StgInfo.StimulationType)
            {
                case EnW2100StimulationType.Neuro:
                    return NeuroStimulatorProperties[serial].DownloadChannel1 && NeuroStimulatorProperties[serial].StopTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual ||
                    NeuroStimulatorProperties[serial].DownloadChannel2 && NeuroStimulatorProperties[serial].StopTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual;
                case EnW2100StimulationType.Opto:
                    return OptoStimulatorProperties[serial].DownloadChannel1 && OptoStimulatorProperties[serial].StopTrigger[0].TriggerType == Device.StimulatorW2100.enTrigger.Manual ||
                    OptoStimulatorProperties[serial].DownloadChannel2 && OptoStimulatorProperties[serial].StopTrigger[1].TriggerType == Device.StimulatorW2100.enTrigger.Manual;
            }
            return false;
        }

        public void SetDigitalOutBitToStimulusID(List<BitInfo> bitInfos)
        {
        }

        /// <summary>
        /// Sets the folder the load and save dialogs open in.
        /// </summary>
        public void SetStimulusFilesPath(string pathToStimulusFiles)
        {
            _path = pathToStimulusFiles;
        }

        /// <summary>
        /// Raises EvtBeforeStimulusDownload when it has subscribers; virtual, so a subclass can
        /// override it.
        /// </summary>
        protected virtual void OnEvtBeforeStimulusDownload(StimulusDownloadEventArgs args)
        {
            if (_evtBeforeStimulusDownload != null) _evtBeforeStimulusDownload(args);
        }

        protected virtual void OnEvtAfterStimulusDownload(StimulusDownloadEventArgs args)
        {
            if (_evtAfterStimulusDownload != null) _evtAfterStimulusDownload(args);
        }

    }
}

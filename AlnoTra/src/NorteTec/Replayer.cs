/*
 * Replays a previously recorded measurement file as a data source for the other instruments.
 * OpenFile reads either a settings file or an .mcd file into stream settings, builds a new
 * Dispatcher for the data file and rebuilds the output ports and the display layout from the
 * recorded electrode layout. The dispatcher raises raw packets that are matched to a stream by
 * GUID and queued on ContinuousWorkItems. DoContinuousWork forwards them to the matching output
 * port and to the display view model. Initialize must run before OpenFile, LoadUI or SetDataPath,
 * because it creates the view model they use, and OpenFile must succeed before
 * StartDataAcquisition or StopDataAcquisition, because it creates the dispatcher.
 */
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Dispatcher;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using BranelorDisplayControls;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.DaqDisplay;
using WelraTra.Helper;
using GalteLio;
using GalteLio.InstrumentManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using BranelorUserControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace AlnoTra.NorteTec
{
    /// <summary>
    /// Replayer device for replaying already recorded recordings.
    /// Supported are MEAs only.
    /// </summary>
    [BranelorExtensionMetadata(
        UniqueName = "Replayer",
        Description = "Replayer for Multi Channel Experimenter data",
        DisplayName = "Replayer",
        DeviceCategory = "Replayer",
        PaletteCategory = "Data Sources",
        Guid = "37A38091-ED29-4381-8167-4ECCEF2DBE6A",
        OperationMode = "Experimenter",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        BundleName = "AlnoTra",
        Cardinality = "Single",
        Author = "Example Instruments Ltd",
        Copyright = "(c) 2014 - 2023 Example Instruments Ltd. All rights reserved.",
        Url = "http://www.instruments.example",
        IconImagePath = "Resources/ReplayerIcon.png")]
    public class Replayer : DataProcessingInstrument, IDevice, IDataAcquisition, IReplayer
    {
        #region DataMembers

        /// <summary>
        /// Electrode raw stream settings; the electrode out port is built from these. OpenFile
        /// replaces them with the stream found in the file, or null when the file holds no
        /// electrode raw stream.
        /// </summary>
        private SampledDataStreamSettings _electrodeDataOutPortStreamSettings;
        /// <summary>
        /// Auxiliary analog stream settings; no out port is added for them in the constructor, and
        /// OpenFile sets them to null.
        /// </summary>
        private SampledDataStreamSettings _auxiliaryAnalogPortStreamSettings;
        /// <summary>
        /// Digital stream settings; like the auxiliary settings, they are created without a port
        /// and cleared by OpenFile.
        /// </summary>
        private SampledDataStreamSettings _digitalDataOutPortStreamSettings;
        /// <summary>
        /// View model shared by every UI instance from LoadUI; created in Initialize, so methods
        /// that use it need Initialize to have run first.
        /// </summary>
        private ReplayerViewModel _replayerViewModel;
        /// <summary>
        /// Reads the open data file and raises data and state events; replaced on every successful
        /// OpenFile, and null until then.
        /// </summary>
        private Dispatcher _dispatcher;
        /// <summary>
        /// All stream settings and recorder metadata read from the opened file; source for the
        /// device ID, the start and stop times and the MEA layout.
        /// </summary>
        private StreamSettingsPersistent _globalStreamSettings;
        /// <summary>
        /// This flag and the next two are only passed on to the display's SetChannelLayout.
        /// </summary>
        private bool _applyDefaultValues;
        private bool _create_have_to_store_automatically_be_triggered;
        private bool _isInstrumentWindowOpen;

        /// <summary>
        /// Auxiliary sample rate used when the auxiliary stream has no physical unit handler.
        /// </summary>
        private const decimal DefaultAuxiliarySampleRate = 10000;

        #endregion

        #region events

        /// <summary>
        /// Handler should connect to the event to setup the gui with the wtp settings
        /// </summary>
        public event Action<ReplayerFileOpenedEventArgs> EvtReplayerFileOpened;

        /// <summary>
        /// Raised by FireEvtBeforeReplayFile after a file has opened and the ports have been
        /// rebuilt.
        /// </summary>
        public event Action<EventArgs> EvtReconnectInstrumentsToReplayer;

        /// <summary>
        /// Raised by FireEvtEndOfFile while OpenFile tears down the old ports, before new ones are
        /// added.
        /// </summary>
        public event Action<EventArgs> EvtDisconnectInstrumentsFromReplayer;

        /// <summary>
        /// Event is fired when replayer dispatcher has reached end of file and stops
        /// </summary>
        public event Action<EventArgs> EvtReplayerStopped;

        #endregion

        #region Properties

        /// <summary>
        /// Replayer setting (for serialization)
        /// </summary>
        public ReplayerSettings ReplayerSettings
        {
            // Settings is typed by the base class; the cast holds because the constructor and
            // SetSettingsFromXmlString only ever assign ReplayerSettings.
            get { return (ReplayerSettings)Settings; }
            private set { Settings = value; }
        }

        /// <summary>
        /// Indicates the current position within the replayed file.
        /// useful for implementing a slider to set the position of the replayer. 
        /// </summary>
        public event Action<long> EvtDataSegmentTick;

        #endregion

        #region instrument specific event handling       

        /// <summary>
        /// Raises EvtDataSegmentTick with the scaled timestamp
        /// </summary>
        private void DispatcherOnEvtDataSegmentTick(long ts)
        {
            // Integer division drops the remainder, so a timestamp of 2,500,999,999 is reported as
            // 2500.
            EvtDataSegmentTick?.Invoke(ts / 1000000);
        }

        /// <summary>
        /// Despite its name, this is called from OpenFile before the output ports are removed and
        /// raises the disconnect event.
        /// </summary>
        private void FireEvtEndOfFile()
        {
            EvtDisconnectInstrumentsFromReplayer?.Invoke(EventArgs.Empty);
        }

        /// <summary>
        /// Called last in a successful OpenFile, after EvtReplayerFileOpened.
        /// </summary>
        private void FireEvtBeforeReplayFile()
        {
            EvtReconnectInstrumentsToReplayer?.Invoke(EventArgs.Empty);
        }

        #endregion

        #region construction / initialization / deserialization

        /// <summary>
        /// Handling device shutdown
        /// </summary>
        public void HandleShutdown()
        {
        }

        /// <summary>
        /// Constructor. Specifies the port for its data streams. This device has only data out ports. 
        /// </summary>
        public Replayer()
        {
            // Settings must exist before any ReplayerSettings access, because that property is a
            // cast of Settings.
            Settings = new ReplayerSettings();

            // Only the electrode stream gets a port here; it starts with an empty unit handler and
            // info stream until a file supplies real ones.
            _electrodeDataOutPortStreamSettings = new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, "Electrode Raw Data", true)
            {
                PhysicalUnitInfoHandler = new PhysicalUnitInfoHandler(),
                InfoStream = new InfoStreamAnalog()
            };

            AddDataOutPort(_electrodeDataOutPortStreamSettings);

            // The auxiliary and digital settings are created without ports.
            _auxiliaryAnalogPortStreamSettings = new SampledDataStreamSettings(EnStreamType.AuxiliaryAnalog, EnStreamSpecificType.AuxiliaryAnalogData, "Auxiliary Analog Data", false);
            _digitalDataOutPortStreamSettings = new SampledDataStreamSettings(EnStreamType.Digital, EnStreamSpecificType.DigitalData, "Digital Data", false);
        }

        /// <summary>
        /// Initialize replayer with pass
        /// </summary>
        public ResultTuple Initialize(string dataFilePath, string pathToConfigFiles)
        {
            // Stores both paths; OpenFile combines PathToDataFiles with the data file name, and
            // the file handlers read PathToConfigFiles.
            ReplayerSettings.PathToDataFiles = dataFilePath;
            ReplayerSettings.PathToConfigFiles = pathToConfigFiles;

            // The view model is created here and not in the constructor, so LoadUI, OpenFile and
            // the other view model users fail until Initialize has run.
            _replayerViewModel = new ReplayerViewModel(this)
            {
                UserDefinedInstrumentName = ReplayerSettings.UserDefinedName
            };

            return ResultTuple.CreateOkTuple();
        }

        /// <inheritdoc />
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // The given string is an outer element whose first child node holds the replayer
            // settings; only that child is parsed. On a failed parse, the current settings and
            // name stay unchanged and the failed result is returned.
            var solutionResult = ReplayerSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out var replayerSettings);
            if (solutionResult.IsOK())
            {
                ReplayerSettings = replayerSettings;
                UserDefinedInstrumentName = ReplayerSettings.UserDefinedName;
            }

            return solutionResult;
        }

        /// <summary>
        /// Handle instrument name changed
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            // Keeps the name shown in the UI in step with the instrument name.
            _replayerViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Load zoom display
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            // Force new instance for every call, important if window is opened / closed multiple times
            ReplayerUI replayerUI = new ReplayerUI()
            {
                DataContext = null
            };
            // The panel and the display get their own sub-view models, while the window as a whole
            // binds to the shared replayer view model.
            replayerUI.MultiwellLayoutPanel.DataContext = _replayerViewModel.MultiwellLayoutViewModel;
            replayerUI.Display.DataContext = _replayerViewModel.DaqDisplayVm;
            replayerUI.DataContext = _replayerViewModel;

            // Points the display view model at the newly created display control, so an older,
            // closed window no longer receives its updates.
            _replayerViewModel.DaqDisplayVm.DaqDisplayView = replayerUI.Display;

            return replayerUI;
        }

        /// <summary>
        /// Pushes a channel layout into the display, then copies the sample rate and the scaled ADC
        /// step from the electrode unit handler; without a unit handler, only the layout changes.
        /// </summary>
        private void DaqDisplaySetChannelLayout(IChannelLayoutDescription channelLayoutDescription)
        {
            _replayerViewModel.DaqDisplayVm.SetChannelLayout(
                channelLayoutDescription,
                _applyDefaultValues,
                _create_have_to_store_automatically_be_triggered,
                _isInstrumentWindowOpen);

            if (_electrodeDataOutPortStreamSettings.PhysicalUnitInfoHandler != null)
            {
                _replayerViewModel.DaqDisplayVm.ElectrodeSampleRate = _electrodeDataOutPortStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                // The conversion factor is divided by one million; a factor of 59600 gives a step
                // of 0.0596.
                _replayerViewModel.DaqDisplayVm.ElectrodeAdcStepFactor = _electrodeDataOutPortStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                UpdateGainValues();
            }
        }

        /// <summary>
        /// Rebuilds the gain table from scratch, so channels deselected since the last call lose
        /// their entries.
        /// </summary>
        private void UpdateGainValues()
        {
            InfoStreamAnalog inf = _electrodeDataOutPortStreamSettings.InfoStream as InfoStreamAnalog;
            _replayerViewModel.DaqDisplayVm.GainValues = new ElectrodeGains();


            // Only selected channels get calibration data, each read from the info stream entity
            // with the same channel key.
            foreach (var entry in (_electrodeDataOutPortStreamSettings).ChannelStateMap.ChannelIDs)
            {
                if (entry.Value == ChannelStateMap.EnChannelState.Selected)
                {
                    var cal = inf.Entities[entry.Key];
                    // The conversion factor is scaled by 1e6 the same way as the ADC step, and the
                    // offset is used as stored.
                    _replayerViewModel.DaqDisplayVm.GainValues.CalibrationData[entry.Key] = new ChannelCalibrationData(cal.ConversionFactor / 1e6, cal.Offset);
                }
            }
        }

        /// <summary>
        /// Sets the auxiliary rate and step on the analog display; a null layout leaves both
        /// unchanged.
        /// </summary>
        private void DaqDisplayAuxiliaryDataStreamInitialize(DaqDisplayViewModel daqDisplayVm, IChannelLayoutDescription channelLayoutDescription)
        {
            if (channelLayoutDescription != null)
            {
                if (_auxiliaryAnalogPortStreamSettings.PhysicalUnitInfoHandler == null)
                {
                    // Without a unit handler, the default rate of 10000 and an unscaled step of
                    // 1.0 are used.
                    daqDisplayVm.AnalogDisplayViewModel.AuxSampleRate = DefaultAuxiliarySampleRate;
                    daqDisplayVm.AnalogDisplayViewModel.AuxAdcStepFactor = (decimal)1.0;
                }
                else
                {
                    daqDisplayVm.AnalogDisplayViewModel.AuxSampleRate = _auxiliaryAnalogPortStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                    // The same one-million scaling as the electrode step is applied.
                    daqDisplayVm.AnalogDisplayViewModel.AuxAdcStepFactor = _auxiliaryAnalogPortStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
                }
            }
        }

        #endregion

        /// <summary>
        /// Start data processing
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Lets the UI show the replayer as running before the display buffer is reset.
            _replayerViewModel.ReplayerIsNotRunning = false;

            // Starting reuses the resume path with timestamp 0, which clears the display buffer
            // when the instrument window is open.
            DoResumeDataProcessing(0);

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Opens the file given by the filename.
        /// </summary>
        public void OpenFile(string baseFileName, string extension, string selectedArrayName, int selectedArrayIndex)
        {
            // The extension is compared exactly, including case; ".MCD" or any other extension
            // matches neither case, and the method returns without doing anything.
            bool open_settings_file = extension == $".{SettingsFileHandler.SettingsExtension}";
            bool open_mcd_file = extension == ".mcd";

            ResultTuple resultTuple;
            if (open_settings_file)
            {
                // Fills _globalStreamSettings from the settings file; the experiment stored in it
                // is not loaded.
                resultTuple = new SettingsFileHandler(ReplayerSettings.PathToDataFiles, ReplayerSettings.PathToConfigFiles).OpenSettingsFile(baseFileName, out _globalStreamSettings, doLoadExperiment: false, out var experimentSettingsInfo);
            }
            else if (open_mcd_file)
            {
                // For an .mcd file, the recording itself is the data file, so the same name is
                // opened again later by the dispatcher.
                var mcdFileHandler = new McdFileHandler(ReplayerSettings.PathToConfigFiles);
                var mcdFileInfo = new ExperimentFileInfo()
                {
                    FileDirectory = ReplayerSettings.PathToDataFiles,
                    FileName = baseFileName + extension,
                };

                // The stream settings are read from the handler after the open call, whatever that
                // call returned; a failure is caught by the result check below.
                resultTuple = mcdFileHandler.OpenMcdFile(mcdFileInfo, loadingFileList: false, out var fileInfo);
                mcdFileHandler.GetStreamSettings(out _globalStreamSettings);
            }
            else
            {
                return;
            }

            // A failed open returns before any view model field or the dispatcher is changed, so
            // the previously opened file stays in place.
            if (!resultTuple.IsOK())
            {
                return;
            }

            _replayerViewModel.FileName = baseFileName;
            // Times are formatted with the invariant culture, so the UI text does not depend on
            // the machine's regional settings.
            _replayerViewModel.DateTimeStart = _globalStreamSettings.RecorderDataFileSettings.DateTimeRecorderStart.ToString(CultureInfo.InvariantCulture);
            _replayerViewModel.DateTimeStop = _globalStreamSettings.RecorderDataFileSettings.DateTimeRecorderStop.ToString(CultureInfo.InvariantCulture);
            _replayerViewModel.SwVersion = _globalStreamSettings.RecorderDataFileSettings.SwVersion;

            // A new dispatcher is created for each file opened; the one before closes its file.
            _dispatcher?.FileClose();
            // Time keeps increasing after each loop, and ReplayUntilStop comes from the global
            // environment.
            _dispatcher = new Dispatcher
            {
                FileMagic = "MULTI_CHANNEL_SUITE",
                ReplayUntilStop = GlobalEnvironment.ReplayUntilStop,
                IncrementTimeAfterEachLoop = true
            };

            // Handlers are attached to the new dispatcher only; the closed one's subscriptions are
            // left as they are.
            _dispatcher.EvtRawDataInt32 += DispatcherEvtRawDataInt32;
            _dispatcher.EvtState += DispatcherEvtState;

            // For a settings file, the data file name comes from the base name and the selected
            // array name, and for .mcd it is the file given.
            var dataFileName = open_mcd_file
                ? baseFileName + extension
                : _globalStreamSettings.GetDataFileName(baseFileName, selectedArrayName, null);

            var dataFileInfo = Path.Combine(ReplayerSettings.PathToDataFiles, dataFileName);

            if (open_mcd_file)
            {
                // The .mcd open result is not checked here, unlike the other branch.
                _dispatcher.FileOpenMcd(dataFileInfo, ReplayerSettings.PathToConfigFiles);
            }
            else
            {
                // A missing or foreign data file leaves the dispatcher closed, and the reason is shown.
                ResultTuple openResult = _dispatcher.FileOpen(dataFileInfo);
                if (!openResult.IsOK())
                {
                    MessageBox.Show("Warning: The replayer cannot open the data file.\n" + openResult.Message);
                    // Returning here leaves the new, unopened dispatcher in place, so IsConnected
                    // and GetDeviceID report no file.
                    return;
                }
            }

            _replayerViewModel.ProductName = _globalStreamSettings.RecorderDataFileSettings.DeviceID.ProductName;

            // All three stream settings are cleared, so only streams found in the new file are
            // replayed; a stream missing from the file stays null.
            _electrodeDataOutPortStreamSettings = null;
            _auxiliaryAnalogPortStreamSettings = null;
            _digitalDataOutPortStreamSettings = null;

            // Picks the electrode raw stream; if the file holds several, the last one wins.
            foreach (var streamSettings in _globalStreamSettings.AllSettings)
            {
                if (streamSettings is SampledDataStreamSettings sampledDataStreamSettings
                    && sampledDataStreamSettings.StreamID.StreamType == EnStreamType.Electrode
                    && sampledDataStreamSettings.StreamID.SpecificType == EnStreamSpecificType.ElectrodeRaw)
                {
                    _electrodeDataOutPortStreamSettings = sampledDataStreamSettings;
                }
            }

            MeaLayout meaLayout = StreamSettings.GetMeaLayout(_globalStreamSettings.AllSettings);
            if (meaLayout != null)
            {
                // Starts from the display layout of array 0; the multi-array branch below replaces
                // it with the selected array's layout.
                IChannelLayoutDescription channelLayoutDescription = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(meaLayout.GetDisplayElectrodeArrayLayout(0));

                // For an all-in-one file or a single-array layout, the full layout is shown with
                // unselectable buttons; channel selection is copied from the recording only when
                // there is exactly one array.
                if (_globalStreamSettings.RecorderDataFileSettings.AllInOneFile || meaLayout.GetNumberOfArrays() == 1)
                {
                    _replayerViewModel.MultiwellLayoutViewModel.InitializeLayout(false, meaLayout,
                        new MultiwellLayoutSettings(),
                        ButtonPanelViewModel.EnButtonPanelType.OnlyMultiwells,
                        ButtonPanelItem.EnMeaButtonState.Unselectable);

                    if (_electrodeDataOutPortStreamSettings != null && meaLayout.GetNumberOfArrays() == 1)
                    {
                        foreach (var channelIDState in _electrodeDataOutPortStreamSettings.ChannelStateMap.ChannelIDs)
                        {
                            // Array index 0, because the layout holds one array.
                            _replayerViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, channelIDState.Key, channelIDState.Value);
                        }
                    }
                }
                else
                {
                    // For a multi-array recording stored per array, only the chosen array is cut
                    // out and shown as a one-array layout, which is why the array, row and column
                    // indices are all 0.
                    MeaLayout singleLayout = MeaLayout.GetMeaLayoutForArray(selectedArrayIndex, meaLayout);
                    MultiwellLayoutSettings multiwellLayoutSettings = new MultiwellLayoutSettings()
                    {
                        SelecteArrayColumn = 0,
                        SelecteArrayRow = 0,
                        SelectedArrayIndex = 0,
                    };

                    multiwellLayoutSettings.InitButtonStates(singleLayout, null, ButtonPanelItem.EnMeaButtonState.Unselectable);

                    _replayerViewModel.MultiwellLayoutViewModel.InitializeLayout(
                        false,
                        singleLayout,
                        multiwellLayoutSettings,
                        ButtonPanelViewModel.EnButtonPanelType.OnlyMultiwells,
                        ButtonPanelItem.EnMeaButtonState.Unselectable);

                    if (_electrodeDataOutPortStreamSettings != null)
                    {
                        var channelStateMap = _electrodeDataOutPortStreamSettings.ChannelStateMap;

                        // Update replayer selection to display the same channels as in the recording
                        // array has to be 0 for replayer
                        foreach (var channelID in singleLayout.GetHardwareIDsForArray(0))
                        {
                            // Each hardware ID of the extracted array is looked up in the recorded
                            // channel state map, so the buttons show the same selection as the
                            // recording.
                            var state = channelStateMap.ChannelIDs[channelID];
                            _replayerViewModel.MultiwellLayoutViewModel.SetButtonSelected(0, channelID, state);
                        }
                    }

                    // Replaces the array-0 description with the one for the extracted single
                    // array.
                    channelLayoutDescription = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(singleLayout.GetDisplayElectrodeArrayLayout(0));
                }

                if (_electrodeDataOutPortStreamSettings != null)
                {
                    DaqDisplaySetChannelLayout(channelLayoutDescription);
                    // The stream keeps the caller's array index, even though the display shows
                    // that array at index 0.
                    _electrodeDataOutPortStreamSettings.SelectedArrayIndex = selectedArrayIndex;
                }
            }

            if (_auxiliaryAnalogPortStreamSettings != null)
            {
                // The auxiliary layout is built from the auxiliary stream's own MEA layout, array
                // 0.
                var channelLayoutDescription = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(_auxiliaryAnalogPortStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(0));
                DaqDisplayAuxiliaryDataStreamInitialize(_replayerViewModel.DaqDisplayVm, channelLayoutDescription);
            }

            if (_digitalDataOutPortStreamSettings != null)
            {
                // Maps each selected digital channel to a 1-based slot label in the map's
                // iteration order; selected channels 3 and 5 become {3: "1", 5: "2"}.
                var dictChannelSelectionIDs = new Dictionary<int, Tuple<bool, string>>();
                var slotID = 0;
                foreach (var channelIDState in _digitalDataOutPortStreamSettings.ChannelStateMap.ChannelIDs)
                {
                    if (channelIDState.Value == ChannelStateMap.EnChannelState.Selected)
                    {
                        dictChannelSelectionIDs[channelIDState.Key] = new Tuple<bool, string>(true, (slotID + 1).ToString());
                        slotID++;
                    }
                }

                // The layout is built from the selected channel keys only.
                _digitalDataOutPortStreamSettings.MeaLayout = MeaLayout.GetStandardValidLinearLayout(dictChannelSelectionIDs.Keys.ToList(), "Digital", "Single", 8);
            }

            // Connected instruments are told to disconnect before the ports they use are removed.
            FireEvtEndOfFile();

            // Every data out port is removed, including the electrode port added in the
            // constructor.
            foreach (var existingDataOutPort in Ports.GetDataOutPorts())
            {
                RemoveDataOutPort(existingDataOutPort);
            }

            if (_electrodeDataOutPortStreamSettings != null)
            {
                DataOutPort electrodeDataOutPort = Ports.GetDataOutPort(EnStreamType.Electrode);
                // With no electrode port present, a new one is added from the file's settings.
                if (electrodeDataOutPort == null)
                {
                    AddDataOutPort(_electrodeDataOutPortStreamSettings);
                }
                else
                {
                    // Otherwise the existing port's settings are updated in place and two change
                    // events are sent: info stream first, then layout and selection, so listeners
                    // get the new calibration before the new channels.
                    electrodeDataOutPort.OutPortStreamSettings.MeaLayout = _electrodeDataOutPortStreamSettings.MeaLayout;
                    electrodeDataOutPort.OutPortStreamSettings.SelectedArrayIndex = _electrodeDataOutPortStreamSettings.SelectedArrayIndex;
                    electrodeDataOutPort.OutPortStreamSettings.ChannelStateMap = _electrodeDataOutPortStreamSettings.ChannelStateMap;
                    electrodeDataOutPort.OutPortStreamSettings.InfoStream = _electrodeDataOutPortStreamSettings.InfoStream;

                    var settingsChangedArgs = new StreamSettingsChangedEventArgs(electrodeDataOutPort.OutPortStreamSettings, electrodeDataOutPort, EnStreamSettingsChangedAction.InfoStreamChanged);
                    settingsChangedArgs.SourcePort.SendEvtStreamSettingsChanged(settingsChangedArgs);

                    settingsChangedArgs = new StreamSettingsChangedEventArgs(electrodeDataOutPort.OutPortStreamSettings, electrodeDataOutPort, EnStreamSettingsChangedAction.ElectrodeLayoutOrSelectedChannelsChanged);
                    settingsChangedArgs.SourcePort.SendEvtStreamSettingsChanged(settingsChangedArgs);
                }
            }

            // This check comes after the ports were removed, so a file without supported streams
            // leaves the replayer with no ports.
            if (_electrodeDataOutPortStreamSettings == null && _auxiliaryAnalogPortStreamSettings == null && _digitalDataOutPortStreamSettings == null)
            {
                MessageBox.Show("Warning: At the moment the replayer can only\nreplay files containing raw data streams!");
                return;
            }

            // open replayer properties ui
            EvtReplayerFileOpened?.Invoke(new ReplayerFileOpenedEventArgs(this));
            // Reconnect is raised only after the new ports exist and the file-opened handlers have
            // run.
            FireEvtBeforeReplayFile();

            // The HTML file name is the data path and base name with an .html extension.
            _replayerViewModel.HtmlFilename = Path.ChangeExtension(Path.Combine(ReplayerSettings.PathToDataFiles, baseFileName), "html");
        }

        /// <summary>
        /// Dispatcher event for replayer state. when the dispatcher reaches the end and stops
        /// continuation work will be stopped.
        /// </summary>
        private void DispatcherEvtState(object sender, DispatcherBase.StateEventArgs e)
        {
            // Only the stop state is forwarded; other dispatcher states are ignored.
            if (e.State == DispatcherBase.enState.EnStop)
            {
                EvtReplayerStopped?.Invoke(new EventArgs());
            }
        }

        /// <summary>
        /// Dispatcher event entry point that is used for data continuous work
        /// </summary>
        private void DispatcherEvtRawDataInt32(Guid streamGuid, RawDataPacket<int> data)
        {
            DataPacketEventArgs dataPacketEventArgs = null;

            // The packet is matched to a stream by GUID; if more than one stream matched, the last
            // check would win.
            if (_electrodeDataOutPortStreamSettings != null && streamGuid == _electrodeDataOutPortStreamSettings.StreamID.Guid)
            {
                dataPacketEventArgs = new DataPacketEventArgs(_electrodeDataOutPortStreamSettings.StreamID, data);
            }

            if (_auxiliaryAnalogPortStreamSettings != null && streamGuid == _auxiliaryAnalogPortStreamSettings.StreamID.Guid)
            {
                dataPacketEventArgs = new DataPacketEventArgs(_auxiliaryAnalogPortStreamSettings.StreamID, data);
            }

            if (_digitalDataOutPortStreamSettings != null && streamGuid == _digitalDataOutPortStreamSettings.StreamID.Guid)
            {
                dataPacketEventArgs = new DataPacketEventArgs(_digitalDataOutPortStreamSettings.StreamID, data);
            }

            // Packets from streams the replayer does not output, or from channels outside the
            // chosen ones, are dropped here.
            if (dataPacketEventArgs == null)
            {
                return;
            }

            // The packet is queued instead of sent directly, and the position tick is raised with
            // its timestamp.
            ContinuousWorkItems.Add(dataPacketEventArgs);
            DispatcherOnEvtDataSegmentTick(dataPacketEventArgs.GetTimestamp());
        }

        /// <summary>
        /// Stop replayer data processing
        /// </summary>
        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            // Only the UI flag changes here; the dispatcher itself is stopped through
            // StopDataAcquisition.
            _replayerViewModel.ReplayerIsNotRunning = true;

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Suspend data processing
        /// </summary>
        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Resume data processing
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            // The display buffer is cleared only when the window is open and an electrode or
            // auxiliary stream exists, and the clear runs through UIAction.
            if (Settings.IsInstrumentWindowOpen && (_electrodeDataOutPortStreamSettings != null || _auxiliaryAnalogPortStreamSettings != null))
            {
                UIAction.Invoke(DaqDisplayResetDisplayBuffer);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Handles incoming data
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            // Only packets whose stream type is Electrode pass this check; the specific type may
            // be raw, auxiliary or digital.
            if (dataEventArgs.StreamID.StreamType == EnStreamType.Electrode
                && (dataEventArgs.StreamID.SpecificType == EnStreamSpecificType.ElectrodeRaw
                    || dataEventArgs.StreamID.SpecificType == EnStreamSpecificType.AuxiliaryAnalogData
                    || dataEventArgs.StreamID.SpecificType == EnStreamSpecificType.DigitalData))
            {
                // The out port is looked up by both type and specific type; with no matching port,
                // the packet is dropped.
                var dataOutPort = Ports.GetDataOutPort(dataEventArgs.StreamID.StreamType, dataEventArgs.StreamID.SpecificType);

                if (dataOutPort != null && dataEventArgs is DataPacketEventArgs dpArgs)
                {
                    // Each packet sends first-data, then the data, then progress to the port, with
                    // both progress events carrying the packet's end time.
                    dataOutPort.SendEvtFirstData(new ProgressEventArgs(dpArgs.DataPacket.To, dpArgs.StreamID));
                    dataOutPort.SendEvtNewData(dpArgs);
                    dataOutPort.SendEvtProgress(new ProgressEventArgs(dpArgs.DataPacket.To, dpArgs.StreamID));

                    // Display updates happen only while a UI exists, so replay without an open
                    // window still feeds the ports.
                    if (UI != null)
                    {
                        if (dataEventArgs.StreamID.StreamType == EnStreamType.Electrode && dataEventArgs.StreamID.SpecificType == EnStreamSpecificType.ElectrodeRaw)
                        {
                            _replayerViewModel.DaqDisplayVm.AddElectrodeData(dpArgs.DataPacket);
                        }
                        else if (dataEventArgs.StreamID.StreamType == EnStreamType.AuxiliaryAnalog && dataEventArgs.StreamID.SpecificType == EnStreamSpecificType.AuxiliaryAnalogData)
                        {
                            _replayerViewModel.DaqDisplayVm.AddAuxiliaryData(dpArgs.DataPacket.Data);
                        }
                    }
                }
            }
        }

        #region data in ports 

        /// <summary>
        /// Will be, and need to be, ignored because replayer has no data in ports
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs streamSettingsChangedEventArgs, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // The replayer has no input ports, so any such change is dropped and nothing is passed
            // on to the out ports.
            notifyOutPort = false;
            return;
        }

        #endregion

        /// <summary>
        /// Start data stream
        /// </summary>
        public ResultTuple StartDataAcquisition()
        {
            // Only the electrode stream is replayed, from time 0, and only its selected channels;
            // without an electrode stream nothing starts, but OK is still returned.
            if (_electrodeDataOutPortStreamSettings != null)
            {
                List<(Guid StreamGuid, List<int> ChannelIDs)> guidsAndChanelsToReplay = new List<(Guid StreamGuid, List<int> ChannelIDs)>();
                guidsAndChanelsToReplay.Add((_electrodeDataOutPortStreamSettings.StreamID.Guid, _electrodeDataOutPortStreamSettings.ChannelStateMap.GetSelectedChannelIDs()));
                _dispatcher.Replay(0, guidsAndChanelsToReplay);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Stop data stream
        /// </summary>
        public void StopDataAcquisition()
        {
            // Throws if no file was ever opened, because the dispatcher is created in OpenFile.
            _dispatcher.Stop();
        }

        /// <summary>
        /// Update MetaLayout
        /// </summary>
        public void SetSelectedElectrodeArray(int arrayIndex)
        {
            // Reads the chosen array from the electrode stream's MEA layout, refocuses the display
            // on it and then tells the port's listeners that the layout or selection changed.
            var displayLayout = _electrodeDataOutPortStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex);
            ApplyMeaLayout(displayLayout);

            _electrodeDataOutPortStreamSettings.SelectedArrayIndex = arrayIndex;
            DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.Electrode);

            // The event carries the port's own settings object, not the replayer's electrode
            // settings whose index was just set.
            var portStateMetaLayout = new StreamSettingsChangedEventArgs(dataOutPort.OutPortStreamSettings, dataOutPort, EnStreamSettingsChangedAction.ElectrodeLayoutOrSelectedChannelsChanged);
            portStateMetaLayout.SourcePort.SendEvtStreamSettingsChanged(portStateMetaLayout);

            void ApplyMeaLayout(DisplayElectrodeArrayLayout displayElectrodeArrayLayout)
            {
                var channelLayoutDescription = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(displayElectrodeArrayLayout);
                UpdateFocusOnAnalogDataDisplay(channelLayoutDescription);
            }
        }

        /// <summary>
        /// Update MetaLayout  for the analog signal
        /// </summary>
        private void UpdateFocusOnAnalogDataDisplay(IChannelLayoutDescription newDisplayLayout)
        {
            // Finds the channel in the new layout that takes the old focused channel's slot, or
            // another valid channel; with no focus or no layout, the result is null.
            int? MapFocusedChannelInto(IChannelLayoutDescription displayElectrodeLayout)
            {
                if (displayElectrodeLayout == null)
                {
                    return null;
                }

                int? focussedChannel = _replayerViewModel.DaqDisplayVm.FocusedChannel == null ? (int?)null : OverviewZoomDisplayViewModel.GetNewChannelForOldSlotOrValidChannel(_replayerViewModel.DaqDisplayVm.ChannelLayoutDescription, _replayerViewModel.DaqDisplayVm.FocusedChannel.Value, displayElectrodeLayout);
                return focussedChannel;
            }

            if (newDisplayLayout != null)
            {
                // The mapping must run before the new layout is set, because it reads the
                // display's current layout as the old one.
                var newFocusChannel = MapFocusedChannelInto(newDisplayLayout);

                DaqDisplaySetChannelLayout(newDisplayLayout);

                // When no channel could be mapped, the focus is reset instead of pointing at a
                // channel missing from the new layout.
                if (newFocusChannel == null)
                {
                    _replayerViewModel.DaqDisplayVm.ResetFocusedChannel();
                }
                else
                {
                    _replayerViewModel.DaqDisplayVm.FocusedChannel = newFocusChannel;
                }
            }
            else
            {
                _replayerViewModel.DaqDisplayVm.ResetFocusedChannel();
            }

            // Opto-stimulation state for the current channel is cleared on every layout change,
            // even when the layout was null.
            _replayerViewModel.DaqDisplayVm.OptoStimCurrentChannelViewModel.Clear();
        }

        /// <inheritdoc />
        public DeviceID GetDeviceID()
        {
            // A device ID is returned only while a file is open; otherwise the result is null,
            // even if stream settings are still held.
            if (_dispatcher?.IsFileOpen == true)
            {
                return _globalStreamSettings.RecorderDataFileSettings.DeviceID;
            }

            return null;
        }

        /// <inheritdoc />
        public bool IsConnected()
        {
            // Connected means that a dispatcher exists and has a file open; before the first
            // OpenFile, the null dispatcher gives false.
            return _dispatcher?.IsFileOpen == true;
        }

        /// <inheritdoc />
        public void HandleRemove()
        {
        }

        /// <inheritdoc />
        public void SetDataPath(string pathToReplayerDataFiles)
        {
            // The path is stored in both the settings and the view model, so Initialize must have
            // run first.
            ReplayerSettings.PathToDataFiles = pathToReplayerDataFiles;
            _replayerViewModel.PathToDataFiles = pathToReplayerDataFiles;
        }

        /// <summary>
        /// Resets the daq display buffer
        /// </summary>
        private void DaqDisplayResetDisplayBuffer()
        {
            // Called through UIAction from DoResumeDataProcessing.
            _replayerViewModel.DaqDisplayVm.Clear();
        }
    }
}

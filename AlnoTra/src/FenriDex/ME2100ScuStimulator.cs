/*
 * Integrates an ME2100 SCU LED stimulator into the host instrument framework: the constructor adds
 * a sideband data input port, settings and a view model, and Initialize releases any earlier
 * device object and device-manager handlers, then builds a new JaldeVia.StimulatorMEA2100, creates
 * or reconfigures the stimulation tool, registers stimulator/stimulus ID pairs and initializes the
 * device. Stimulus IDs start after stimSignalBaseId and, in multi-instance mode, are shifted by
 * the headstage connector index; CreateStimulationTool, SetupStimulationTool and
 * InitAvailableStimulatorsAndStimuli each compute this numbering and must stay in step. The fields
 * stg2100, stimulationTool, numberOfBuildInStimulators and isDeserialized are shared by all paths.
 * A successful settings load sets isDeserialized so that Initialize replays the stored stimuli
 * instead of building defaults, and device arrival or removal reinitializes or disconnects the
 * matching device.
 */
#region Using Directives

using AlnoTra.Common2100Stimulator;
using GalteLio;
using GalteLio.InstrumentManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Branelor.StimulationTool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion


namespace AlnoTra.FenriDex
{
    [BranelorExtensionMetadata(
        UniqueName = "ME2100ScuStimulator",
        Description = "Stimulus definition and control of ME2100 LED Stimulator",
        DisplayName = "SCU Stimulator",
        DeviceCategory = "StimulatorME2100Scu",
        PaletteCategory = "Stimulators",
        Guid = "42198EB9-FE94-4F84-A18D-6228E49D8109",
        OperationMode = "Experimenter",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        SupportedDevices = "[(0x1E26, 0xC546);(0x1E26, 0xC548)]",
        BundleName = "AlnoTra",
        Cardinality = "Single",
        Author = "Example Instruments GmbH",
        Copyright = "(c) 2017 Example Instruments GmbH. All rights reserved.",
        Url = "http://www.instruments.example",
        IconImagePath = "Resources/StimulatorIcon.png")]

    public class ME2100ScuStimulator : M2100StimulatorBase
    {
        /// <summary>
        /// With four built-in stimulators and no multi-instance offset, SetupStimulationTool
        /// creates stimulus IDs 9 to 12 and InitAvailableStimulatorsAndStimuli registers the pairs
        /// (8,9), (9,10), (10,11) and (11,12).
        /// </summary>
        private const int stimSignalBaseId = 8; // first 8 are reserved for 2100

        /// <summary>
        /// Kept so Initialize can detach the arrival and removal handlers from the previous manager
        /// before attaching them to the new one.
        /// </summary>
        private JaldeVia.DeviceManager deviceManager;

        /// <summary>
        /// Set by LoadUI and cleared by UiWindowClosing; the stimulus-selection handler checks it
        /// for null before touching labels.
        /// </summary>
        private ME2100ScuStimulatorUI instrumentUI;


        #region Constructor

        /// <summary>
        /// Casts the base Settings object, which the constructor sets to an
        /// ME2100ScuStimulatorSettings; any other Settings type would make this cast throw
        /// InvalidCastException.
        /// </summary>
        private ME2100ScuStimulatorSettings StimulatorSettings
        {
            get { return (ME2100ScuStimulatorSettings)this.Settings; }

            set { this.Settings = value; }
        }

        /// <summary>
        /// Starts at 4; Initialize lowers it to 1 for a multi-instance SCU on a multi-instance
        /// device, and nothing in this class sets it back to 4.
        /// </summary>
        private int numberOfBuildInStimulators = 4;
        #endregion Constructor

        public ME2100ScuStimulator()
        {
            // Stays false until SetSettingsFromXmlString loads settings successfully.
            this.isDeserialized = false;

            // add sideband port /////////////////////////////////////////////////////////
            SampledDataStreamSettings sampledDataInPortSettings = new SampledDataStreamSettings(
                enStreamType: EnStreamType.DigitalAux4Mc,
                enStreamSpecificType: EnStreamSpecificType.SidebandStimulusScu,
                userDefinedName: "SCu Stimulator Sideband Data",
                isDataSource: true);
            // GetInPortStreamSettings later finds this port by the same stream type and specific
            // type pair, so both must match.
            this.AddDataInPort(sampledDataInPortSettings);

            // Must be assigned before any use of StimulatorSettings, which casts this object.
            this.Settings = new ME2100ScuStimulatorSettings();

            // Stays null until SetDataFromXmlString or Initialize creates a device object;
            // GetInstrumentXmlString calls through it, so one of those must run first.
            this.stg2100 = null;
            // CreateDummyLayoutInfo later lowers the height to 30 once the single-site layout is
            // set.
            this.stimulatorViewModel = new ME2100ScuStimulatorViewModel()
            {
                ElectrodeViewHeight = 380,
                ElectrodeViewWidth = 300
            };
        }

        #region Instrument save/load /////////////////////////////////////////////////
        /// <summary>
        /// Serializes the device object's state; requires stg2100 to exist.
        /// </summary>
        public override string GetInstrumentXmlString()
        {
            return this.stg2100.GetXmlString();
        }

        /// <summary>
        /// The user-defined name is copied to the instrument and view model whatever the load
        /// result, but isDeserialized is set only when the load reports OK.
        /// </summary>
        public override Branelor.Tools.ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            var result = this.StimulatorSettings.LoadFromXmlString(xmlSettingsNodeString);
            this.UserDefinedInstrumentName = this.StimulatorSettings.UserDefinedName;
            if (this.stimulatorViewModel != null)
            {
                this.stimulatorViewModel.UserDefinedInstrumentName = this.StimulatorSettings.UserDefinedName;
            }
            if (result.IsOK())
            {
                this.isDeserialized = true;
            }

            return result;
        }

        /// <summary>
        /// Builds a fresh device object, taking test mode from the view model or false when there
        /// is none. The assignment happens before the try, so on a parse failure stg2100 still
        /// holds the new object and the exception message is returned as a fail tuple.
        /// </summary>
        public override Branelor.Tools.ResultTuple SetDataFromXmlString(string instrumentDataString)
        {
            bool testMode = this.stimulatorViewModel?.TestModeEnabled ?? false;
            stg2100 = new JaldeVia.StimulatorMEA2100(testMode, 2);

            try
            {
                this.stg2100.FromXmlString(instrumentDataString);
                // Creates the stimulation tool only on the first load; an existing tool is reused
                // as it is.
                if (this.stimulationTool == null)
                {
                    this.CreateStimulationTool(this.stg2100.DeviceID);
                }
            }
            catch (Exception ex)
            {
                return Branelor.Tools.ResultTuple.CreateFailTuple(ex.Message);
            }

            return Branelor.Tools.ResultTuple.CreateOkTuple();
        }
        #endregion ////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Resets the device link, rebuilds the device object and stimulation tool, then
        /// initializes the device. On success it either replays deserialized stimuli or creates
        /// defaults; on failure it still subscribes tool events, shows "N/A" and returns the
        /// device's message. In both cases device events are subscribed last.
        /// </summary>
        public Branelor.Tools.ResultTuple Initialize(Branelor.DeviceTools.DeviceID deviceID, JaldeVia.DeviceManager devManager, long dataAcquisitionTickInMicroSec, bool isMultiInstance, int stimulatorMode)
        {
            // Disconnect, unsubscribe from stg events and clean up
            if (this.stg2100 != null)
            {
                // Detaches from the old object first so its events stop reaching this instance
                // once it is replaced.
                this.UnsubscribeFromStgEvents(this.stg2100);
                if (this.stg2100.IsConnected())
                {
                    this.stg2100.Disconnect();
                }
            }

            if (this.deviceManager != null)
            {
                // Removing the handlers before adding them again keeps repeated Initialize calls
                // from registering them twice; for ordinary events removing a handler that was
                // never added does nothing.
                this.deviceManager.EvtDeviceArrival -= this.DeviceManager_EvtDeviceArrival;
                this.deviceManager.EvtDeviceRemoval -= this.DeviceManager_EvtDeviceRemoval;
            }

            // Stored before CreateStimulationTool, SetupStimulationTool and
            // InitAvailableStimulatorsAndStimuli, which all read the multi-instance flag.
            this.StimulatorSettings.ScuStimulatorMode = stimulatorMode;
            this.StimulatorSettings.IsScuStimulatorMultiInstance = isMultiInstance;
            if (this.StimulatorSettings.IsScuStimulatorMultiInstance &&
                deviceID.IsMe2100OrMea2100LpMultiInstance())
            {
                // In multi-instance mode each instance drives a single stimulator at its own
                // connector offset.
                this.numberOfBuildInStimulators = 1;
            }

            // create new object for new mea2100 ///////////////////////////////////////////
            if (deviceID != null)
            {
                // When deviceID is null the previous device object, if any, is kept.
                this.stg2100 = new JaldeVia.StimulatorMEA2100(
                    this.GlobalEnvironment.TestMode,
                    deviceID,
                    isScuStimulator: true,
                    isScuStimulatorMultiInstance: this.StimulatorSettings.IsScuStimulatorMultiInstance,
                    numberOfME2100StimulatorsPerHeadstage: 2);
            }

            // Creates the tool on first use, otherwise only updates its stimulator counts and
            // offset.
            this.CreateStimulationTool(deviceID);
            // devManager must be non-null since its events are subscribed right away.
            this.deviceManager = devManager;
            this.deviceManager.EvtDeviceArrival += this.DeviceManager_EvtDeviceArrival;
            this.deviceManager.EvtDeviceRemoval += this.DeviceManager_EvtDeviceRemoval;

            // Needs stg2100 set and numberOfBuildInStimulators final, because it derives the ID
            // pairs from both.
            this.InitAvailableStimulatorsAndStimuli();
            Branelor.DeviceTools.DeviceResult result = this.stg2100.Initialize(fromArrival: false);

            Branelor.Tools.ResultTuple returnValue;
            if (result.IsOK())
            {
                this.RedoInitializeSteps();
                this.stimulatorViewModel.TestModeEnabled = this.GlobalEnvironment.TestMode;

                // After a settings load, each stored stimulator's marker port, start mode, trigger
                // port and feedback port are pushed to the device through the same handlers the
                // tool would raise, and the selection and suppression buffers are rebuilt.
                if (this.isDeserialized)
                {
                    // Cleared so the buffers hold exactly the loaded stimulators; the
                    // device-arrival handler sends these buffers again.
                    this.bufferSelection.Selection.Clear();
                    this.bufferSuppression.Clear();

                    foreach (Branelor.StimulationTool.SettingsStimulator item in this.stimulationTool.Settings.Stimulators.Values)
                    {
                        item.DataAcquisitionTick = dataAcquisitionTickInMicroSec;

                        this.OnStimulationToolEvtMarkerPort(new Branelor.StimulationTool.SettingsStimulator.MarkerPortEventArgs(item.StimulusID, item.MarkerPortID));
                        this.OnStimulationToolEvtStartMode(new Branelor.StimulationTool.SettingsStimulator.StartModeEventArgs(item.StimulusID, item.StartMode, item.RetriggerAction));
                        this.OnStimulationToolEvtTriggerPort(new Branelor.StimulationTool.SettingsStimulator.TriggerPortEventArgs(item.StimulusID, item.TriggerPortID));
                        this.OnStimulationToolEvtFeedbackPort(new Branelor.StimulationTool.SettingsStimulator.FeedbackPortEventArgs(item.StimulusID, item.FeedbackPortID));

                        item.UpdateStimulus();

                        this.bufferSelection.Selection.Add(item.StimulusID, item.Sites);
                        this.bufferSuppression.Add(item.StimulusID, item.ArtefactSuppression);
                    }

                    this.stimulationTool.SetDataAcquisitionTick(dataAcquisitionTickInMicroSec);
                }
                else
                {
                    // Without loaded settings, numberOfBuildInStimulators default stimulators are
                    // created.
                    SetupStimulationTool(deviceID, dataAcquisitionTickInMicroSec);
                    // Carries the persisted block-input flag into the tool, overriding the false
                    // set when the tool was first created.
                    this.stimulationTool.Settings.BlockUserInputWhileRecording = this.StimulatorSettings.BlockUserInputWhileRecording;
                }


                this.SubscribeToStimulationToolEvents();
                this.stimulationTool.SetStimulatorState(Branelor.StimulationTool.StimulationTool.enState.Idle);
                // Range values are cast to int; resolutions are passed as read from the device
                // properties.
                this.stimulationTool.SetOutputCapabilities(currentRange: (int)this.stg2100.Property.CurrentRange,
                    currentResolution: this.stg2100.Property.CurrentResolution,
                    voltageRange: (int)this.stg2100.Property.VoltageRange,
                    voltageResolution: this.stg2100.Property.VoltageResolution);

                this.CreateDummyLayoutInfo();

                // Runs on both branches, so the tool receives the acquisition tick on the default
                // path as well.
                this.stimulationTool.SetDataAcquisitionTick(dataAcquisitionTickInMicroSec);

                // The flag is cleared only once the device is connected, so a later Initialize
                // while disconnected replays the loaded stimuli again.
                if (this.stg2100.IsConnected())
                {
                    this.isDeserialized = false;
                }

                returnValue = Branelor.Tools.ResultTuple.CreateOkTuple();
            }
            else
            {
                this.SubscribeToStimulationToolEvents();
                this.stimulatorViewModel.StimDeviceName = "N/A";
                returnValue = Branelor.Tools.ResultTuple.CreateFailTuple(result.Message);
            }

            // Subscribes to whichever object stg2100 now holds; the next Initialize unsubscribes
            // it again at its start.
            this.SubscribeToStgEvents(this.stg2100);

            return returnValue;
        }

        /// <summary>
        /// SCU stimulators have no electrode grid, so a single placeholder site under the layout
        /// name "N/A" is used and the electrode view is shrunk to 30.
        /// </summary>
        private void CreateDummyLayoutInfo()
        {
            this.stimulatorViewModel.ElectrodeViewHeight = 30;

            var infoSites = GetInfoSites();
            string layoutName = "N/A";
            this.stimulationTool.SetLayout(infoSites, "SCU", layoutName, null, this.arrayIndex);
        }

        /// <summary>
        /// Returns a new list each call, so the layout and every stimulator get their own instance;
        /// it holds one site with ID 0 at position and grid 0,0.
        /// </summary>
        private static List<Branelor.InstrumentBase.InfoSite> GetInfoSites()
        {
            List<Branelor.InstrumentBase.InfoSite> infoSites = new List<Branelor.InstrumentBase.InfoSite>();
            var infoSite = new Branelor.InstrumentBase.InfoSite();
            infoSite.ID = 0;
            infoSite.Name = "TT";
            infoSite.X = 0;
            infoSite.Y = 0;
            infoSite.GridX = 0;
            infoSite.GridY = 0;
            infoSites.Add(infoSite);
            return infoSites;
        }

        /// <summary>
        /// Does a couple of things like:
        ///     Emit device Status changed,
        ///     Update Single Device Name in VM,
        ///     Update StimulatorState
        /// </summary>
        private void RedoInitializeSteps()
        {
            // Shared by Initialize and the arrival handler: reports Idle, shows the device name
            // and sets the tool to Idle.
            this.SendStatusChange(StgStatusChangedEventArgs.EnStgStatus.Idle);
            this.stimulatorViewModel.StimDeviceName = this.stg2100.DeviceID.DeviceName;
            this.stimulationTool.SetStimulatorState(Branelor.StimulationTool.StimulationTool.enState.Idle);
        }

        /// <summary>
        /// Creates one default stimulator per built-in stimulator with ID i + stimSignalBaseId +
        /// connector offset. Without multi-instance and four stimulators this gives 9 to 12; in
        /// multi-instance mode with connector index 2 and one stimulator it gives 1 + 8 + 2 = 11.
        /// </summary>
        private void SetupStimulationTool(Branelor.DeviceTools.DeviceID deviceID, long dataAcquisitionTickInMicroSec)
        {
            for (int i = 1; i <= this.numberOfBuildInStimulators; i++)
            {
                int otherInstanceOffsetIndex = 0;

                if (this.StimulatorSettings.IsScuStimulatorMultiInstance && deviceID.IsMe2100OrMea2100LpMultiInstance())
                {
                    otherInstanceOffsetIndex = deviceID.GetScuMultiInstanceHeadstageConnectorIndex();
                }

                // Defaults: manual start, retriggers ignored, no marker port, step protocol, and
                // the first selectable trigger and feedback ports (both 0 from
                // CreateStimulationTool's lists); output mode is Current only when the settings'
                // StgMode is Current, otherwise Voltage.
                Branelor.StimulationTool.SettingsStimulator settingsStimulator = new Branelor.StimulationTool.SettingsStimulator(stimulusID: i + stimSignalBaseId + otherInstanceOffsetIndex)
                {
                    AmplitudeFactor = 0,
                    Loop = false,
                    MarkerPortID = -1,
                    Offset = 0,
                    OutputMode = this.StimulatorSettings.StgMode == M2100StimulatorSettings.enStgMode.Current
                            ? Branelor.StimulationTool.enOutputMode.Current
                            : Branelor.StimulationTool.enOutputMode.Voltage,
                    RetriggerAction = Branelor.StimulationTool.SettingsStimulator.enRetriggerAction.Ignore,
                    StartMode = Branelor.StimulationTool.SettingsStimulator.enStartMode.Manual,
                    StimulatorProtocol = Branelor.StimulationTool.enStimulatorProtocol.Step,
                    Tick = 20,
                    TriggerPortID = this.stimulationTool.Configuration.SelectableDigitalInputBits[0],
                    FeedbackPortID = this.stimulationTool.Configuration.SelectableFeedbackPortIDs[0],
                    DataAcquisitionTick = dataAcquisitionTickInMicroSec
                };
                // Every stimulator gets the single placeholder site.
                settingsStimulator.AddSites(GetInfoSites(), withNameComparison: false);
                this.stimulationTool.SetStimulator(settingsStimulator);
            }
        }


        #region DeviceManager/JaldeVia.StimulatorMEA2100 event callbacks
        /// <summary>
        /// Compares IDs ignoring the virtual device part; with no device object the
        /// null-conditional yields false and nothing happens.
        /// </summary>
        private void DeviceManager_EvtDeviceRemoval(Branelor.DeviceTools.DeviceID deviceID)
        {
            if (this.stg2100?.DeviceID.EqualsWithoutVirtualDevice(deviceID) ?? false)
            {
                this.stg2100.DisconnectAfterRemoval();
                this.stimulationTool.SetStimulatorState(StimulationTool.enState.Disconnected);

                this.stimulatorViewModel.StimDeviceName = "N/A";

                this.SendStatusChange(StgStatusChangedEventArgs.EnStgStatus.Disconnected);
            }
        }

        /// <summary>
        /// Ignores non-SCU devices, then needs an exact ID match, unlike the removal handler's
        /// comparison without the virtual device part.
        /// </summary>
        private void DeviceManager_EvtDeviceArrival(Branelor.DeviceTools.DeviceID deviceID)
        {
            if (!deviceID.IsScuDevice())
                return;

            if (this.stg2100?.DeviceID.Equals(deviceID) ?? false)
            {
                // fromArrival is true here, unlike Initialize which passes false. Stimuli are
                // re-sent only if the device initialized successfully.
                if (this.stg2100.Initialize(fromArrival: true).IsOK())
                {
                    this.RedoInitializeSteps();

                    foreach (Branelor.StimulationTool.SettingsStimulator settingsStimulator in this.stimulationTool.Settings.Stimulators.Values)
                    {
                        this.OnStimulationToolEvtMarkerPort(new Branelor.StimulationTool.SettingsStimulator.MarkerPortEventArgs(settingsStimulator.StimulusID, settingsStimulator.MarkerPortID));
                        this.OnStimulationToolEvtStartMode(new Branelor.StimulationTool.SettingsStimulator.StartModeEventArgs(settingsStimulator.StimulusID, settingsStimulator.StartMode, settingsStimulator.RetriggerAction));
                        this.OnStimulationToolEvtTriggerPort(new Branelor.StimulationTool.SettingsStimulator.TriggerPortEventArgs(settingsStimulator.StimulusID, settingsStimulator.TriggerPortID));
                        this.OnStimulationToolEvtFeedbackPort(new Branelor.StimulationTool.SettingsStimulator.FeedbackPortEventArgs(settingsStimulator.StimulusID, settingsStimulator.FeedbackPortID));

                        // Only stimulators that have primitives are uploaded again, whereas the
                        // deserialized Initialize path calls UpdateStimulus for every stimulator.
                        if (settingsStimulator.GetPrimitiveCount() > 0)
                        {
                            settingsStimulator.UpdateStimulus();
                        }
                    }

                    this.OnStimulationToolEvtSelection(new Branelor.StimulationTool.StimulationTool.SelectionEventArgs(this.bufferSelection, this.bufferSuppression, true));

                    // A successful reconnect clears the flag, as a connected Initialize does.
                    this.isDeserialized = false;
                    this.SendStatusChange(StgStatusChangedEventArgs.EnStgStatus.Idle);
                }
            }
        }
        #endregion


        /// <summary>
        /// Builds the tool configuration for a single-site SCU layout. The first call constructs
        /// the tool and hands its settings to the stimulator settings; later calls pass only the
        /// per-headstage count, first-stimulus offset and button count, so other configuration
        /// changes take effect only on the first call.
        /// </summary>
        private void CreateStimulationTool(Branelor.DeviceTools.DeviceID deviceID)
        {
            Branelor.StimulationTool.ConfigStimulationTool configStimulationTool = new Branelor.StimulationTool.ConfigStimulationTool
            {
                ShowMarkerPort = false,
                ShowDlgStimulusDefinitionStartStimulusMode = true,
                ShowSelectionViewButtonDisplayActivityMap = false,
                ShowSelectionViewButtonDefineStimulus = false,
                ShowSelectionViewButtonSettings = false
            };

            configStimulationTool.SetElectrodeStyleCircles();
            configStimulationTool.ElectrodeAutoSize = false;
            configStimulationTool.ElectrodeSize = 28;
            configStimulationTool.ColorPanel = System.Drawing.Color.White;
            configStimulationTool.ColorToolBar = System.Drawing.Color.LightGray;
            configStimulationTool.ColorDisplayBackground = System.Drawing.Color.Black;
            configStimulationTool.ColorDisplayForeground = System.Drawing.Color.White;
            configStimulationTool.ShowDisplayGrid = false;
            configStimulationTool.DockPositionElectrodeSelectionViewToolBar = Branelor.StimulationTool.ConfigStimulationTool.EnDockPosition.TopLeft;
            configStimulationTool.DockPositionStimulusDefinitionViewToolBar = Branelor.StimulationTool.ConfigStimulationTool.EnDockPosition.TopRight;
            configStimulationTool.UseIndividualStimulusColorsInDefinitionViewDisplays = true;

            configStimulationTool.DigitalInputLabel = "Digital In";
            configStimulationTool.DigitalOutputLabel = "Digital Out";
            configStimulationTool.FeedbackLabel = "Feedback";
            // Output is restricted to the positive range, and the primitives below are the only
            // ones offered.
            configStimulationTool.OutputRestriction = Branelor.StimulationTool.enOutputRestriciton.PositiveRange;

            configStimulationTool.SupportedPrimitives.Clear();
            configStimulationTool.SupportedPrimitives.Add(Branelor.StimulationTool.enPrimitiveType.Arbitrary);
            configStimulationTool.SupportedPrimitives.Add(Branelor.StimulationTool.enPrimitiveType.Loop);
            configStimulationTool.SupportedPrimitives.Add(Branelor.StimulationTool.enPrimitiveType.PositivePulse);

            configStimulationTool.DownloadAndStart = true;
            configStimulationTool.ToggleElectrodeSelection = true;

            // The Event start mode is never offered; SCU devices also lose DacqStart below.
            configStimulationTool.SelectableStartModes.Remove(Branelor.StimulationTool.SettingsStimulator.enStartMode.Event);
            // Sixteen digital input bits and marker ports and eight feedback ports;
            // SetupStimulationTool takes index 0 of the input and feedback lists.
            configStimulationTool.SelectableDigitalInputBits = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
            configStimulationTool.SelectableMarkerPortIDs = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
            configStimulationTool.SelectableFeedbackPortIDs = new List<int> { 0, 1, 2, 3, 4, 5, 6, 7 };
            configStimulationTool.LineWidthPrimitive = 2;
            configStimulationTool.LineWidthSeriesStimulus = 2;
            configStimulationTool.LineWidthSeriesMarker = 3;
            configStimulationTool.LineWidthSeriesOverlay = 2;
            configStimulationTool.HasNoElectrodeLayoutGrid = true;

            // Three SCU cases: multi-instance on a multi-instance device gets one stimulator per
            // headstage, four buttons and an offset shifted by the connector index; a device that
            // is not multi-instance keeps numberOfBuildInStimulators with four buttons; a
            // multi-instance device without the flag leaves the button count at the config
            // default.
            if (deviceID.IsScuDevice())
            {
                configStimulationTool.NumberOfStimulatorsPerHeadstage = numberOfBuildInStimulators;
                configStimulationTool.NumberOfStimulatorGroups = 1;
                configStimulationTool.NumberOfStimulators = this.numberOfBuildInStimulators;
                // Matches the base used for stimulus IDs, so the tool's first stimulus lines up
                // with ID stimSignalBaseId + 1.
                configStimulationTool.OffsetOfFirstStimulus = stimSignalBaseId;
                configStimulationTool.SelectableStartModes.Remove(Branelor.StimulationTool.SettingsStimulator.enStartMode.DacqStart);

                if (this.StimulatorSettings.IsScuStimulatorMultiInstance &&
                    deviceID.IsMe2100OrMea2100LpMultiInstance())
                {
                    configStimulationTool.NumberOfStimulatorsPerHeadstage = 1;
                    configStimulationTool.NumberOfStimulatorButtonsPerHeadstage = 4;
                    configStimulationTool.OffsetOfFirstStimulus += deviceID.GetScuMultiInstanceHeadstageConnectorIndex();
                }
                else if (!deviceID.IsMe2100OrMea2100LpMultiInstance())
                {
                    configStimulationTool.NumberOfStimulatorButtonsPerHeadstage = 4;
                }
            }

            configStimulationTool.ShowSelectionViewButtonArtefactSuppression = false;
            configStimulationTool.ScuInfo = new Branelor.StimulationTool.ScuInfo();

            if (this.stimulationTool == null)
            {
                this.stimulationTool = new StimulationTool(configStimulationTool, null);
                this.stimulationTool.Settings.BlockUserInputWhileRecording = false;
                this.StimulatorSettings.SettingsStimulationTool = this.stimulationTool.Settings;
            }
            else
            {
                this.stimulationTool.UpdateNumberOfStimulatorsPerHeadstage(
                numStimulatorsPerHeadstage: configStimulationTool.NumberOfStimulatorsPerHeadstage,
                offsetOfFirstStimulus: configStimulationTool.OffsetOfFirstStimulus,
                numberOfStimulatorButtonsPerHeadstage: configStimulationTool.NumberOfStimulatorButtonsPerHeadstage);
            }
        }


        #region UI
        /// <summary>
        /// The view binds to the stimulator view model and hosts the stimulation tool.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            this.instrumentUI = new ME2100ScuStimulatorUI(this.stimulationTool);
            this.instrumentUI.DataContext = this.stimulatorViewModel;

            return this.instrumentUI;
        }

        /// <summary>
        /// Only acts when blocking during recording is enabled; otherwise the call is ignored and
        /// input stays enabled.
        /// </summary>
        public override void EnableUserInput(bool enable)
        {
            if (this.StimulatorSettings.BlockUserInputWhileRecording)
            {
                this.stimulationTool.AllowUserInput(enable, enable, true);
            }
        }

        protected override void OnStimulationToolEvtSelection(StimulationTool.SelectionEventArgs obj)
        {

        }

        /// <summary>
        /// A negative selected ID means no stimulus is selected; nothing is updated while the
        /// window is closed.
        /// </summary>
        protected override void StimulationTool_EvtStimulusSelection(StimulationTool.StimulusSelectionEventArgs obj)
        {
            if (this.instrumentUI != null)
            {
                if (obj.SelectedStimulusID >= 0)
                {
                    this.instrumentUI.labelDefineStimulus.Content = "Define Stimulus " + obj.SelectedStimulusName;
                }
                else
                {
                    this.instrumentUI.labelDefineStimulus.Content = "No stimulus selected.";
                }
            }
        }

        protected override void UiWindowClosing()
        {
            // Clearing the reference makes the selection handler skip label updates after the
            // window closes.
            this.instrumentUI = null;
        }
        #endregion UI

        /// <summary>
        /// Registers one stimulator/stimulus pair per built-in stimulator. Offset 0 with four
        /// stimulators gives bases 8 to 11 and pairs (8,9), (9,10), (10,11), (11,12); connector
        /// index 2 with one stimulator gives (10,11). stg2100 must already exist since its DeviceID
        /// is read.
        /// </summary>
        private void InitAvailableStimulatorsAndStimuli()
        {
            // per scu, numberOfAvailableStimulus = numberOfAvailableStimulators (1:1)
            int otherInstanceOffsetIndex = 0;

            if (this.StimulatorSettings.IsScuStimulatorMultiInstance && stg2100.DeviceID.IsMe2100OrMea2100LpMultiInstance())
            {
                otherInstanceOffsetIndex = stg2100.DeviceID.GetScuMultiInstanceHeadstageConnectorIndex();
            }

            List<int> signalBaseIds =
                    Enumerable.Range(stimSignalBaseId + otherInstanceOffsetIndex, this.numberOfBuildInStimulators).ToList();
            List<int> stimulatorIds = signalBaseIds.Select((i) => i + 1).ToList();
            List<(int, int)> stimulatorStimulusPairs = signalBaseIds
                .Zip(stimulatorIds, (first, second) => (first, second)).ToList();

            this.stg2100.InitAvailableStimulatorsAndStimuli(stimulatorStimulusPairs);
        }

        protected override void MakeInfoFromDigitalEventTool()
        {
            // After the base builds the event stream info, the subtype is marked as TTL input; the
            // cast requires that info to be an InfoStreamEvent.
            base.MakeInfoFromDigitalEventTool();
            ((Branelor.DataStream.InfoStreamEvent)this.eventStreamSettings.InfoStream).DataSubType = Branelor.DataStream.enEventSubType.TTLInput;
        }

        /// <summary>
        /// Returns the first stream settings connected to the sideband port added in the
        /// constructor, or null when none are connected.
        /// </summary>
        protected override StreamSettings GetInPortStreamSettings()
        {
            // search for corresponding input port
            DataInPort dataInPort = this.Ports.GetDataInPort(enStreamType: EnStreamType.DigitalAux4Mc, enStreamSpecificType: EnStreamSpecificType.SidebandStimulusScu);

            if (dataInPort.InPortStreamSettings.Count > 0)
            {
                return dataInPort.InPortStreamSettings[0];
            }
            else
            {
                return null;
            }
        }
    }
}

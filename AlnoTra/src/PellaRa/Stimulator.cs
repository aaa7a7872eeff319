/*
 * Builds the stimulus definition and control instrument for the 2100 stimulator family. It does
 * this by configuring a shared StimulationTool for the attached device and tying it to a
 * JaldeVia.StimulatorMEA2100 device object held in stg2100. Saved state arrives in two steps:
 * SetSettingsFromXmlString restores stimulus settings and sets isDeserialized, and
 * SetDataFromXmlString builds the device object. Initialize then swaps in a device object for the
 * given DeviceID, hooks device-manager arrival and removal, registers timeslots, and either
 * replays the restored stimulators or creates default ones. Layout changes go through
 * ApplySelectedMeaArray, which collects electrode sites, sizes the view and hands the layout to
 * the tool. Device arrival re-initializes the device and pushes every stimulator's ports and start
 * mode again, while removal marks the tool disconnected.
 */
using Branelor.DeviceTools;
using Branelor.InstrumentBase;
using Branelor.MeaConfigurations;
using AlnoTra.Common2100Stimulator;
using GalteLio.InstrumentManagement;
using GalteLio.Parameter;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace AlnoTra.PellaRa
{
    [BranelorExtensionMetadata(UniqueName = "Stimulator",
        Description = "Stimulus definition and control of MEA2100 Stimulator",
        DisplayName = "Stimulator",
        DeviceCategory = "StimulatorMEA2100",
        PaletteCategory = "Stimulators",
        Guid = "BEA3A6A5-D37C-47A0-953B-0244615AA599",
        OperationMode = "Experimenter",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        SupportedDevices = "[(0x1E26, 0xC541);" +
                           "(0x1E26, 0xC546);" +
                           "(0x1E26, 0xC545);" +
                           "(0x1E26, 0xC548)]",
        BundleName = "AlnoTra",
        Cardinality = "Single",
        Author = "Sample Instruments Ltd",
        Copyright = "(c) 2014 Sample Instruments Ltd. All rights reserved.",
        Url = "http://www.instruments.example",
        IconImagePath = "Resources/StimulatorIcon.png")]
    public class Stimulator : M2100StimulatorBase, IMeaSelect
    {
        /// <summary>
        /// Passed as the last constructor argument when SetDataFromXmlString builds a device object
        /// from saved data.
        /// </summary>
        private const int DefaultStimulationElectrode = 2;
        /// <summary>
        /// Stimulator count that GetNumberOfStims returns for devices that are neither SCU nor
        /// 256-electrode devices.
        /// </summary>
        private const int TotalAvailableStimulators = 3;
        /// <summary>
        /// Stimulators per headstage for SCU devices; with 4 groups this yields the 8 stimulators
        /// used both in PrepStimTool and in GetNumberOfStims.
        /// </summary>
        public const int NumberOfME2100StimulatorsPerHeadstage = 2;
        private const int MeaLayoutElectrodeColumns = 4;
        /// <summary>
        /// Returned by GetNumberOfStims as the stimulator count for 256-electrode devices, matching
        /// the 2 per headstage times 9 groups set in PrepStimTool.
        /// </summary>
        private const int MeaLayoutElectrodeRows = 18;
        /// <summary>
        /// Electrode view width for 256-electrode devices; ApplySelectedMeaArray adds 80 to it for
        /// one specific layout ID.
        /// </summary>
        private const int ExtendedElectrodeMeaViewWidth = 520;
        /// <summary>
        /// Kept so the arrival and removal handlers can be detached from the previous manager when
        /// Initialize runs again.
        /// </summary>
        private JaldeVia.DeviceManager _deviceManager;
        /// <summary>
        /// Set by LoadUI and cleared by UiWindowClosing; the stimulus selection handler checks it
        /// for null before touching the label.
        /// </summary>
        private StimulatorUI _uiWindow;
        /// <summary>
        /// Typed view of Settings; the getter casts, so it throws if Settings ever holds an object
        /// of another type.
        /// </summary>
        private StimulatorSettings StimulatorSettings
        {
            get => (StimulatorSettings)Settings;
            set => Settings = value;
        }

        /// <summary>
        /// Leaves the instance unrestored and without a device object; stg2100 is filled later by
        /// SetDataFromXmlString or Initialize, and isDeserialized only becomes true after a
        /// successful SetSettingsFromXmlString.
        /// </summary>
        public Stimulator()
        {
            isDeserialized = false;

            // Registers one sideband stimulus input port on the digital aux stream for this
            // instrument.
            SampledDataStreamSettings sdataStreamSettings = new SampledDataStreamSettings(EnStreamType.DigitalAux4Mc, EnStreamSpecificType.SidebandStimulus, "Stimulator Sideband Data", true);
            AddDataInPort(sdataStreamSettings);

            Settings = new StimulatorSettings();

            stg2100 = null;

            enableRecordingOnStimulator2100EvtSelection = new List<int>();
            deselectedElectrodeIDs = new List<int>();

            // The view model receives stimulationTool as it is at construction time; PrepStimTool
            // creates the tool later only if it is still null.
            stimulatorViewModel = new StimulatorViewModel(this, stimulationTool)
            {
                ElectrodeViewHeight = 380,
                ElectrodeViewWidth = 350
            };
        }

        /// <summary>
        /// Applies a new Device ID to the stimulus
        /// </summary>
        /// <param name="deviceID">Device ID</param>
        /// <param name="pathToStimulusFiles">path to searching stimulus files</param>
        private void PrepStimTool(DeviceID deviceID, string pathToStimulusFiles)
        {

            // Builds a configuration on every call, but the configuration is only used when
            // stimulationTool is still null at the end of this method; otherwise it is discarded.
            Branelor.StimulationTool.ConfigStimulationTool config = new Branelor.StimulationTool.ConfigStimulationTool
            {
                ShowMarkerPort = false,
                ShowDlgStimulusDefinitionStartStimulusMode = true,
                ShowSelectionViewButtonArtefactSuppression = false,
                ShowSelectionViewButtonDisplayActivityMap = false,
                ShowSelectionViewButtonDefineStimulus = false,
                ShowSelectionViewButtonSettings = true,
                ElectrodeAutoSize = false,
                ElectrodeSize = 28,
                ColorPanel = System.Drawing.Color.White,
                ColorToolBar = System.Drawing.Color.LightGray,
                ColorDisplayBackground = System.Drawing.Color.Black,
                ColorDisplayForeground = System.Drawing.Color.White,
                ShowDisplayGrid = false,
                DockPositionElectrodeSelectionViewToolBar = Branelor.StimulationTool.ConfigStimulationTool.EnDockPosition.Left,
                DockPositionStimulusDefinitionViewToolBar = Branelor.StimulationTool.ConfigStimulationTool.EnDockPosition.Right,
                UseIndividualStimulusColorsInDefinitionViewDisplays = true,
                //digital in, digital out and feedback labeling of the stimulator
                DigitalInputLabel = "Digital In",
                DigitalOutputLabel = "Digital Out",
                FeedbackLabel = "Feedback",
                DownloadAndStart = true,
                ToggleElectrodeSelection = true
            };

            // SetDefaultStimulators and PrepareForMIW take element [0] of this list and of the
            // feedback list as default ports, so neither list may be left empty.
            config.SelectableDigitalInputBits = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
            config.SelectableMarkerPortIDs = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
            config.SelectableFeedbackPortIDs = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7 };
            config.LineWidthPrimitive = 2;
            config.LineWidthSeriesStimulus = 2;
            config.LineWidthSeriesMarker = 3;
            config.LineWidthSeriesOverlay = 2;
            config.ExternalStimulationPanelVisible = false;
            config.MeaLayoutTitlePanelVisible = true;
            config.LabelsOnElectrodeVisible = true;
            config.ElectrodeLabelFontSize = 8;
            config.PathToStimulusPatternFiles = pathToStimulusFiles;
            config.SetElectrodeStyleCircles();
            // DacqStart is removed from the offered start modes for every device, before any
            // device-specific removals below.
            config.SelectableStartModes.Remove(Branelor.StimulationTool.SettingsStimulator.enStartMode.DacqStart);

            // For SCU devices the ScuInfo is filled with headstage data only in multi-instance
            // mode and only when the selected serial is found in HeadstageSettings; every other
            // path gets a default ScuInfo.
            if (deviceID.IsScuDevice())
            {
                // The null-conditional plus GetValueOrDefault(false) treats a missing
                // Me2100Settings as not being in multi-instance mode.
                if ((deviceID.Me2100Settings?.IsMe2100MultiInstanceMode).GetValueOrDefault(false))
                {
                    string scuSerial = deviceID.Me2100Settings.SelectedMultiInstanceSerialNumber;
                    Me2100HeadstageSetting selectedHeadstage;
                    if (deviceID.Me2100Settings.HeadstageSettings.TryGetValue(scuSerial, out selectedHeadstage))
                    {
                        Branelor.StimulationTool.EnScuHeadstageId stimToolHeadstageId;
                        // Translates the device headstage enum into the tool's own enum; any
                        // headstage not listed maps to Invalid.
                        switch (selectedHeadstage.ScuHeadstageId)
                        {
                            case DeviceID.EnScuHeadstageId.Headstage12MW60M30: stimToolHeadstageId = Branelor.StimulationTool.EnScuHeadstageId.Id12MW60M30; break;
                            case DeviceID.EnScuHeadstageId.Headstage1e6SteelWires: stimToolHeadstageId = Branelor.StimulationTool.EnScuHeadstageId.Id1e6SteelWires; break;
                            case DeviceID.EnScuHeadstageId.HeadstagePt55MEA: stimToolHeadstageId = Branelor.StimulationTool.EnScuHeadstageId.HsPt55MEA; break;
                            case DeviceID.EnScuHeadstageId.HeadstageCMOS128A: stimToolHeadstageId = Branelor.StimulationTool.EnScuHeadstageId.HsCMOS128A; break;
                            case DeviceID.EnScuHeadstageId.HeadstageIDP128A: stimToolHeadstageId = Branelor.StimulationTool.EnScuHeadstageId.HsIDP128A; break;
                            case DeviceID.EnScuHeadstageId.HeadstageIDP128B: stimToolHeadstageId = Branelor.StimulationTool.EnScuHeadstageId.HsIDP128B; break;
                            case DeviceID.EnScuHeadstageId.HeadstageHsSp2S12RT75: stimToolHeadstageId = Branelor.StimulationTool.EnScuHeadstageId.HsSp2S12RT75; break;
                            default: stimToolHeadstageId = Branelor.StimulationTool.EnScuHeadstageId.Invalid; break;
                        }
                        config.ScuInfo = new Branelor.StimulationTool.ScuInfo(true, stimToolHeadstageId,
                            selectedHeadstage.SerialNumber, selectedHeadstage.HeadstageConnectorIndex);
                    }
                    else
                    {
                        config.ScuInfo = new Branelor.StimulationTool.ScuInfo();
                    }
                }
                else
                {
                    config.ScuInfo = new Branelor.StimulationTool.ScuInfo();
                }
                // SCU layout is 2 stimulators per headstage in 4 groups, so NumberOfStimulators
                // becomes 2 * 4 = 8.
                config.NumberOfStimulatorsPerHeadstage = NumberOfME2100StimulatorsPerHeadstage;
                config.NumberOfStimulatorGroups = 4;
                config.NumberOfStimulators = config.NumberOfStimulatorsPerHeadstage * config.NumberOfStimulatorGroups;

                // ME2100 devices show the external stimulation panel. Other SCU devices lose the
                // Event start mode when they sit on a multi-instance connector other than index 0.
                if (deviceID.IsMe2100Device())
                {
                    config.ExternalStimulationPanelVisible = true;
                }
                else
                {
                    var sconnectorIndex = deviceID.GetScuMultiInstanceHeadstageConnectorIndex();
                    var isNotFirstConnector = deviceID.IsScuMultiInstance() && sconnectorIndex != 0;
                    if (isNotFirstConnector) config.SelectableStartModes.Remove(Branelor.StimulationTool.SettingsStimulator.enStartMode.Event);
                }
            }
            else
            {
                config.ScuInfo = new Branelor.StimulationTool.ScuInfo();
            }

            // MEA21 and MEA21 Lite devices are limited to single electrode selection. A dual-mode
            // 16x150 adapter on virtual device 1 also loses the Event start mode.
            if (deviceID.IsMea21Device() || deviceID.IsMea21LiteDevice())
            {
                config.SingleElectrodeSelection = true;

                var adapterType  = deviceID.PropDeviceConfig.AdapterType;
                bool isMea21dualMode = adapterType == DeviceID.EnAdapterType.Mea21_16x150_Dualmode;
                int virtualDevice = deviceID.GetDeviceConfigVirtualDevice();
                if (isMea21dualMode && virtualDevice == 1)
                {
                    config.SelectableStartModes.Remove(Branelor.StimulationTool.SettingsStimulator.enStartMode.Event);
                }
            }

            // For 256-electrode devices the counts become 2 * 9 = 18, overwriting any SCU counts
            // set above, and the view is widened.
            if (deviceID.IsMea21_256Device())
            {
                /* MEA2100-256 uses 9 stimulators consisting of 2 electrodes each.
                 * Due to the possibility of mixing existing MEA layouts with
                 * user and custom layouts the actual number of electrodes and
                 * columns can change.
                */
                config.NumberOfStimulatorsPerHeadstage = 2;
                config.NumberOfStimulatorGroups = 9;
                config.NumberOfStimulators = config.NumberOfStimulatorsPerHeadstage * config.NumberOfStimulatorGroups;
                stimulatorViewModel.ElectrodeViewWidth = ExtendedElectrodeMeaViewWidth;

                /* the layout is stretched to fit the UI, mixing MEA and StimulationTool
                  coordinate system, to prevent display peculiarities, allow single
                  Stimulators only */

                config.SingleElectrodeSelection = true;
            }


            // The tool is created only once, and only then are its settings assigned into
            // StimulatorSettings; later calls leave both unchanged.
            if (stimulationTool == null)
            {
                stimulationTool = new Branelor.StimulationTool.StimulationTool(config, null);

                // add initial settings from XML
                ((StimulatorSettings)Settings).SettingsStimulationTool = stimulationTool.Settings;
            }
        }

        /// <summary>
        /// Gives the Common2100StimulatorSettings to be saved
        /// </summary>
        /// <returns>Settings in an xml string</returns>
        public override string GetInstrumentXmlString()
        {
            // Requires stg2100 to exist, which means SetDataFromXmlString or Initialize with a
            // non-null DeviceID must have run first; otherwise this throws.
            return stg2100.GetXmlString();
        }

        /// <summary>
        /// Loads Common2100StimulatorSettings to base class
        /// </summary>
        /// <param name="xmlSettingsNodeString"></param>
        /// <param name="pathToConfigFiles"></param>
        /// <param name="pathToCustomLayouts"></param>
        /// <returns>ResultTuple to check if worked</returns>
        public override Branelor.Tools.ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // Loads into the existing StimulatorSettings object; the name and list-mode updates
            // below run whether or not the load succeeded.
            var result = StimulatorSettings.LoadFromXmlString(xmlSettingsNodeString);

            UserDefinedInstrumentName = Settings.UserDefinedName;
            if (stimulatorViewModel != null)
            {
                stimulatorViewModel.UserDefinedInstrumentName = Settings.UserDefinedName;
                ((StimulatorViewModel)stimulatorViewModel).SetListModeOn(StimulatorSettings.SettingsStimulationTool.ListModeEnabled, true);
            }

            // Only a successful load pushes the combined artefact suppression into the tool and
            // sets isDeserialized. That flag makes Initialize replay the restored stimulators
            // instead of creating defaults, and this path needs stimulationTool to exist already.
            if (result.IsOK())
            {
                Branelor.StimulationTool.SettingsStimulator.enArtefactSuppression artefactSuppression = GetArtefactSuppression(StimulatorSettings.DedicatedStimulationElectrodes, StimulatorSettings.Blanking);
                stimulationTool.SetArtefactSuppression(artefactSuppression);

                isDeserialized = true;
            }
            return result;
        }

        /// <summary>
        /// Converts the two artefact suppression options to the ConfigStimulationTool enum.
        /// </summary>
        /// <param name="dedicated">if true, dedicated option used</param>
        /// <param name="blanking">if true, blanking option used</param>
        /// <returns>Enum of combined artefact suppression options</returns>
        private Branelor.StimulationTool.SettingsStimulator.enArtefactSuppression GetArtefactSuppression(bool dedicated, bool blanking)
        {
            // Maps the two flags to one enum: (true, true) gives DedicatedAndBlanking, (false,
            // true) gives Blanking, (true, false) gives Dedicated, and (false, false) stays None.
            var artefactSuppression = Branelor.StimulationTool.SettingsStimulator.enArtefactSuppression.None;

            if (dedicated && blanking)
                artefactSuppression = Branelor.StimulationTool.SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking;
            else if (blanking)
                artefactSuppression = Branelor.StimulationTool.SettingsStimulator.enArtefactSuppression.Blanking;
            else if (dedicated)
                artefactSuppression = Branelor.StimulationTool.SettingsStimulator.enArtefactSuppression.Dedicated;

            return artefactSuppression;
        }

        /// <summary>
        /// Loads StimulatorMEA2100 stg2100 to class.
        /// </summary>
        /// <param name="instrumentDataString">config data to be fed</param>
        /// <returns> result tuple to check if worked</returns>
        public override Branelor.Tools.ResultTuple SetDataFromXmlString(string instrumentDataString)
        {
            // Test mode comes from the view model and is false when there is no view model; the
            // new device object replaces stg2100 before parsing starts.
            var testMode = stimulatorViewModel != null ? stimulatorViewModel.TestModeEnabled : false;
            stg2100 = new JaldeVia.StimulatorMEA2100(testMode, DefaultStimulationElectrode);

            try
            {
                // Any exception from parsing or from DeviceIDLoaded becomes a fail tuple carrying
                // the exception message; stg2100 still refers to the new object afterwards.
                stg2100.FromXmlString(instrumentDataString);
                stg2100.DeviceIDLoaded();

                // If the tool is created here, it is created with a null stimulus file path.
                // Initialize then skips PrepStimTool, so the path it receives is not applied.
                if (stimulationTool == null)
                    PrepStimTool(stg2100.DeviceID, null);
            }
            catch (Exception e)
            {
                return Branelor.Tools.ResultTuple.CreateFailTuple(e.Message);
            }
            return Branelor.Tools.ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Keeps the view model's displayed name in step with the instrument name.
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            stimulatorViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Loads the UI for the Stimulator.
        /// </summary>
        /// <returns>user control</returns>
        protected override System.Windows.FrameworkElement LoadUI()
        {
            // The window gets the tool and uses the view model as DataContext; the reference is
            // kept so stimulus selection events can update its label.
            _uiWindow = new StimulatorUI(stimulationTool) { DataContext = stimulatorViewModel };

            return _uiWindow;
        }

        public override void EnableUserInput(bool enable)
        {
            // Acts only when blocking during recording is configured; with the setting off, calls
            // leave the tool's input state unchanged.
            if (StimulatorSettings.BlockUserInputWhileRecording)
            {
                stimulationTool.AllowUserInput(enable, enable, true);
            }
        }

        protected override void StimulationTool_EvtStimulusSelection(Branelor.StimulationTool.StimulationTool.StimulusSelectionEventArgs obj)
        {
            // Does nothing while no window is open. A negative SelectedStimulusID means nothing is
            // selected, so the "No stimulus selected." text is shown.
            if (_uiWindow != null)
                if (obj.SelectedStimulusID < 0)
                {
                    _uiWindow.labelDefineStimulus.Content = "No stimulus selected.";
                }
                else
                {
                    _uiWindow.labelDefineStimulus.Content = $"Define Stimulus {obj.SelectedStimulusName}";
                }
        }

        protected override void StimulationTool_EvtExternalStimulationElectrode(ValueTuple<bool, int> elTuple)
        {
            // Forwards the tool's (flag, electrode) tuple to the device object unchanged, so
            // stg2100 must exist when the tool raises this event.
            stg2100.SetExternalStimulationElectrode(elTuple);
        }

        protected override void UiWindowClosing()
        {
            // Dropping the reference stops later stimulus selection events from writing to a
            // closed window.
            _uiWindow = null;
        }

        /// <summary>
        /// Determines the number of stimulators based on Device ID
        /// </summary>
        /// <param name="devID">MEA Type</param>
        /// <returns>Number of stims to be used</returns>
        private int GetNumberOfStims(DeviceID devID)
        {
            // SCU is checked first, so SCU devices get 4 * 2 = 8. Otherwise 256-electrode devices
            // get 18, and all other devices get 3.
            var isScu = devID.IsScuDevice();
            if (isScu) return 4 * NumberOfME2100StimulatorsPerHeadstage; //(for headstage selection)
            else if (devID.IsMea21_256Device()) return MeaLayoutElectrodeRows;
            else return TotalAvailableStimulators;
        }

        /// <summary>
        /// Initializes a plugin instance into the system.
        /// </summary>
        /// <param name="deviceID">Device ID of the MEA</param>
        /// <param name="devManager">reference to device Manager</param>
        /// <param name="dataAcquisitionTickInMicroSec">data rate information</param>
        /// <param name="currentMeaLayout">current MEA</param>
        /// <param name="tsNumbers">used TS</param>
        /// <param name="pathToStimulusFiles">path to all stimluses</param>
        /// <returns>OK tuple or fail message</returns>
        public Branelor.Tools.ResultTuple Initialize(DeviceID deviceID, JaldeVia.DeviceManager devManager, long dataAcquisitionTickInMicroSec, ValueTuple<MeaLayout, int> currentMeaLayout, List<int> tsNumbers, string pathToStimulusFiles)
        {
            // Creates the tool only if neither SetDataFromXmlString nor an earlier call created
            // it, so pathToStimulusFiles matters only on that first creation.
            if (stimulationTool == null)
            {
                PrepStimTool(deviceID, pathToStimulusFiles);
            }
            // The global switch overrides any single-electrode restriction set in PrepStimTool.
            if (GlobalEnvironment.MultipleStimulationElectrodes)
            {
                stimulationTool.Configuration.SingleElectrodeSelection = false;
            }
            // Unhooks and disconnects the old device object before a new one may replace it, so
            // its events no longer reach this instance.
            if (stg2100 != null)
            {
                UnsubscribeFromStgEvents(stg2100);
                if (stg2100.IsConnected())
                {
                    stg2100.Disconnect();
                }
            }
            // Detaching from the previous manager first prevents the handlers from being attached
            // twice when Initialize runs again with the same manager.
            if (_deviceManager != null)
            {
                _deviceManager.EvtDeviceArrival -= new Action<Branelor.DeviceTools.DeviceID>(DeviceManager_EvtDeviceArrival);
                _deviceManager.EvtDeviceRemoval -= new Action<Branelor.DeviceTools.DeviceID>(DeviceManager_EvtDeviceRemoval);
            }
            if (deviceID != null)
            {
                // With a null deviceID the earlier stg2100 is kept and initialised again; on the
                // first call it is null and stg2100.Initialize below would throw.
                stg2100 = new JaldeVia.StimulatorMEA2100(GlobalEnvironment.TestMode, deviceID, false, false, 2);
            }
            // devManager must be non-null, because the subscriptions below dereference it.
            _deviceManager = devManager;
            _deviceManager.EvtDeviceArrival += new Action<Branelor.DeviceTools.DeviceID>(DeviceManager_EvtDeviceArrival);
            _deviceManager.EvtDeviceRemoval += new Action<Branelor.DeviceTools.DeviceID>(DeviceManager_EvtDeviceRemoval);
            if (tsNumbers != null)
            {
                RegisterTimeslots(tsNumbers);
            }

            // For 256-electrode devices the layout and array index are stored first, because
            // GetBestGuessAboutPlacedMea reads arrayIndex. The names dictionary it returns is not
            // used here.
            if (deviceID != null && deviceID.IsMea21_256Device())
            {
                meaLayout = currentMeaLayout.Item1;
                arrayIndex = currentMeaLayout.Item2;
                Dictionary<int, string> stimulatorNames = null;
                string layoutName = GetBestGuessAboutPlacedMea(meaLayout, ref stimulatorNames);
                RegisterMeasForStimulators(currentMeaLayout.Item1, layoutName);
            }

            // Initialize the stimulus and related configurations.
            Branelor.Tools.ResultTuple result;
            // Requires stg2100 to be set, either by the block above or by an earlier call; the
            // rest of the setup depends on whether initialization succeeds.
            DeviceResult initResult = stg2100.Initialize(false);
            if (initResult.IsOK())
            {
                InitializeConfiguratedStgDevice();

                stimulatorViewModel.TestModeEnabled = GlobalEnvironment.TestMode;

                // Restored path: SetExternalStimulationVisibility may first rebuild the stimulator
                // set. The selection and suppression buffers are then rebuilt from each
                // stimulator, while the start mode, trigger and feedback handlers push its port
                // settings to the device.
                if (isDeserialized)
                {
                    SetExternalStimulationVisibility(deviceID, currentMeaLayout.Item1, dataAcquisitionTickInMicroSec);

                    //init drawing of sites after deserialization
                    bufferSelection.Selection.Clear();
                    bufferSuppression.Clear();

                    foreach (var stimulator in stimulationTool.Settings.Stimulators.Values)
                    {
                        stimulator.DataAcquisitionTick = dataAcquisitionTickInMicroSec;
                        OnStimulationToolEvtStartMode(new Branelor.StimulationTool.SettingsStimulator.StartModeEventArgs(stimulator.StimulusID, stimulator.StartMode, stimulator.RetriggerAction));
                        OnStimulationToolEvtTriggerPort(new Branelor.StimulationTool.SettingsStimulator.TriggerPortEventArgs(stimulator.StimulusID, stimulator.TriggerPortID));
                        OnStimulationToolEvtFeedbackPort(new Branelor.StimulationTool.SettingsStimulator.FeedbackPortEventArgs(stimulator.StimulusID, stimulator.FeedbackPortID));
                        stimulator.UpdateStimulus();
                        bufferSelection.Selection.Add(stimulator.StimulusID, stimulator.Sites);
                        bufferSuppression.Add(stimulator.StimulusID, stimulator.ArtefactSuppression);
                    }
                    stimulationTool.SetDataAcquisitionTick(dataAcquisitionTickInMicroSec);
                    // List mode is restored only for MEA21 devices, or for 256-electrode devices
                    // that are also ME2100 or LP devices.
                    if (deviceID != null && (deviceID.IsMea21Device() || (deviceID.IsMea21_256Device() && deviceID.IsMe2100OrMea2100LpDevice())))
                        SetListMode(StimulatorSettings.IsListModeActive);
                }
                else
                {
                    // Fresh path: default stimulators are created and the name becomes the device
                    // name plus " Stimulator"; with a null DeviceID both steps are skipped.
                    if (deviceID != null)
                        SetDefaultStimulators(deviceID, currentMeaLayout.Item1, dataAcquisitionTickInMicroSec);

                    if (deviceID != null)
                    {
                        stimulatorViewModel.UserDefinedInstrumentName = deviceID.DeviceName + " Stimulator";
                    }
                    stimulationTool.Settings.BlockUserInputWhileRecording = StimulatorSettings.BlockUserInputWhileRecording;
                }


                // Tool events are subscribed in both the success and failure branches, so the UI
                // stays wired even without a device.
                SubscribeToStimulationToolEvents();
                ((StimulatorViewModel)stimulatorViewModel).ListModeToggleEnabled = true; //enable LM button

                // Output capabilities come from the device properties, with the current and
                // voltage ranges cast to int.
                stimulationTool.SetStimulatorState(Branelor.StimulationTool.StimulationTool.enState.Idle);
                stimulationTool.SetOutputCapabilities((int)stg2100.Property.CurrentRange, stg2100.Property.CurrentResolution,
                                                      (int)stg2100.Property.VoltageRange, stg2100.Property.VoltageResolution);


                // Init Stimulation Tool GUI
                if (deviceID != null && deviceID.IsScuMultiInstance())
                {
                    int superConnectorIndex = deviceID.GetScuMultiInstanceHeadstageConnectorIndex();
                    ApplySelectedMeaArray(currentMeaLayout.Item1, currentMeaLayout.Item2, superConnectorIndex);
                }
                else
                {
                    ApplySelectedMeaArray(currentMeaLayout.Item1, currentMeaLayout.Item2, currentMeaLayout.Item2);
                }

                if (isDeserialized)
                {
                    // Replays the buffers filled above so the restored electrode selections and
                    // suppression reach the device after the layout is applied.
                    OnStimulationToolEvtSelection(new Branelor.StimulationTool.StimulationTool.SelectionEventArgs(bufferSelection, bufferSuppression, true));
                }

                stimulationTool.SetDataAcquisitionTick(dataAcquisitionTickInMicroSec);

                // Tool stimulator IDs are 1-based and device electrode indices are 0-based, so
                // stimulator 1 reads index 0.
                if (stg2100.IsConnected() && stg2100.DeviceID.IsMe2100Device())
                {
                    foreach (var stimulusID in stimulationTool.GetStimulatorIDs())
                    {
                        bool state = stg2100.GetExternalStimulationElectrode(stimulusID - 1);
                        stimulationTool.SetExternalStimulationEnabled(stimulusID, state);
                    }
                }

                result = Branelor.Tools.ResultTuple.CreateOkTuple();
            }
            else
            {
                // On failure the tool is not set to Idle, the device name shows "N/A", and the
                // device's message is returned in the fail tuple.
                SubscribeToStimulationToolEvents();
                stimulatorViewModel.StimDeviceName = "N/A";
                result = Branelor.Tools.ResultTuple.CreateFailTuple(initResult.Message);
            }

            // Device events are subscribed whichever branch ran, so a later arrival can still
            // reach the handlers.
            SubscribeToStgEvents(stg2100);
            ((StimulatorViewModel)stimulatorViewModel).EvtDisableBlankingChanged += OnDisableBlankingChanged;
            return result;
        }

        private void InitializeConfiguratedStgDevice()
        {
            // Shared by Initialize and by device arrival; sets the status, the displayed device
            // name and the tool state to Idle together, so stg2100 must be set.
            SendStatusChange(StgStatusChangedEventArgs.EnStgStatus.Idle);

            stimulatorViewModel.StimDeviceName = stg2100.DeviceID.DeviceName;

            stimulationTool.SetStimulatorState(Branelor.StimulationTool.StimulationTool.enState.Idle);
        }

        /// <summary>
        /// Tries to find available stimulators suitable for MEA being used in a Demo mode. If no preferred list is available, phantom stimulators are being reported.
        /// </summary>
        /// <param name="deviceID">The type of hardware being used (e.g. MEA2100, MEA60...)</param>
        /// <param name="currentMeaLayout">The current used MEALayout</param>
        /// <param name="dataAcquisitionTickInMicroSec">the acquisition frequency </param>
        private void SetDefaultStimulators(DeviceID deviceID, MeaLayout currentMeaLayout, long dataAcquisitionTickInMicroSec)
        {
            // Replaces stimulators 1 through GetNumberOfStims(deviceID) with default settings, for
            // example 1 to 8 on SCU devices.
            Branelor.StimulationTool.SettingsStimulator.enArtefactSuppression artefactSuppression;

            //get default stimulators in phantom Mode
            for (int stgNumber = 1; stgNumber <= GetNumberOfStims(deviceID); ++stgNumber)
            {
                string stgSerial;
                // Chooses each stimulator's serial by device type. MEA21, MEA21 Lite and
                // 256-electrode devices use the layout's MeaID, and ME2100 or LP devices use the
                // per-headstage guess. Because that check comes before the 256 check, a device
                // matching both takes the headstage guess, and any other device gets an empty
                // serial.
                if (deviceID.IsMea21Device())
                {
                    stgSerial = currentMeaLayout.MeaID;
                }
                else if (deviceID.IsMea21LiteDevice())
                {
                    stgSerial = currentMeaLayout.MeaID;
                }
                else if (deviceID.IsMe2100OrMea2100LpDevice())
                {
                    stgSerial = GetMethodBestGuessAboutHeadstageMea(deviceID, currentMeaLayout, stgNumber);
                }
                else if (deviceID.IsMea21_256Device())
                {
                    stgSerial = currentMeaLayout.MeaID;
                }
                else
                {
                    stgSerial = string.Empty;
                }

                // Defaults are no marker port (-1), Step protocol, DigitalInput start with
                // Restart, and the first selectable trigger and feedback ports; the output mode
                // follows the configured StgMode.
                Branelor.StimulationTool.SettingsStimulator stg = new Branelor.StimulationTool.SettingsStimulator(stgNumber)
                {
                    SerialNumber = stgSerial, //if new layout is loaded the choosen sites are not suitable!
                    AmplitudeFactor = 0, //as needed to build the stimulus here!
                    Loop = false,
                    MarkerPortID = -1, //ID starts from 0 to 15
                    Offset = 0,
                    OutputMode = StimulatorSettings.StgMode == M2100StimulatorSettings.enStgMode.Current ?
                    Branelor.StimulationTool.enOutputMode.Current : Branelor.StimulationTool.enOutputMode.Voltage,
                    RetriggerAction = Branelor.StimulationTool.SettingsStimulator.enRetriggerAction.Restart,
                    StartMode = Branelor.StimulationTool.SettingsStimulator.enStartMode.DigitalInput,
                    StimulatorProtocol = Branelor.StimulationTool.enStimulatorProtocol.Step,
                    Tick = 20,
                    TriggerPortID = stimulationTool.Configuration.SelectableDigitalInputBits[0], //ID starts from 0 to 15
                    FeedbackPortID = stimulationTool.Configuration.SelectableFeedbackPortIDs[0],
                    DataAcquisitionTick = dataAcquisitionTickInMicroSec,
                    ExternalStimulationElectrodeEnabled = false,
                };
                stimulationTool.SetStimulator(stg);
            }


            // Defaults always use blanking without dedicated electrodes, which
            // GetArtefactSuppression maps to Blanking.
            artefactSuppression = GetArtefactSuppression(false, true);


            stimulationTool.SetArtefactSuppression(artefactSuppression);

            //MIW
            StimulatorSettings.IsMultiLinearLayout = currentMeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;

            StimulatorSettings.IsMultiWellLayout = currentMeaLayout.GetNumberOfArrays() > 1;
        }

        /// <summary>
        /// Returns the serial assigned to stimulator stg. In ME2100 or LP multi-instance mode, only
        /// the stimulators on the selected connector get the first array's name; with connector 1
        /// and 2 per headstage, the offset is 2, so stimulators 3 and 4 match.
        /// </summary>
        private string GetMethodBestGuessAboutHeadstageMea(DeviceID deviceID, MeaLayout currentMeaLayout, int stg)
        {
            string stgSerial;
            if (deviceID.IsMe2100OrMea2100LpMultiInstance())
            {
                var connectorOffset = deviceID.GetScuMultiInstanceHeadstageConnectorIndex() * stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage;
                if (Enumerable.Range(connectorOffset + 1, stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage).ToList().Contains(stg))
                {
                    stgSerial = currentMeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First().ArrayName;
                }
                else
                {
                    // Stimulators outside the selected connector get an invalid serial built from
                    // their headstage number, for example stg 7 with 2 per headstage gives (7 - 1)
                    // / 2 + 1 = 4.
                    stgSerial = Me2100HeadstageSetting.MakeInvalidMe2100HeadstageSerialNumber((stg - 1) / stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage + 1);
                }
            }
            else
            {
                // Without multi-instance mode the array index is (stg - 1) / perHeadstage, so
                // stimulator 5 with 2 per headstage maps to array 2.
                stgSerial = currentMeaLayout.GetArrayNameFromArrayIndex((stg - 1) / stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage);
            }

            return stgSerial;
        }

        public void SetSelectedMeaLayout(MeaLayout layout, int selectedArrayIndex, int connectorIndex)
        {
            // erase all sites
            if (!isDeserialized)
            {
                foreach (var stim in stimulationTool.Settings.Stimulators.Values)
                {
                    stim.RemoveSites();
                }
            }

            // apply layout
            ApplySelectedMeaArray(layout, selectedArrayIndex, connectorIndex);
        }

        /// <summary>
        /// Unlike SetSelectedMeaLayout, switching the array never clears existing sites.
        /// </summary>
        public void SetSelectedMeaArray(MeaLayout layout, int meaArrayIndex, int connectorIndex)
        {
            ApplySelectedMeaArray(layout, meaArrayIndex, connectorIndex);
        }

        private void ApplySelectedMeaArray(MeaLayout layout, int meaArrayIndex, int headstageConnector)
        {
            // The layout and array index must be stored first, because GetElectrodes and
            // GetBestGuessAboutPlacedMea read these fields.
            meaLayout = layout;
            arrayIndex = meaArrayIndex;

            // get available sites
            int rows;
            var electrodes = GetElectrodes(out rows);

            // The width only changes on 256-electrode devices; other devices keep the width
            // already set on the view model.
            if (stg2100?.DeviceID.IsMea21_256Device() == true)
            {
                if (meaLayout.MeaID == "MEA_6Well_S_MEA2100_252_6")
                    stimulatorViewModel.ElectrodeViewWidth = ExtendedElectrodeMeaViewWidth + 80;
                else
                    stimulatorViewModel.ElectrodeViewWidth = ExtendedElectrodeMeaViewWidth;
            }

            // calc view heights from number of columns and rows
            int width = (rows + 2) * stimulationTool.Configuration.ElectrodeSize + 30; //+2 for labeling row and column

            if (width > stimulatorViewModel.ElectrodeViewWidth + 30) //+30 for border of MEA
                stimulatorViewModel.ElectrodeViewHeight = width;
            else
                stimulatorViewModel.ElectrodeViewHeight = stimulatorViewModel.ElectrodeViewWidth + 30 + 100; //+100 for buttons place and layout info

            // mea21-256
            Dictionary<int, string> stimulatorNames = null;
            var layoutName = GetBestGuessAboutPlacedMea(layout, ref stimulatorNames);

            // Until a device object exists, the layout is stored but not passed to the tool.
            if (stg2100 != null)
            {
                // set layout
                if (stg2100.DeviceID.IsScuDevice())
                {

                    // SCU devices pass the names and the headstage connector. 256-electrode
                    // devices first register timeslots for multi-array layouts and then pass the
                    // array index. Other devices pass no names and index 0.
                    stimulationTool.SetLayout(electrodes, layout.MeaID, layoutName, stimulatorNames, headstageConnector);
                }
                else if (stg2100.DeviceID.IsMea21_256Device())
                {
                    RegisterMeasForStimulators(layout, layoutName);
                    stimulationTool.SetLayout(electrodes, layout.MeaID, layoutName, stimulatorNames, arrayIndex);
                }
                else
                {
                    //not saved for all devices because of serialization issues
                    stimulationTool.SetLayout(electrodes, layout.MeaID, layoutName, null, 0);
                }
            }
        }

        private List<InfoSite> GetElectrodes(out int rows)
        {
            List<InfoSite> electrodeList = new List<InfoSite>();
            rows = 0;
            // Walks the electrodes of the current array and returns one site per usable electrode;
            // an array with no electrodes yields an empty list and rows = 0.
            foreach (MeaElectrode meaElectrode in meaLayout.Electrodes(arrayIndex))
            {
                // get ID from layout
                int id = meaLayout.GetHardwareID(arrayIndex, meaElectrode.ID);

                // remove external stim electrode
                if (id == 14 && stg2100 != null &&
                    (stg2100.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Mea21_16x150 ||
                    stg2100.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Mea21_16x150_Dualmode))
                    continue;

                // Only Regular and StimulationOnly electrodes become selectable sites; every other
                // electrode type is left out.
                if (meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.Regular ||
                    meaElectrode.ElectrodeType == MeaElectrode.EnElectrodeType.StimulationOnly)
                {
                    var infoSite = new InfoSite
                    {
                        GridX = meaElectrode.GridColumn + 1, //for labeling of MEA axes
                        GridY = meaElectrode.GridRow + 1, //for labeling of MEA axes
                        ID = id,
                        Name = meaElectrode.Name,
                    };
                    electrodeList.Add(infoSite);

                    // calc rows for window height
                    if (infoSite.GridY > rows)
                        rows = infoSite.GridY;
                }
            }
            return electrodeList;
        }

        private string GetBestGuessAboutPlacedMea(MeaLayout layout, ref Dictionary<int, string> stimulatorNames)
        {
            // With several arrays, the layout name is the current array's name, and each
            // stimulator ID gets its position within its headstage as a label. For 2 per headstage
            // and 4 groups this gives 1:"1", 2:"2", 3:"1" and so on up to 8:"2".
            int numberOfArrangement = layout.GetNumberOfArrays();
            string layoutName;
            if (numberOfArrangement > 1)
            {
                string arrayName = layout.GetArrayNameFromArrayIndex(arrayIndex);
                layoutName = arrayName;
                stimulatorNames = new Dictionary<int, string>();


                for (int currentStgGroup = 0; currentStgGroup < stimulationTool.Configuration.NumberOfStimulatorGroups; currentStgGroup++)
                {
                    for (int i = 0; i < stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage; ++i)
                    {
                        stimulatorNames.Add(currentStgGroup * stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage + i + 1, $"{i + 1}");
                    }
                }
            }
            else
            {
                // For a single array the layout's MeaName is used and stimulatorNames is left as
                // passed in, which is null at every caller here.
                layoutName = layout.MeaName;
            }

            return layoutName;
        }

        private void RegisterMeasForStimulators(MeaLayout layout, string meaName)
        {
            // Only multi-array layouts register timeslots; a single array leaves the device's
            // stimulator mapping unchanged.
            int numberOfArrangement = layout.GetNumberOfArrays();
            if (numberOfArrangement > 1)
            {
                //find correct number of stimulators to be controlled in the headstage connector
                CheckNumberOfStimulatorsPerActiveConnector(meaName, numberOfArrangement);

                //find timeslots of active connected headstages to be used by each stimulator
                List<int> tsNumbers = Enumerable.ToList<int>(Enumerable.Range(0, numberOfArrangement * 2)); //2 stimulator per headstage
                List<int> stimulatorIDs = Enumerable.ToList<int>(Enumerable.Range(1, numberOfArrangement * 2));

                List<ValueTuple<int, int>> dictionaryOfInstrumentsInTS = Enumerable.ToList<ValueTuple<int, int>>(Enumerable.Zip<int, int, ValueTuple<int, int>>(tsNumbers, stimulatorIDs, (first, second) => new ValueTuple<int, int>(first, second)));

                stg2100.InitAvailableStimulatorsAndStimuli(dictionaryOfInstrumentsInTS);
            }
        }

        /// <summary>
        /// Helper function as a quick fix of a missing functionality on Device Control side.
        /// </summary>
        /// <param name="meaName"></param>
        /// <param name="numberOfArrays"></param>
        private void CheckNumberOfStimulatorsPerActiveConnector(string meaName, int numberOfArrays)
        {
            const int MEA21_YielPlugConfiguration = 6;
            const int MEA21_YielPlugConfigurationHs4 = 9;

            //quick fix as layout version 14 can not be read correctly
            if (numberOfArrays == MEA21_YielPlugConfiguration || numberOfArrays == MEA21_YielPlugConfigurationHs4)
            {
                return;
            }
            else if (stg2100.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Mea21_16x150 ||
                stg2100.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Mea21_16x150_SteelWorkaround ||
                stg2100.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Mea21_16x150_Dualmode && numberOfArrays == 1)
            {
                return; // the default is 2 stimulators per headstage with 16x150 adapter MEA, the actual stimulator assignments depends on the type of headstage plugged in!
            }
            else if (stg2100.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Mea21_30_120)
            {
                return;
            }
            else if (stg2100.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Mea21_60_200)
            {
                return;
            }
            else if (stg2100.DeviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType.Mea21_11x200)
            {
                return;
            }
        }

        private void DeviceManager_EvtDeviceArrival(DeviceID deviceID)
        {
            // Ignores any device that is not exactly the stored one; removal, by contrast, matches
            // without comparing the virtual device.
            if (stg2100 == null || !stg2100.DeviceID.Equals(deviceID))
                return;

            // SCU devices re-register timeslots from the arriving device's stimulator infos. In
            // multi-instance mode only the infos with the selected serial are used.
            var isTriggerChannelAvailable = deviceID.IsScuDevice();
            if (isTriggerChannelAvailable)
            {
                var meaSerials = deviceID.Me2100Settings.GetMe2100StgInfos();

                if (deviceID.IsScuMultiInstance())
                {
                    var filteredInfos = meaSerials.Where(i => i.SerialNumber == deviceID.Me2100Settings.SelectedMultiInstanceSerialNumber).ToList();
                    var instrumentsInTs = filteredInfos.Select(w2100StgInfo => w2100StgInfo.TimeslotNumber).ToList(); //StgInfo => ts
                    RegisterTimeslots(instrumentsInTs);
                }
                else //scu monolithic
                {
                    var instrumentsInTs = meaSerials.Select(i => i.TimeslotNumber).ToList(); //StgInfo => ts
                    RegisterTimeslots(instrumentsInTs);
                }
            }


            // Copies the arriving headstage settings into the stored DeviceID before
            // Initialize(true), so the device starts with the current headstage data.
            stg2100.DeviceID.Me2100Settings.HeadstageSettings = deviceID.Me2100Settings.HeadstageSettings;

            if (stg2100.Initialize(true).IsOK())
            {
                InitializeConfiguratedStgDevice();
                // The buffers are filled only for restored settings that have not been buffered
                // yet; otherwise the existing buffers are replayed as they are.
                bool fillBuffers = isDeserialized && bufferSelection.Selection.Count == 0;

                foreach (var stimulator in stimulationTool.Settings.Stimulators.Values)
                {
                    // Each stimulator's marker, start mode, trigger and feedback settings are
                    // pushed again, and its stimulus is rebuilt only when it has at least one
                    // primitive.
                    OnStimulationToolEvtMarkerPort(new Branelor.StimulationTool.SettingsStimulator.MarkerPortEventArgs(stimulator.StimulusID, stimulator.MarkerPortID));
                    OnStimulationToolEvtStartMode(new Branelor.StimulationTool.SettingsStimulator.StartModeEventArgs(stimulator.StimulusID, stimulator.StartMode, stimulator.RetriggerAction));
                    OnStimulationToolEvtTriggerPort(new Branelor.StimulationTool.SettingsStimulator.TriggerPortEventArgs(stimulator.StimulusID, stimulator.TriggerPortID));
                    OnStimulationToolEvtFeedbackPort(new Branelor.StimulationTool.SettingsStimulator.FeedbackPortEventArgs(stimulator.StimulusID, stimulator.FeedbackPortID));

                    if (stimulator.GetPrimitiveCount() > 0)
                    {
                        stimulator.UpdateStimulus();
                    }
                    if (fillBuffers)
                    {
                        bufferSelection.Selection.Add(stimulator.StimulusID, stimulator.Sites);
                        bufferSuppression.Add(stimulator.StimulusID, stimulator.ArtefactSuppression);
                    }
                }

                // Reapplies the electrode selection and suppression to the reconnected device.
                OnStimulationToolEvtSelection(new Branelor.StimulationTool.StimulationTool.SelectionEventArgs(bufferSelection, bufferSuppression, true));

                SendStatusChange(StgStatusChangedEventArgs.EnStgStatus.Idle);

                // On ME2100 devices, the device's external electrode state is read back for each
                // 1-based stimulator ID, using index ID - 1.
                if (stg2100.DeviceID.IsMe2100Device())
                {
                    //update port and negative terminal toggle state
                    foreach (var stimulusID in stimulationTool.GetStimulatorIDs())
                    {
                        bool newState = stg2100.GetExternalStimulationElectrode(stimulusID - 1); // stimulatorID here are 1-8
                        stimulationTool.SetExternalStimulationEnabled(stimulusID, newState);
                    }
                }

                // List mode on the tool is reset after arrival, and the toggle disabled on removal
                // is enabled again. If Initialize(true) fails, none of these steps run and the
                // removal state stays.
                if (((StimulatorViewModel)stimulatorViewModel).ListModeOn)
                    stimulationTool.ResetListModeAfterDeviceArrival();

                // Enable LM Button in UI
                ((StimulatorViewModel)stimulatorViewModel).ListModeToggleEnabled = true;
            }
        }

        private void DeviceManager_EvtDeviceRemoval(DeviceID deviceID)
        {
            // Matches the stored device ignoring the virtual device. It disconnects, marks the
            // tool Disconnected, shows "N/A", reports the status and disables the list-mode
            // toggle.
            if (stg2100 != null && stg2100.DeviceID.EqualsWithoutVirtualDevice(deviceID))
            {
                stg2100.DisconnectAfterRemoval();
                stimulationTool.SetStimulatorState(Branelor.StimulationTool.StimulationTool.enState.Disconnected);

                stimulatorViewModel.StimDeviceName = "N/A";
                SendStatusChange(StgStatusChangedEventArgs.EnStgStatus.Disconnected);

                // Disable LM Button in UI
                ((StimulatorViewModel)stimulatorViewModel).ListModeToggleEnabled = false;
            }
        }

        /// <summary>
        /// The flag value is not read; the change only triggers a replay of the current selection.
        /// </summary>
        private void OnDisableBlankingChanged(bool obj)
        {
            // Uses fresh buffers built from the tool's present stimulators, so bufferSelection and
            // bufferSuppression are left untouched.
            Branelor.StimulationTool.ElectrodeSelection bufferSelectionFromDlg = new Branelor.StimulationTool.ElectrodeSelection();
            Dictionary<int, Branelor.StimulationTool.SettingsStimulator.enArtefactSuppression> bufferSuppressionFromDlg = new Dictionary<int, Branelor.StimulationTool.SettingsStimulator.enArtefactSuppression>();

            // get current selection from selection dialog
            foreach (var stimulator in stimulationTool.Settings.Stimulators.Values)
            {
                bufferSelectionFromDlg.Selection.Add(stimulator.StimulusID, stimulator.Sites);
                bufferSuppressionFromDlg.Add(stimulator.StimulusID, stimulator.ArtefactSuppression);
            }

            OnStimulationToolEvtSelection(new Branelor.StimulationTool.StimulationTool.SelectionEventArgs(bufferSelectionFromDlg, bufferSuppressionFromDlg, true));
        }

        /// <summary>
        /// Registers timeslots to allow the user to add stimulators based on selection
        /// </summary>
        /// <param name="tsNumbers">Timeslots to by registered</param>
        private void RegisterTimeslots(List<int> tsNumbers)
        {
            // Requires stg2100 to be set, because the mapping is handed straight to the device
            // object.
            List<ValueTuple<int, int>> tsToInstrumentIDs = RegisterTimeslotsForStimulators(tsNumbers);
            stg2100.InitAvailableStimulatorsAndStimuli(tsToInstrumentIDs);
        }

        private List<ValueTuple<int, int>> RegisterTimeslotsForStimulators(List<int> tsNumbers)
        {
            // Each timeslot yields two stimulator slots, ts * 2 and ts * 2 + 1, and entries of -1
            // are skipped. For [0, 2, -1] this gives [0, 1, 4, 5].
            var tsNumbersForStimulators = new List<int>();
            foreach(var ts in tsNumbers)
            {
                if (ts == -1)
                    continue;

                tsNumbersForStimulators.Add(ts * 2); //stimulator1 from ts[0] for stimulator2 from ts[1]
                tsNumbersForStimulators.Add(ts * 2 + 1);

            }            
            // IDs are the slot plus one, so [0, 1, 4, 5] pair up as (0, 1), (1, 2), (4, 5), (5,
            // 6).
            var instrumentIds = Enumerable.Select< int, int>(tsNumbersForStimulators, i => i + 1).ToList(); //+1 for BRANELOR_CC

            return Enumerable.ToList<ValueTuple<int, int>>(Enumerable.Zip<int, int, ValueTuple<int, int>>(tsNumbersForStimulators, instrumentIds, (first, second) => new ValueTuple<int, int>(first, second)));
        }

        private void SetExternalStimulationVisibility(DeviceID deviceID, MeaLayout currentMeaLayout, long dataAcquisitionTickInMicroSec)
        {
            // A null DeviceID or layout returns before the layout flags are updated.
            if (deviceID == null)//avoid to load memento with devicelist
                return;

            if (currentMeaLayout == null) //avoid to restore LM settings  
                return;

            // Devices with variant headstages also return early with the flags unchanged unless
            // the layout has multi-linear info.
            bool hasVariantHeadstages = deviceID.HasVariantHeadstages();
            if (hasVariantHeadstages)
            {
                if (currentMeaLayout.MultiWellInfo.MultiLinearLayoutInfo == null)
                    return;
            }

            // MEA21, MEA21 Lite and 256-electrode devices, and any device that is not ME2100 or
            // LP, only get their flags updated below.
            bool isMEA21_220Hardware = deviceID.IsMea21Device();
            if (!isMEA21_220Hardware)
            {
                bool isMEA21_60Hardware = deviceID.IsMea21LiteDevice();
                if (isMEA21_60Hardware || deviceID.IsMea21_256Device())
                {
                    //always on from app start!
                }
                else if (deviceID.IsMe2100OrMea2100LpDevice())
                {
                    // In multi-instance mode, a non-MIW layout is realigned with PrepareForMIW
                    // when the previous layout was not MIW, and otherwise gets defaults; an MIW
                    // layout always gets defaults.
                    if (deviceID.IsMe2100OrMea2100LpMultiInstance()) //ME2100 & ME2100-LP
                    {
                        if (currentMeaLayout.MultiWellInfo.MultiLinearLayoutInfo == null) // Single MEAs like 30/200 MEA etc.                            
                        {
                            if (!StimulatorSettings.IsMultiLinearLayout)
                                PrepareForMIW(deviceID, currentMeaLayout, dataAcquisitionTickInMicroSec); //prepare the LM for restored MIW layouts                            
                            else
                                SetDefaultStimulators(deviceID, currentMeaLayout, dataAcquisitionTickInMicroSec);
                        }
                        else
                        {
                            SetDefaultStimulators(deviceID, currentMeaLayout, dataAcquisitionTickInMicroSec); //Set default stimulators at least with MIW connected even if hardware switches lagging behind with different stimulators                        
                        }
                    }
                    else
                    {
                        // Outside multi-instance mode, an MIW layout is realigned only when the
                        // previous layout was also MIW; every other case gets default stimulators.
                        if (currentMeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null) //MIW layouts
                        {
                            if (StimulatorSettings.IsMultiLinearLayout)
                                PrepareForMIW(deviceID, currentMeaLayout, dataAcquisitionTickInMicroSec);
                            else
                                SetDefaultStimulators(deviceID, currentMeaLayout, dataAcquisitionTickInMicroSec);
                        }
                        else
                        {
                            SetDefaultStimulators(deviceID, currentMeaLayout, dataAcquisitionTickInMicroSec);
                        }
                    }
                }
            }

            // Records the current layout kind so the next call compares against it.
            StimulatorSettings.IsMultiLinearLayout = currentMeaLayout.MultiWellInfo.MultiLinearLayoutInfo != null;

            StimulatorSettings.IsMultiWellLayout = currentMeaLayout.GetNumberOfArrays() > 1;

        }

        private void PrepareForMIW(DeviceID deviceID, MeaLayout currentMeaLayout, long dataAcquisitionTickInMicroSec)
        {
            // Keeps only stimulators whose serial is a valid headstage serial, then clears all
            // stimulators and renumbers from 1 group by group.
            var realStimulators = Enumerable.ToList<Branelor.StimulationTool.SettingsStimulator>(Enumerable.Where<Branelor.StimulationTool.SettingsStimulator>(stimulationTool.Settings.Stimulators.Values, (Branelor.StimulationTool.SettingsStimulator i) => Branelor.DeviceTools.Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(i.SerialNumber)));
            stimulationTool.Settings.Stimulators.Clear();
            const int minimumEmptyStimulatorId = 1; //startvalue for invalid stimulators - BRANELOR Control for MIW reported invalid STG marked as "-" in StimulatorPage
            var newStimulatorCounter = minimumEmptyStimulatorId;

            for (int i = 0; i < stimulationTool.Configuration.NumberOfStimulatorGroups; i++)
            {
                // Each group's serial is looked up with the next free ID, so the guess follows the
                // renumbered positions rather than the old IDs.
                var currentHs = GetMethodBestGuessAboutHeadstageMea(deviceID, currentMeaLayout, newStimulatorCounter);
                var realStimulator = realStimulators.Where(s => s.SerialNumber == currentHs).ToList();
                var orderedStimulators = realStimulator.OrderBy(s => s.StimulusID).ToList<Branelor.StimulationTool.SettingsStimulator>();
                // Matching stimulators are copied in old ID order under consecutive new IDs. A
                // group with more or fewer matches than perHeadstage shifts the IDs of every later
                // group.
                if (orderedStimulators.Any())
                {
                    // The first matching stimulator's suppression is set after its group is
                    // copied; a later group with matches sets its own value after that.
                    var oldArtefactSuppression = orderedStimulators.First().ArtefactSuppression;

                    foreach (var stimulator in orderedStimulators)
                    {
                        Branelor.StimulationTool.SettingsStimulator updatedStimulator = new Branelor.StimulationTool.SettingsStimulator(newStimulatorCounter)
                        {
                            SerialNumber = stimulator.SerialNumber,
                            //copy settings
                            StimulatorProtocol = stimulator.StimulatorProtocol,
                            OutputMode = stimulator.OutputMode,
                            OutputRestriction = stimulator.OutputRestriction,
                            Tick = stimulator.Tick,
                            Range = stimulator.Range,
                            Resolution = stimulator.Resolution,
                            AmplitudeFactor = stimulator.AmplitudeFactor,
                            Offset = stimulator.Offset,
                            Loop = stimulator.Loop,
                            MarkerPortID = stimulator.MarkerPortID,
                            StartMode = stimulator.StartMode,
                            TriggerPortID = stimulator.TriggerPortID,
                            FeedbackPortID = stimulator.FeedbackPortID,
                            RetriggerAction = stimulator.RetriggerAction,
                            ExternalStimulationElectrodeEnabled = stimulator.ExternalStimulationElectrodeEnabled,
                        };

                        // Each primitive is recreated with the same type at the same index and
                        // then deep-copied from the old one.
                        for (var ch = 0; ch < stimulator.GetPrimitiveCount(); ++ch)
                        {
                            var primitive = stimulator.GetPrimitive(ch);
                            updatedStimulator.AddPrimitive(ch, primitive.PrimitiveType);
                            updatedStimulator.GetPrimitive(ch).DeepCopy(primitive);
                        }

                        // Offsets use integer division before multiplying by 64; with 2 per
                        // headstage, old ID 5 gives 128 and new ID 3 gives 64.
                        var oldConnector = (stimulator.StimulusID - 1) / stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage * 64;
                        var newConnector = (newStimulatorCounter - 1) / stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage * 64;

                        List<InfoSite> newSites = new List<InfoSite>();

                        foreach (var site in stimulator.Sites)
                        {
                            InfoSite newSite = new InfoSite()
                            {
                                GridX = site.GridX,
                                GridY = site.GridY,
                                ID = deviceID.IsMe2100OrMea2100LpMultiInstance() ? site.ID : (site.ID - oldConnector) + newConnector, // normalise MEA ID for invalid MEAs connected in MIW configuration
                                Name = site.Name,
                                X = site.X,
                                Y = site.Y
                            };
                            newSites.Add(newSite);
                        }
                        updatedStimulator.AddSites(newSites, false);

                        stimulationTool.SetStimulator(updatedStimulator);
                        newStimulatorCounter++;
                    }
                    stimulationTool.SetArtefactSuppression(oldArtefactSuppression);
                }
                else
                {
                    // A group with no valid match gets perHeadstage default stimulators carrying
                    // that group's serial.
                    for (int stgIndex = 0; stgIndex < stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage; stgIndex++)
                    {
                        Branelor.StimulationTool.SettingsStimulator updatedStimulator = new Branelor.StimulationTool.SettingsStimulator(newStimulatorCounter)
                        {
                            SerialNumber = currentHs, //if new layout is loaded the choosen sites are not suitable!
                            AmplitudeFactor = 0, //as needed to build the stimulus here!
                            Loop = false,
                            MarkerPortID = -1, //ID starts from 0 to 15
                            Offset = 0,
                            OutputMode = StimulatorSettings.StgMode == M2100StimulatorSettings.enStgMode.Current ?
                            Branelor.StimulationTool.enOutputMode.Current : Branelor.StimulationTool.enOutputMode.Voltage,
                            RetriggerAction = Branelor.StimulationTool.SettingsStimulator.enRetriggerAction.Restart,
                            StartMode = Branelor.StimulationTool.SettingsStimulator.enStartMode.DigitalInput,
                            StimulatorProtocol = Branelor.StimulationTool.enStimulatorProtocol.Step,
                            Tick = 20,
                            TriggerPortID = stimulationTool.Configuration.SelectableDigitalInputBits[0], //ID starts from 0 to 15
                            FeedbackPortID = stimulationTool.Configuration.SelectableFeedbackPortIDs[0],
                            DataAcquisitionTick = dataAcquisitionTickInMicroSec,
                            ExternalStimulationElectrodeEnabled = false,
                        };

                        stimulationTool.SetStimulator(updatedStimulator);
                        newStimulatorCounter++;
                    }
                }
            }
        }

        public override void SetDigitalOutBitToStimulusID(List<BitInfo> bitInfos)
        {
        }

        /// <summary>
        /// Alternative handling of stimulus                                         
        /// </summary>                                 
        public void SetListMode(bool enabled)
        {
            // The tool switches first, then each stimulator's start mode, trigger and feedback
            // ports and its retrigger action are translated to device enums, keyed by stimulator
            // ID.
            stimulationTool.SetListMode(enabled);

            //Init the StimulatorMEA2100's start mode lookup, necessary to prevent brute force matching
            var startModes = new Dictionary<int, (JaldeVia.StimulatorMEA2100.enStartMode, JaldeVia.StimulatorMEA2100.EnRetriggerAction)>();
            foreach (var kvp in stimulationTool.Settings.Stimulators)
            {
                var startMode = TranslateStimToolStartModeToStgStartMode(kvp.Value.StartMode, kvp.Value.TriggerPortID, kvp.Value.FeedbackPortID);
                var retriggerAction = M2100StimulatorBase.TranslateStimToolRetriggerToStgRetrigger(kvp.Value.RetriggerAction);

                startModes.Add(kvp.Key, (startMode, retriggerAction));
            }
            // The device receives the lookup along with the flag; stg2100 must be set, and the
            // flag is saved in settings before listeners are notified.
            stg2100.SetListMode(enabled, startModes);

            this.StimulatorSettings.IsListModeActive = enabled;

            OnEvtListModeActivated(enabled);
        }
    }
}

/*
 * Places an instrument on a diagram node, matches its saved device against what is connected, and
 * loads the instrument's settings by kind. HandleNodeReplaceAndSelection chooses the device ID and
 * checks the SCU instance modes against the application settings. It then fills the node and calls
 * LoadExperimentSetup, which branches on device category or unique name into the acquisition,
 * stimulator, recorder, replayer, sweeps and event-detector setup. The acquisition-loaded and
 * stimulator-loaded flags it reports mark the node as connected. Handlers subscribed during
 * loading pass sweep counters, event LEDs and export errors on to view models or the UI
 * dispatcher. Shutdown stops all instruments and ends the dispatcher on its own thread, and the
 * dispatcherStopped flag makes any later request return at once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;
using System.Threading.Tasks;

using Branelor.DeviceTools;
using Branelor.Tools;

using NorneMex.Core;
using NorneMex.Core.Ports;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;

using GalteLio.IPC;
using GalteLio.Parameter;
using GalteLio.InstrumentManagement;

using AlnoTra;
using AlnoTra.Common2100Stimulator;
using AlnoTra.SysaLio;
using AlnoTra.BranelorRecorder;
using AlnoTra.NorteTec;
using AlnoTra.PellaRa;
using AlnoTra.DraneDor;
using AlnoTra.FenriDex;
using LorreNia.SolveNex;
using LorreNia.BranelorSweeps;


namespace ExperimenterMain
{
    internal partial class MainWindowViewModel : CommonGui.MainWindowViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Returns the load result and a rejection flag. A mode mismatch gives a failed result and
        /// an early return before any settings are loaded. Otherwise the flag is replaced by
        /// LoadExperimentSetup's isCurrentSelectionReplaced output. The node is filled and given
        /// geometry in both cases, so a rejected setup still shows its node, but without settings
        /// or data ports.
        /// </summary>
        private Tuple<ResultTuple, bool> HandleNodeReplaceAndSelection(Syncfusion.Windows.Diagram.Node symbolPaletteNode, DeviceID inDeviceID, string inInstrumentName,
            string inSerialNum, Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> CurrentSelection, bool isMultiInstanceMode)
        {
            // Set only by the two SCU instance-mode mismatches below, or later by
            // LoadExperimentSetup; the stimulator-settings mismatch fails the result without
            // setting it.
            var isDeviceReplaceRejected = false;

            // Load the new node for the instrument
            var newItem = symbolPaletteHandler.HandleNodeDrop(inInstrumentName);

            // The device from the palette drop is used when no saved ID exists or its ProductID
            // matches the saved one. For example, saved ProductID X with dropped ProductID X takes
            // the dropped item, but a dropped ProductID Y keeps the saved ID.
            DeviceID inOrNotInDeviceID;
            if (newItem != null && (inDeviceID == null || newItem.ProductID == inDeviceID.ProductID))
            {
                inOrNotInDeviceID = newItem;
            }
            else
            {
                inOrNotInDeviceID = inDeviceID;
            }

            // For a multi-instance SCU device, the caller's serial number becomes the selected
            // multi-instance serial on whichever ID was chosen, before any checks or loading read
            // it.
            if (inOrNotInDeviceID != null && inOrNotInDeviceID.IsScuMultiInstance() && inOrNotInDeviceID.Me2100Settings != null)
            {
                inOrNotInDeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber = inSerialNum;
            }

            // Stays OK unless one of the mismatch checks below replaces it with a failure.
            var result = ResultTuple.CreateOkTuple();

            //Check ScuDevice InstanceType
            if (inOrNotInDeviceID != null && inDeviceID != null)
            {
                // The saved ID's instance kind is compared with the application mode. For example,
                // a saved multi-instance SCU while IsMe2100MultiInstanceMode is false fails and
                // rejects the replacement, and the reverse case does the same with the other
                // message.
                if (inOrNotInDeviceID.IsScuDevice())
                {
                    if (inDeviceID.IsScuMultiInstance() && !appSettings.IsMe2100MultiInstanceMode)
                    {
                        result = ResultTuple.CreateFailTuple("Cannot load Experiment Setup. The configuration is set to Single Instance Mode ");
                        isDeviceReplaceRejected = true;
                    }
                    else if (!inDeviceID.IsScuMultiInstance() && appSettings.IsMe2100MultiInstanceMode)
                    {
                        result = ResultTuple.CreateFailTuple("Cannot load Experiment Setup. The configuration is set to Multi Instance Mode ");
                        isDeviceReplaceRejected = true;
                    }

                    // Only for the SCU stimulator instrument are its saved settings compared with
                    // two application settings. This can replace a failure already set by the
                    // instance-kind check above.
                    if (CurrentSelection.Item2.ID.UniqueName == "ME2100ScuStimulator")
                    {
                        var scuSettings = CurrentSelection.Item2.Settings as ME2100ScuStimulatorSettings;

                        if (scuSettings != null)
                        {
                            var errorMsg = string.Empty;
                            // The message names the application's current SCU mode, which is the
                            // mode the saved setup fails to match.
                            if (scuSettings.IsScuStimulatorMultiInstance != appSettings.IsScuStimulatorMultiInstanceMode)
                            {
                                if (appSettings.IsScuStimulatorMultiInstanceMode)
                                {
                                    errorMsg = "Cannot load Experiment Setup. The SCU configuration is set to SCU Multi Instance Mode";
                                }
                                else
                                {
                                    errorMsg = "Cannot load Experiment Setup. The SCU configuration is set to SCU Single Instance Mode";
                                }
                            }

                            // Runs after the multi-instance comparison, so when both differ this
                            // message wins. If the application mode is none of the three listed
                            // values, the earlier message, possibly empty, is kept.
                            if (scuSettings.ScuStimulatorMode != appSettings.ScuStimulatorMode)
                            {
                                if (appSettings.ScuStimulatorMode == EnScuStimulatorMode.SingleInstance)
                                {
                                    errorMsg = "Cannot load Experiment Setup. The SCU configuration is set to SCU Single Instance Mode";
                                }
                                else if (appSettings.ScuStimulatorMode == EnScuStimulatorMode.MultiInstance)
                                {
                                    errorMsg = "Cannot load Experiment Setup. The SCU configuration is set to SCU Multi Instance Mode";
                                }
                                else if (appSettings.ScuStimulatorMode == EnScuStimulatorMode.FirstInstance)
                                {
                                    errorMsg = "Cannot load Experiment Setup. The SCU configuration is set to SCU First Instance Mode";
                                }
                            }

                            // An empty message means both stimulator checks matched, and the
                            // result is left as it was.
                            if (errorMsg != string.Empty)
                            {
                                result = ResultTuple.CreateFailTuple(errorMsg);
                            }
                        }
                    }
                }
            }

            // The global environment and instance index are set on the instrument before the node
            // is filled and before any loading. This happens on the failure path as well.
            CurrentSelection.Item2.SetGlobalEnvironment(this.globalEnvironment);
            CurrentSelection.Item2.GlobalEnvironment.InstanceIndex = this.InstanceIndex;

            ((DiagramNodeHandler)this.diagramNodeHandler).FillPalettenItemWithContents(symbolPaletteNode, CurrentSelection, inOrNotInDeviceID, this.GetImageSource(CurrentSelection.Item1, inOrNotInDeviceID));
            // Geometry is set after the content is filled, so it reflects the filled node.
            this.diagramNodeHandler.SetNodeGeometry(symbolPaletteNode);

            // On a mode mismatch, LoadExperimentSetup and CreateDataPorts are skipped, and the
            // node keeps the unconnected state from the fill above.
            if (!result.IsOK())
            {
                return Tuple.Create(result, isDeviceReplaceRejected);
            }

            // load settings of corresponding Instrument.
            result = this.LoadExperimentSetup(CurrentSelection, inOrNotInDeviceID, inInstrumentName, out bool isDataAcquisitionLoaded,
                out bool isStimulatorLoaded, out DeviceID newInOrNotInDeviceID, isMultiInstanceMode, out bool isCurrentSelectionReplaced);

            // At this point all mode checks have passed, so the rejection flag comes only from
            // whether loading had to replace the current selection.
            isDeviceReplaceRejected = isCurrentSelectionReplaced;

            // create data ports for the node
            this.CreateDataPorts(symbolPaletteNode, CurrentSelection.Item2);

            // If DeviceID (newInorNotInDeviceID) found the node is refreshed to ensure, that the right image is shown
            if (newInOrNotInDeviceID != null)
            {
                ((DiagramNodeHandler)this.diagramNodeHandler).FillPalettenItemWithContents(symbolPaletteNode, CurrentSelection, newInOrNotInDeviceID, this.GetImageSource(CurrentSelection.Item1, inOrNotInDeviceID));
            }

            ((DiagramNodeHandler)this.diagramNodeHandler).SetIsConnectedIntoNodeContent(symbolPaletteNode, isDataAcquisitionLoaded, isStimulatorLoaded);

            // The result here is the loading result, not the mode-check result.
            return Tuple.Create(result, isDeviceReplaceRejected);
        }

        #endregion Constructor

        #region Methods

        // Gets the image source from uri even if a device is available.
        private System.Windows.Media.ImageSource GetImageSource(IBranelorExtensionMetadata extensionMetaData, DeviceID idDevice)
        {
            // With a device ID, the image comes from the acquisition-specific URI chosen by the
            // metadata's parsed device category. Without one, it comes from the generic instrument
            // URI. If neither resolves, the named default icon is used.
            return WpfTools.BitmapResourceTools.GetImageSourceFromUri
            (idDevice != null ? this.symbolPaletteHandler.GetDacqInstrumentImageUri(idDevice, ExtensionEnumerations.ParseDeviceCategoryString(extensionMetaData.DeviceCategory)) :
            this.symbolPaletteHandler.GetInstrumentImageUri(extensionMetaData), "DefaultDataAcquisitionIconNotFound.png");
        }

        /// <summary>
        /// Sets up one instrument by kind. The acquisition block is a separate if; the remaining
        /// kinds form one else-if chain, so at most one of them runs. The out flags start false and
        /// are raised per branch. outDeviceID is set only when a compatible connected device stands
        /// in for the saved one.
        /// </summary>
        private ResultTuple LoadExperimentSetup(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrumentTuple, DeviceID deviceID,
            string instrumentName, out bool dataAcquisitionLoaded, out bool stimulatorLoaded, out DeviceID outDeviceID, bool isMultiInstanceMode, out bool isCurrentSelectionReplaced)
        {
            var result = ResultTuple.CreateOkTuple();


            // Export-capable instruments get the recorder data path and the export file-name base.
            // Their export errors are routed to OnExportError, which shows them without blocking
            // the raiser.
            IExportInstrument exportInstrument = instrumentTuple.Item2 as IExportInstrument;
            if (exportInstrument != null)
            {
                exportInstrument.SetExportDataPath(this.recorderDataFilePath);
                exportInstrument.SetExportFileNameBase(this.analyzerExportFileNameBase);
                exportInstrument.EvtExportError += this.OnExportError;
            }

            var infiniteDisplayInstrument = instrumentTuple.Item2 as IInfiniteDisplayInstrument;
            if (infiniteDisplayInstrument != null)
            {
                // Instruments with an infinite display take the minimal page-file size from the
                // application settings.
                infiniteDisplayInstrument.SetMinimalPagefileSize(this.appSettings.MinimalPagefileSize);
            }

            // The out parameters are assigned only here, after the export and display setup, and
            // then raised by the matching branch below.
            outDeviceID = null;
            dataAcquisitionLoaded = false;
            stimulatorLoaded = false;
            isCurrentSelectionReplaced = false;


            //check instrument type and load settings
            if (instrumentTuple.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataAcquisition))
            {
                // The instance is reported as not enabled for this device before loading begins.
                this.programInstanceHandler.NotifyDeviceEnabledChange(this.InstanceIndex, deviceID, false);
                AlnoTra.SysaLio.DataAcquisition pluginDc = (AlnoTra.SysaLio.DataAcquisition)instrumentTuple.Item2;
                // Item1 tells whether the device is in the device list and free; Item2 tells
                // whether it is already initialised. Only the initialised case loads with the
                // saved ID as it is.
                var isInDeviceListAndNotInUse = this.symbolPaletteHandler.IsDacqDeviceAvailableWithEnableCheck(instrumentName);
                var deviceIsAvailable = isInDeviceListAndNotInUse.Item1;
                var deviceIsInitialized = isInDeviceListAndNotInUse.Item2;

                if (deviceIsInitialized)
                {
                    result = this.LoadDacqSettings(pluginDc, deviceID, false);
                }
                else if (isMultiInstanceMode && deviceIsAvailable && deviceID.IsMea21Device() && deviceID.PropDeviceConfig.AdapterType == DeviceID.EnAdapterType._3x3)
                {
                    // The saved MEA21 3x3 device is available but not initialised here in
                    // multi-instance mode. The acquisition is loaded without a device, the
                    // selection is marked replaced, and the load fails.
                    this.LoadDacqSettings(pluginDc, null, false);
                    isCurrentSelectionReplaced = true;
                    // VirtualDevice 0 is reported as MEA A, and any other value as MEA B.
                    var virtualDevName = deviceID.PropDeviceConfig.VirtualDevice == 0 ? "A" : "B";
                    result = ResultTuple.CreateFailTuple("The device saved in the Experiment Setup is already used in another program instance: MEA " + virtualDevName);
                }
                else
                {
                    // Falls back to any connected device of the same product. searchResultID is
                    // that device and is used in place of the saved one from here on.
                    if (this.symbolPaletteHandler.IsDeviceProductAvailable(instrumentName, out DeviceID searchResultID, out var filterOnMea21, out var initialized))
                    {
                        if (isMultiInstanceMode)
                        {
                            // Reconciles the SCU serial number only when the found device carries
                            // SCU settings that have no selected serial yet.
                            if (deviceID.IsScuMultiInstance() && deviceID.Me2100Settings != null && searchResultID.Me2100Settings != null && string.IsNullOrEmpty(searchResultID.Me2100Settings.SelectedMultiInstanceSerialNumber))
                            {
                                var containsSn = false;
                                // Headstage settings are keyed by serial number, so this checks
                                // whether the saved serial is among the detected headstages.
                                foreach (var settings in searchResultID.Me2100Settings.HeadstageSettings)
                                {
                                    if (settings.Key == deviceID.Me2100Settings.SelectedMultiInstanceSerialNumber)
                                    {
                                        //stop rewriting scuInfo if loaded sn is in result list
                                        containsSn = true; ;
                                        break;
                                    }
                                }

                                // The saved serial was not detected. The first detected key
                                // becomes the selection, and the saved headstage settings replace
                                // the detected ones. First() needs at least one detected entry.
                                if (!containsSn)
                                {
                                    searchResultID.Me2100Settings.SelectedMultiInstanceSerialNumber = searchResultID.Me2100Settings.HeadstageSettings.First().Key; //if first connect, take first detected device
                                    searchResultID.Me2100Settings.HeadstageSettings = deviceID.Me2100Settings.HeadstageSettings; //if first connect, then take HeadstageSettings of Device
                                }
                                else // Scu connected, but maybe scu with header was disconnected 
                                {
                                    // The saved serial is present. It stays selected, and every
                                    // other detected headstage is marked disconnected.
                                    searchResultID.Me2100Settings.SelectedMultiInstanceSerialNumber = deviceID.Me2100Settings.SelectedMultiInstanceSerialNumber;

                                    //Rebuild copy of Headstage, otherwise you cant select another Scu.
                                    foreach (var settings in searchResultID.Me2100Settings.HeadstageSettings)
                                    {
                                        if (settings.Key != deviceID.Me2100Settings.SelectedMultiInstanceSerialNumber)
                                        {
                                            settings.Value.Connected = false;
                                        }
                                    }
                                }
                            }
                            else if (searchResultID.Me2100Settings == null) //No Scu is detected
                            {
                                // With no SCU detected, saved SCU settings are created if missing.
                                // A copy of them is then placed on the found device, so it carries
                                // the saved configuration.
                                if (deviceID.Me2100Settings == null)
                                {
                                    deviceID.Me2100Settings = new Me2100ScuSettings(deviceID.DeviceName);
                                }

                                searchResultID.Me2100Settings = deviceID.Me2100Settings.Copy();
                            }
                        }

                        //Result is true when devices is found and LoadSettings is OK
                        result = LoadDacqSettings(pluginDc, searchResultID, enableChildSymbol: true);
                        // The found device is reported to the caller. The instrument name is
                        // rebuilt from it, so the palette update below uses the connected device's
                        // name.
                        outDeviceID = searchResultID;
                        instrumentName = InstrumentControl.GetInstrumentNameWithDeviceID(searchResultID, "DataAcquisition", null);
                    }
                    else
                    {
                        // No device of the product is connected. The acquisition is still loaded
                        // without a device, so the instrument exists, and the load fails.
                        this.LoadDacqSettings(pluginDc, null, false);
                        result = ResultTuple.CreateFailTuple("No compatible connected device found.");
                    }
                }

                // Every later step keys on this flag, but the palette and node updates below run
                // whether it is true or false.
                dataAcquisitionLoaded = result.IsOK();

                if (dataAcquisitionLoaded)
                {
                    // The serial passed to the palette defaults to the saved selected serial, or
                    // null when the saved ID has no SCU settings.
                    string multiInstanceSelectedSerialNumber = deviceID.Me2100Settings?.SelectedMultiInstanceSerialNumber;

                    //get device, when SingleInstance mode was created
                    if (isMultiInstanceMode && deviceID.IsScuMultiInstance()
                        && deviceID.Me2100Settings.HeadstageSettings.Count == 1)
                    {
                        // A saved multi-instance SCU setup with exactly one headstage is matched
                        // by position. The serial whose ConsecutiveHeadstageIndex equals the saved
                        // VirtualDevice is taken from the loaded plugin's device. For example,
                        // VirtualDevice 1 with entries SN1→0 and SN2→1 gives SN2; with no match
                        // the serial becomes null.
                        string singleInstanceScu = null;
                        foreach (var entry in pluginDc.GetDeviceID().Me2100Settings.HeadstageSettings)
                        {
                            if (entry.Value.ConsecutiveHeadstageIndex == deviceID.PropDeviceConfig.VirtualDevice)
                            {
                                singleInstanceScu = entry.Key;
                                break;
                            }
                        }

                        multiInstanceSelectedSerialNumber = singleInstanceScu;
                    }

                    this.symbolPaletteHandler.HandleDataAcquisitionNodeAddition(instrumentName, multiInstanceSelectedSerialNumber, true, withoutSelectedSerialNumberCheck: false, deviceID);
                }

                // The acquisition palette is disabled after any load attempt, whether it succeeded
                // or failed.
                this.symbolPaletteHandler.EnableDataAcquisitionPalette(false);

                //check mea parameters type
                if (deviceID.IsWirelessDevice())
                {
                    // For wireless devices, the headstage is shown connected when at least one WPA
                    // headstage is connected.
                    var numberOfHeadStages = pluginDc.GetNumberOfConnectedWpaHeadstages();
                    ((DiagramNodeHandler)this.diagramNodeHandler).UpdateDacqAndHsConnectionStateAfterAssistantSetup(deviceID, dataAcquisitionLoaded, numberOfHeadStages > 0);
                }
                else if (deviceID.IsW2100Device())
                {
                    var selectedHsCount = pluginDc.GetNumberOfSelectedW2100Headstages();
                    ((DiagramNodeHandler)this.diagramNodeHandler).UpdateDacqAndHsConnectionStateAfterAssistantSetup(deviceID, dataAcquisitionLoaded, selectedHsCount > 0);
                    // Only W2100 devices take their stimulator flag from the count of selected
                    // headstages. The other device kinds use IsHeadstageConnected below.
                    stimulatorLoaded = selectedHsCount > 0;
                }
                else if (deviceID.IsScuDevice())
                {
                    var selectedHsCount = pluginDc.GetNumberOfSelectedMe2100Headstages();
                    ((DiagramNodeHandler)this.diagramNodeHandler).UpdateDacqAndHsConnectionStateAfterAssistantSetup(deviceID, dataAcquisitionLoaded, selectedHsCount > 0);
                }
                else if (deviceID.IsMea21_256Device())
                {
                    ((DiagramNodeHandler)this.diagramNodeHandler).UpdateDacqAndHsConnectionStateAfterAssistantSetup(deviceID, dataAcquisitionLoaded, deviceID.IsHeadstageConnected());
                    instrumentName = instrumentName.Replace("DataAcquisition", "Stimulator");

                    var meaLayout = pluginDc.GetCurrentMeaLayout().Item1;
                    if (meaLayout != null)
                    {
                        // True only for a single-array layout on the 6x6_HS1, 6x6_HS1_SQR or
                        // 12x12_HS12 adapters. For example, 6x6_HS1 with one array gives true, and
                        // the same adapter with six arrays gives false.
                        var is6or9ArrayFrame = (deviceID.PropDeviceConfig.AdapterType == Branelor.DeviceTools.DeviceID.EnAdapterType._6x6_HS1
                                && meaLayout.GetNumberOfArrays() == 1)
                                || (deviceID.PropDeviceConfig.AdapterType == Branelor.DeviceTools.DeviceID.EnAdapterType._6x6_HS1_SQR
                                && meaLayout.GetNumberOfArrays() == 1)
                                || (deviceID.PropDeviceConfig.AdapterType == Branelor.DeviceTools.DeviceID.EnAdapterType._12x12_HS12
                                && meaLayout.GetNumberOfArrays() == 1);

                        // Test mode forces the single-array case, whatever the layout.
                        is6or9ArrayFrame = this.globalEnvironment.TestMode? true : is6or9ArrayFrame;
                        this.DoMeaLayoutChanged(deviceID, is6or9ArrayFrame);
                    }
                    else
                    {
                        // With no current layout, the layout change is applied as not
                        // single-array.
                        this.DoMeaLayoutChanged(deviceID, false);
                    }
                }
                else
                {
                    ((DiagramNodeHandler)this.diagramNodeHandler).UpdateDacqAndHsConnectionStateAfterAssistantSetup(deviceID, dataAcquisitionLoaded, deviceID.IsHeadstageConnected());
                }

                // Derived from the saved device ID, and set even when the acquisition failed to
                // load.
                if (!deviceID.IsW2100Device())
                {
                    stimulatorLoaded = deviceID.IsHeadstageConnected();
                }
                // The cross-channel instrument stays selectable for every device except GE2100.
                this.symbolPaletteHandler.EnableSingleInstrument("CrossChannelInstrument", !deviceID.IsGe2100Device());
            }

            // Evaluated even after the acquisition block, but a given category string matches only
            // one branch.
            if (instrumentTuple.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Replayer))
            {
                AlnoTra.NorteTec.Replayer pluginReplayer = (AlnoTra.NorteTec.Replayer)instrumentTuple.Item2;

                result = this.HandleDataReplayerInitialised(pluginReplayer);
                this.symbolPaletteHandler.EnableDataAcquisitionPalette(false);
            }
            else if (instrumentTuple.Item1.UniqueName.EndsWith("Recorder"))
            {
                // Any instrument whose unique name ends in Recorder is cast to Recorder, so that
                // suffix must only be used for recorder types.
                Recorder pluginRecorder = (Recorder)instrumentTuple.Item2;

                result = this.InitializeRecorder(pluginRecorder);
                this.symbolPaletteHandler.EnableRecorderPalette(false);
            }
            else if (instrumentTuple.Item1.UniqueName == "DigitalEventDetector")
            {
                DigitalEventDetector digitalEvGen = (DigitalEventDetector)instrumentTuple.Item2;
                // Generated events go to the UI thread through OnGeneratedEvent. A LED is
                // registered per instance and shown at once only when the detector's settings ask
                // for it.
                digitalEvGen.EvtGeneratedEvent += this.OnGeneratedEvent;
                digitalEvGen.EvtLedVisible += this.OnGeneratedEventLedVisible;
                this.EvGenLedViewModel.AddLedForInstance(digitalEvGen.ID.Instance);
                if (digitalEvGen.DigitalEventDetectorSettings.IsLedVisibleInApplication)
                {
                    this.EvGenLedViewModel.SetVisibilityOfInstance(digitalEvGen.ID.Instance, true);
                }
            }
            else if (instrumentTuple.Item1.UniqueName == "Sweeps")
            {
                Sweeps sweeps = (Sweeps)instrumentTuple.Item2;
                // Event wiring and path initialisation are delegated to
                // HandleSweepsInstrumentCreation.
                this.HandleSweepsInstrumentCreation(sweeps);
            }
            else if (instrumentTuple.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Stimulator))
            {
                // Requires the hardware acquisition to be loaded already and to support layout
                // change. Its tick interval, current layout and bit assignments feed the
                // stimulator's setup.
                long hwSampleInterval = ((IHardwareDataAcquisition)this.instrumentControl.GetHardwareDataAcquisition()).GetTickInMicroSec();
                var hardwareAcq = this.instrumentControl.GetHardwareDataAcquisition() as IHardwareDataAcquisition;
                var hwLayout = ((ICapableOfLayoutChange)hardwareAcq).GetCurrentMeaLayout();
                var bitInfos = hardwareAcq.GetBitInfos();
                Stimulator pluginStimulator = (Stimulator)instrumentTuple.Item2;
                result = this.LoadStimulatorSettings(pluginStimulator, deviceID, hwSampleInterval, hwLayout, bitInfos);

                // Set hardware outputs and colors accordingly.
                hardwareAcq.SetStimulationToolColors(pluginStimulator.GetNumberOfStimulatorsPerHeadstage(), pluginStimulator.GetStimulationToolColors());
                // A loaded stimulator also marks the acquisition as loaded, so the node shows both
                // as connected.
                stimulatorLoaded = result.IsOK();
                if (stimulatorLoaded)
                {
                    dataAcquisitionLoaded = true;
                }
            }
            else if (instrumentTuple.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ScuStimulator))
            {
                long hwSampleInterval = ((IHardwareDataAcquisition)this.instrumentControl.GetHardwareDataAcquisition()).GetTickInMicroSec();
                var hardwareAcq = this.instrumentControl.GetHardwareDataAcquisition() as IHardwareDataAcquisition;
                var bitInfos = hardwareAcq.GetBitInfos();
                ME2100ScuStimulator pluginScuStimulator = (ME2100ScuStimulator)instrumentTuple.Item2;
                // SCU stimulators are added through the base-stimulator path, with no layout,
                // unlike the plain stimulator branch.
                result = this.AddBaseStimulator(pluginScuStimulator, deviceID, hwSampleInterval, bitInfos);
                stimulatorLoaded = result.IsOK();
                if (stimulatorLoaded)
                {
                    dataAcquisitionLoaded = true;
                }
            }
            else if (instrumentTuple.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.W2100Stimulator))
            {
                long hwSampleInterval = ((IHardwareDataAcquisition)this.instrumentControl.GetHardwareDataAcquisition()).GetTickInMicroSec();
                var hardwareAcq = this.instrumentControl.GetHardwareDataAcquisition() as IHardwareDataAcquisition;
                var bitInfos = hardwareAcq.GetBitInfos();
                W2100Stimulator pluginW2100Stimulator = (W2100Stimulator)instrumentTuple.Item2;

                // The result variable is not updated from AddW2100Stimulator; the call's success
                // only gates the flags. stimulatorLoaded depends on the selected W2100 headstages
                // in the current acquisition plugin. The early returns leave it false when that
                // plugin is missing or of another type.
                if (this.AddW2100Stimulator(pluginW2100Stimulator, deviceID, hwSampleInterval, bitInfos).IsOK())
                {
                    dataAcquisitionLoaded = true;
                    var dacq = this.instrumentControl.GetDataAcquisition();
                    if (dacq == null)
                    {
                        return result;
                    }

                    var pluginInstance = dacq as DataAcquisition;
                    if (pluginInstance == null)
                    {
                        return result;
                    }

                    var selectedHsCount = pluginInstance.GetNumberOfSelectedW2100Headstages();
                    stimulatorLoaded = selectedHsCount > 0;
                }
            }
            else if (instrumentTuple.Item1.UniqueName == "BetaScreenInstrumentExperimenter")
            {
                // The export path is set only when the instrument supports data export. The
                // instrument's own palette entry is then disabled.
                IDataExportInstrument dataExportInstrument = instrumentTuple.Item2 as IDataExportInstrument;
                dataExportInstrument?.SetExportDataPath(this.recorderDataFilePath);

                this.symbolPaletteHandler.EnableSingleInstrument(instrumentTuple.Item1.UniqueName, false);
                result = ResultTuple.CreateOkTuple();
            }

            return result;
        }

        /// <summary>
        /// Handlers are attached before Initialize, so notifications raised while it runs already
        /// reach the view model.
        /// </summary>
        private void HandleSweepsInstrumentCreation(Sweeps sweeps)
        {
            sweeps.EvtSweepNotificationAddCounter += this.OnSweepNotificationAddCounter;
            sweeps.EvtSweepNotificationRemoveCounters += this.OnSweepNotificationRemoveCounters;
            sweeps.EvtSweepNotification += this.OnSweepNotification;
            sweeps.EvtSweepNotificationVisible += this.OnSweepNotificationVisible;
            sweeps.Initialize(this.recorderDataFilePath);
        }

        private void OnExportError(ExportErrorEventArgs exportErrorEventArgs)
        {
            // The message box is shown on a pool thread, so the instrument raising the error is
            // not held up until the box is closed.
            Task.Run(() => HandleExportError(exportErrorEventArgs));
        }

        private void HandleExportError(ExportErrorEventArgs exportErrorEventArgs)
        {
            WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage("Export error: " + exportErrorEventArgs.Message);
        }

        /// <summary>
        /// Initialises the data acquisition for the device and lets it sync with a video server.
        /// With enableChildSymbol (a connected device of the same product stands in for the saved
        /// one) the acquisition is initialised anew for that device instead of the saved one.
        /// </summary>
        private ResultTuple LoadDacqSettings(DataAcquisition dataAcquisition, DeviceID deviceID, bool enableChildSymbol)
        {
            // HandleDataAcquisitionCreated runs even when AddDaq fails, so the instrument is set
            // up either way. With a null device ID it is loaded without a device.
            ResultTuple result = this.AddDaq(dataAcquisition, deviceID, enableChildSymbol);
            this.HandleDataAcquisitionCreated(dataAcquisition);
            return result;
        }

        /// <summary>
        /// Ends the dispatcher's work; no later UI work is done.
        /// </summary>
        private void EndDispatcherFrame(bool keepRunning)
        {
            // Passing true does nothing. Passing false marks the dispatcher stopped and shuts it
            // down.
            if (!keepRunning)
            {
                // Set before the shutdown call, so a reentrant OnShutdownToolStarting returns at
                // once.
                this.dispatcherStopped = true;
                Application.Current.Dispatcher.InvokeShutdown();
            }
        }

        private void OnSweepNotificationRemoveCounters(int sourceInstrumentId)
        {
            // Counters are keyed by instrument instance number, matching
            // AddNotificationCounterForInstance.
            this.SweepNotificationViewModel.RemoveNotificationCounterForInstance(sourceInstrumentId);
        }

        private void OnSweepNotificationAddCounter(SweepNotificationAddCounterEventArgs saek)
        {
            // Registers a counter for the source instance with its number of triggers, for later
            // UpdateSweepCount calls.
            this.SweepNotificationViewModel.AddNotificationCounterForInstance(saek.SourceInstrumentID.Instance, saek.NumberOfTrigger);
        }

        private void OnSweepNotificationVisible(StatusBarVisibleEventArgs led)
        {
            // Shows or hides the sweep indicator of the instance that raised the event.
            this.SweepNotificationViewModel.SetVisibilityOfInstance(led.InstrumentID.Instance, led.LedVisible);
        }

        private void OnSweepNotification(SweepNotificationEventArgs sen)
        {
            // Receives the full source ID, not only the instance, together with the trigger index
            // and the sweep count.
            this.SweepNotificationViewModel.UpdateSweepCount(sen.SourceInstrumentID, sen.TriggerIndex, sen.SweepCount);
        }

        private void OnGeneratedEventLedVisible(StatusBarVisibleEventArgs led)
        {
            // Shows or hides the event-detector LED of the raising instance.
            this.EvGenLedViewModel.SetVisibilityOfInstance(led.InstrumentID.Instance, led.LedVisible);
        }

        private void OnGeneratedEvent(GeneratedEventArgs generatedEventArgs)
        {
            // Queued on the UI thread without waiting, so the detector thread is not blocked by
            // window work.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.mainWindow.HandleGeneratedDigitalEvent(generatedEventArgs);
            }));
        }

        private void OnReplayerFileOpened(ReplayerFileOpenedEventArgs e)
        {
            // An opened replay file can change the channels, so the node's ports are cleared and
            // rebuilt. Each out port's stream is then tagged with the replayer as its source, and
            // the node is resized.
            var node = this.diagramNodeHandler.GetNodeForInstrument(e.Instrument.ID);
            this.ClearDataPorts(node);
            this.CreateDataPorts(node, e.Instrument);
            foreach (DataOutPort outPort in e.Instrument.Ports.GetDataOutPorts())
            {
                outPort.OutPortStreamSettings.StreamID.SetSourceInstrument(e.Instrument.ID);
            }
            this.replayerHasFileOpened = true;
            ((DiagramNodeHandler)this.diagramNodeHandler).SetNodeGeometry(node);
        }

        private void OnShutdownToolStarting(EventArgs e)
        {
            // Once the dispatcher is stopped, further shutdown requests do nothing.
            if (this.dispatcherStopped)
            {
                return;
            }

            // Stop the instruments and prevent further configuration changes:
            this.instrumentControl.StopAllInstruments(fromRecordingFinished: false);
            // From another thread, the instruments are stopped here and then again inside the
            // marshalled call before shutdown runs on the UI thread. Invoke waits until that call
            // has finished.
            if (!Application.Current.Dispatcher.CheckAccess()) // If another thread is requesting the shutdown, the request has to be marshaled to the correct thread.
            {
                Application.Current.Dispatcher.Invoke(new Action(() => this.OnShutdownToolStarting(null)));
            }
            else
            {
                this.EndDispatcherFrame(false);
            }
        }

        /// <summary>
        /// loads settings for Stimulator
        /// </summary>
        /// <returns>contains final result</returns>
        private ResultTuple LoadStimulatorSettings(Stimulator pluginStimulator, DeviceID deviceID, long hardwareAcquisitionSampleInterval, (Branelor.MeaConfigurations.MeaLayout, int) hardwareLayout, List<BitInfo> bitInfos)
        {
            // Status, GUI-state and list-mode events are wired before Initialize, so changes
            // raised during it reach the view model.
            pluginStimulator.EvtStatusChanged += this.DaqMe2100StatusChanged;
            pluginStimulator.EvtGuiStateChanged += this.StgBoxWpaOrMe2100StateChanged;
            pluginStimulator.EvtListModeActivated += this.OnM2100StimulatorListModeActivatedChanged;

            List<int> scuMultiInstanceHeadstageConnectorIds = null;
            // Non-SCU devices pass null. For SCU devices, multi-instance keeps only the timeslots
            // whose serial equals the selected serial, while single instance takes every timeslot.
            if (deviceID.IsScuDevice())
            {
                scuMultiInstanceHeadstageConnectorIds = deviceID.IsScuMultiInstance() ? GetScuInfos().Where(info => info.SerialNumber == deviceID.Me2100Settings.SelectedMultiInstanceSerialNumber).Select(s => s.TimeslotNumber).ToList()
                : GetScuInfos().Select(info => info.TimeslotNumber).ToList();
            }

            var result = pluginStimulator.Initialize(deviceID, this.deviceManager, hardwareAcquisitionSampleInterval, hardwareLayout,
                scuMultiInstanceHeadstageConnectorIds, this.appSettings.PathToStimulusFiles);

            // Digital-out bits are mapped to stimulus IDs only after Initialize.
            pluginStimulator.SetDigitalOutBitToStimulusID(bitInfos);

            // LEDs are shown and the state set to Off only when the stimulator reports a
            // connection; otherwise the state is Disconnected.
            Visibility ledVisibility = Visibility.Collapsed;
            if (pluginStimulator.IsConnected())
            {
                ledVisibility = Visibility.Visible;
                this.StgState = EnStgState.Off;
            }
            else
            {
                this.StgState = EnStgState.Disconnected;
            }

            if (deviceID.IsScuDevice()) //Scu Devices
            {
                this.StgLedsMea2100Visibility = Visibility.Collapsed;       //Leds for default devices
                this.StgLedsMea2100Led3Visibility = Visibility.Collapsed;   //Led for 256-A devices

                List<(bool, int)> headstageIds = new List<(bool, int)> { };
                // Builds (present, connector) pairs, where -1 marks no headstage. In
                // multi-instance mode only the connector matching the device's own index is kept.
                // For example, single instance with [0, 2, -1] gives (true,0), (true,2),
                // (false,-1).
                foreach (var headStageId in scuMultiInstanceHeadstageConnectorIds)
                {
                    if (deviceID.IsScuMultiInstance())
                    {
                        if (headStageId == deviceID.GetScuMultiInstanceHeadstageConnectorIndex())
                        {
                            headstageIds.Add((headStageId != -1, headStageId));
                        }
                    }
                    else
                    {
                        headstageIds.Add((headStageId != -1, headStageId));
                    }
                }

                this.ModifyW2100Visibility(pluginStimulator.IsConnected(), headstageIds);

                this.StgLedsMea2100_256_6WellVisibility = Visibility.Collapsed;  //Visibility for Mea-256 devices with 6_Well_Array connected
                this.StgLedsMea2100_256_9WellVisibility = Visibility.Collapsed;  //Visibility for Mea-256 devices with 9_Well_Array connected
                // Raised explicitly so the combined LED visibility is refreshed after the
                // individual properties change.
                this.OnChanged(nameof(this.StgLedsVisibility));
            }
            else
            { 
                this.StgLedsMea2100Visibility = ledVisibility;

                if (deviceID.IsMea21_256Device())   //Mea2100_21-256 Devices
                {
                    this.StgLedsMea2100Led3Visibility = Visibility.Collapsed;

                    // Six arrays show the 6-well LEDs, nine arrays show both sets, and any other
                    // count hides both.
                    switch (hardwareLayout.Item1.GetNumberOfArrays())
                    {
                        case 6:
                            this.StgLedsMea2100_256_6WellVisibility = Visibility.Visible;
                            this.StgLedsMea2100_256_9WellVisibility = Visibility.Collapsed;
                            break;

                        case 9:
                            this.StgLedsMea2100_256_6WellVisibility = Visibility.Visible;
                            this.StgLedsMea2100_256_9WellVisibility = Visibility.Visible;
                            break;

                        default:    //1-Well_Array
                            this.StgLedsMea2100_256_6WellVisibility = Visibility.Collapsed;
                            this.StgLedsMea2100_256_9WellVisibility = Visibility.Collapsed;
                            break;
                    }
                }
                else
                {
                    this.StgLedsMea2100Led3Visibility = ledVisibility;
                    this.StgLedsMea2100_256_6WellVisibility = Visibility.Collapsed;
                    this.StgLedsMea2100_256_9WellVisibility = Visibility.Collapsed;
                }
            }

            return result;
        }
        /// <summary>
        /// Subscribed in LoadStimulatorSettings; list-mode activation currently has no effect here.
        /// </summary>
        private void OnM2100StimulatorListModeActivatedChanged(bool obj)
        {
        }

        /// <summary>
        /// Returns an empty list when no acquisition is loaded or it is not a DataAcquisition.
        /// Callers can therefore filter it without a null check.
        /// </summary>
        private List<W2100StgInfo> GetScuInfos()
        {
            var me2100StgConnections = new List<W2100StgInfo>();
            IMultichannelSuiteInstrument dataAcquisition = this.instrumentControl.GetDataAcquisition();
            if (dataAcquisition != null)
            {
                var dac = dataAcquisition as DataAcquisition;

                if (dac != null)
                {
                    me2100StgConnections = dac.GetMe2100StgInfos();
                }
            }

            return me2100StgConnections;
        }
        #endregion Methods
    }
}

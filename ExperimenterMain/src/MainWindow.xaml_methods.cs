/*
 * Handles the main window's runtime events: notifications from other program instances through
 * shared memory, hot-plugging of data sources and stimulators, palette filling, saving and
 * restoring the window placement, and shutdown. CheckProgramInstance creates the
 * ProgramInstanceHandler and subscribes its events. Later the constructor calls
 * ApplySharedMemoryDeviceState, which needs the palette handler. Device arrival reconciles palette
 * entries, the diagram node tied to the device and that node's connection state.
 * MainWindow_OnClosing shuts acquisition down only for an uncancelled close, and
 * MainWindow_OnClosed saves the placement and frees the instance slot.
 */
namespace ExperimenterMain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Input;

    using Branelor.DeviceTools;
    using Branelor.Tools;

    using AlnoTra.SysaLio;

    using GalteLio.InstrumentManagement;
    using GalteLio.IPC;
    using GalteLio.PluginManagement;
    using GalteLio.Tools;

    using NorneMex.Core.ExtensionDefinitions;
    using NorneMex.Core.Instruments.Contracts;

    using WpfTools;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The on evt device changed.
        /// </summary>
        /// <param name="arg">
        /// The arg.
        /// </param>
        protected void OnEvtDeviceChanged(SharedMemoryEventArgs arg)
        {
           // Invoke runs the palette update synchronously on the UI thread and blocks the raiser
           // until it finishes; the same update at start-up goes through DisableDevicePaletteItems
           // without the Dispatcher.
           this.Dispatcher.Invoke(() => this.symbolPaletteHandler.DisableDevicePaletteItems(arg, this.instanceIndex));
        }

        /// <summary>
        /// The command binding save_ on executed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void CommandBindingSave_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
        }

        #region Button event handler

        /// <summary>
        /// The main menu popup_ on click.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MainMenuPopup_OnClick(object sender, RoutedEventArgs e)
        {
            // PlacementTarget is set before IsOpen, so the popup opens positioned against the menu
            // button.
            this.MainMenuPopup.PlacementTarget = this.MenuButton;
            this.MainMenuPopup.IsOpen = true;
        }
        #endregion

        /// <summary>
        /// The check program instance.
        /// </summary>
        /// <returns>
        /// The <see cref="ResultTuple"/>.
        /// </returns>
        private ResultTuple CheckProgramInstance()
        {
            // The handler gets the maximum instance count and the edition's product name, and
            // InitInstanceIndex writes the claimed index into instanceIndex through ref. Events
            // are subscribed only on success, so a failed start receives no shared-memory
            // notifications.
            this.ProgramInstanceHandler = new ProgramInstanceHandler(this.AppSettings.MaxInstanceCount, GeneralTools.GetExperimenterProductName(this.AppSettings.ExperimenterEdition));
            ResultTuple res = this.ProgramInstanceHandler.InitInstanceIndex(ref this.instanceIndex);

            if (res.IsOK())
            {
                this.ProgramInstanceHandler.EvtDeviceChanged += this.OnEvtDeviceChanged;
                this.ProgramInstanceHandler.EvtSampleRateChanged += this.OnEvtSampleRateChanged;
                this.ProgramInstanceHandler.EvtDataAcquisitionRunningChanged += this.OnEvtDataAcquisitionRunningChanged;
                this.ProgramInstanceHandler.EvtW2100HeadstageSelectedChanged += this.OnEvtW2100HeadstageSelectedChanged;
                this.ProgramInstanceHandler.EvtW2100AudioSettingsChanged += this.OnEvtW2100AudioSettingsChanged;
            }

            return res;
        }

        /// <summary>
        /// Applies the device state held in shared memory by other instances.
        /// </summary>
        private void ApplySharedMemoryDeviceState()
        {
            // HandleActionOnSharedMem receives DisableDevicePaletteItems as a callback, which uses
            // symbolPaletteHandler; the constructor therefore calls this only after the palette
            // handler exists.
            this.ProgramInstanceHandler.HandleActionOnSharedMem(this.DisableDevicePaletteItems);
        }

        /// <summary>
        /// Disables the palette items of devices used by other instances.
        /// </summary>
        /// <param name="arg">
        /// The arg.
        /// </param>
        private void DisableDevicePaletteItems(SharedMemoryEventArgs arg)
        {
            this.symbolPaletteHandler.DisableDevicePaletteItems(arg, this.instanceIndex);
        }

        /// <summary>
        /// The on evt w 2 100 audio settings changed.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnEvtW2100AudioSettingsChanged(SharedMemoryEventArgs e)
        {
            // Forwards the event only when a hardware acquisition exists and implements
            // IHardwareDataAcquisition; a null result fails the pattern test, so the event is
            // ignored. The three handlers below follow the same pattern, and none of them goes
            // through the Dispatcher.
            IMultichannelSuiteInstrument dataAcqisition = this.instrumentControl.GetHardwareDataAcquisition();
            if (dataAcqisition is IHardwareDataAcquisition daq)
            {
                daq.HandleW2100AudioSettingsChangedOnOtherInstances(e.SharedMemoryInfos);
            }
        }

        /// <summary>
        /// The on evt w 2 100 headstage selected changed.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnEvtW2100HeadstageSelectedChanged(SharedMemoryEventArgs e)
        {
            // Passes the headstage selections that other instances placed in shared memory to the
            // local acquisition.
            IMultichannelSuiteInstrument dataAcqisition = this.instrumentControl.GetHardwareDataAcquisition();
            if (dataAcqisition is IHardwareDataAcquisition daq)
            {
                daq.HandleW2100HeadstageSelectedChangedOnOtherInstances(e.SharedMemoryInfos);
            }
        }

        /// <summary>
        /// The on evt data acquisition running change.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnEvtDataAcquisitionRunningChanged(SharedMemoryEventArgs e)
        {
            // Lets the local acquisition react when another instance starts or stops acquiring
            // data.
            IMultichannelSuiteInstrument dataAcqisition = this.instrumentControl.GetHardwareDataAcquisition();
            if (dataAcqisition is IHardwareDataAcquisition daq)
            {
                daq.HandleDataAcquisitionRunningChangeOnOtherInstances(e.SharedMemoryInfos);
            }
        }

        /// <summary>
        /// The on evt sample rate changed.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnEvtSampleRateChanged(SharedMemoryEventArgs e)
        {
            // Hands the sample-rate information published by other instances to the local
            // acquisition.
            IMultichannelSuiteInstrument dataAcqisition = this.instrumentControl.GetHardwareDataAcquisition();
            if (dataAcqisition is IHardwareDataAcquisition daq)
            {
                daq.HandleSampleRateChangeOnOtherInstances(e.SharedMemoryInfos);
            }
        }

        /// <summary>
        /// The apply initial main window settings.
        /// </summary>
        private void ApplyInitialMainWindowSettings()
        {
            // Placement is restored only when RestoreMainWindow is set. A left edge at or beyond
            // the virtual screen width resets both coordinates to zero; otherwise each coordinate
            // is kept if it is above -5 and zeroed if not. Example with a virtual width of 3840:
            // Left 4000 gives 0,0; Left 100 with Top -3 keeps both values; Top -10 becomes 0.
            if (this.AppSettings.RestoreMainWindow)
            {
                double maxWidth = SystemParameters.VirtualScreenWidth;
                if (this.AppSettings.WindowLeft >= maxWidth)
                {
                    this.Top = 0;
                    this.Left = 0;
                }
                else
                {
                    if (this.AppSettings.WindowTop > -5)
                    {
                        this.Top = this.AppSettings.WindowTop;
                    }
                    else
                    {
                        this.Top = 0;
                    }

                    if (this.AppSettings.WindowLeft > -5)
                    {
                        this.Left = this.AppSettings.WindowLeft;
                    }
                    else
                    {
                        this.Left = 0;
                    }
                }

                // State and size are applied on every restore, even after the position was reset,
                // and the stored int is cast straight to WindowState.
                this.WindowState = (WindowState)this.AppSettings.WindowState;
                this.Width = this.AppSettings.WindowWidth;
                this.Height = this.AppSettings.WindowHeight;
            }
        }

        /// <summary>
        /// The main window_ on closed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            // Size and position are truncated to int, so a width of 1024.6 is stored as 1024.
            this.AppSettings.WindowWidth = (int)this.Width;
            this.AppSettings.WindowHeight = (int)this.Height;
            this.AppSettings.WindowTop = (int)this.Top;
            this.AppSettings.WindowLeft = (int)this.Left;
            this.AppSettings.WindowState = (int)this.WindowState;

            // The instance slot is freed before the save, so a failed save does not keep the slot
            // claimed.
            this.ProgramInstanceHandler.CloseDownInstance(this.instanceIndex);

            // Only access-denied and IO errors are swallowed, so closing finishes when the
            // settings file cannot be written; any other exception propagates.
            try
            {
                this.AppSettings.SaveGuiToIni();
            }
            catch (System.UnauthorizedAccessException)
            {
                // silently ignore
            }
            catch (System.IO.IOException)
            {
                // silently ignore
            }

            // flush out any remaining trace. 
            System.Diagnostics.Trace.Flush();
        }

        /// <summary>
        /// This gets called after "InitializeComponent()" is finished.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Placement is restored first. The command-line setup file is then loaded only if it
            // was given and exists on disk; a missing file is skipped without a message, and the
            // tuple's second item is passed as null.
            this.ApplyInitialMainWindowSettings();

            if (this.experimentSetupFileAtLoadTime != string.Empty && File.Exists(this.experimentSetupFileAtLoadTime))
            {
                (string, string) experimentSetupStuff = (this.experimentSetupFileAtLoadTime, null);
                this.GetViewModel().LoadExperimentWithDesiredFile(experimentSetupStuff);
            }
        }

        /// <summary>
        /// Handles the dock state changing of the main docking manager.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void DockingManagerMain_OnDockStateChanging(FrameworkElement sender, Syncfusion.Windows.Tools.Controls.DockStateChangingEventArgs e)
        {
            // Delegates to the static handler on DockingManagerHelper, which needs no state from
            // this window.
            CommonGui.DockingManagerHelper.HandleDockStateChanging(sender, e);
        }

        /// <summary>
        /// Shuts down the hardware data acquisition when the window is closing.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            // Runs after PreventClosingIfDataAcquisitionIsRunning; a cancelled close shuts nothing down.
            if (e.Cancel)
            {
                return;
            }

            // Reached only for an uncancelled close; HandleShutdown is called through
            // IDataAcquisition and only when a hardware acquisition exists.
            IMultichannelSuiteInstrument hardwareDataAcquisition = this.instrumentControl?.GetHardwareDataAcquisition();
            if (hardwareDataAcquisition != null)
            {
                (hardwareDataAcquisition as IDataAcquisition).HandleShutdown();
            }
        }

        /// <summary>
        /// The handle device arrival.
        /// </summary>
        /// <param name="deviceId">
        /// The device id.
        /// </param>
        private void HandleDeviceArrival(DeviceID deviceId)
        {
            // Refreshes the view model's device list first, then reconciles the palette and the
            // diagram with the arriving device, using the data-acquisition metadata.
            MainWindowViewModel viewModel = this.GetViewModel();
            viewModel.RefreshAvailableDevices();
            IBranelorExtensionMetadata sysaLioMetaData = this.deviceManager.DataAcquisitionMetaData;
            // GetOriginNode returns the device's diagram node, or null, in Item1, plus an int in
            // Item2. The branches below handle a found node first and then, with no node, an Item2
            // other than -1.
            Tuple<Syncfusion.Windows.Diagram.Node, int> diagramNodeTupleForDeviceId = this.diagramNodeHandler.GetOriginNode(deviceId, true, false);
            if (diagramNodeTupleForDeviceId.Item1 != null)
            {
                InstrumentNodeContent content = (InstrumentNodeContent)diagramNodeTupleForDeviceId.Item1.Content;

                // For a multi-instance SCU device the arriving ID takes the serial number selected
                // on the existing node, so the later equality checks see the same selected serial
                // on both IDs.
                if (deviceId.IsScuMultiInstance() == true)
                {
                    deviceId.Me2100Settings.SelectedMultiInstanceSerialNumber = content.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber;
                }

                // The contents of the nodes from GetHsVersion2Nodes and whether the two IDs are
                // equal both go to AddDataSourceToPaletteWithCheck.
                List<Syncfusion.Windows.Diagram.Node> dataAcquisitionNodes = this.diagramNodeHandler.GetHsVersion2Nodes(deviceId);
                List<InstrumentNodeContent> contentsFromDataAcquisitionNodes = new List<InstrumentNodeContent>();
                foreach (Syncfusion.Windows.Diagram.Node node in dataAcquisitionNodes)
                {
                    contentsFromDataAcquisitionNodes.Add((InstrumentNodeContent)node.Content);
                }

                bool deviceIdsAreMatching = content.DeviceID.Equals(deviceId);
                this.symbolPaletteHandler.AddDataSourceToPaletteWithCheck(
                    deviceId,
                    sysaLioMetaData,
                    deviceIdsAreMatching,
                    contentsFromDataAcquisitionNodes);
            }
            else if (diagramNodeTupleForDeviceId.Item2 != -1)
            {
                // With no node but an Item2 other than -1, a device missing from the palette is
                // added and the origin node is looked up again with the third flag set to true; a
                // device already listed only has its palette item enabled.
                if (!this.symbolPaletteHandler.IsDeviceAvailable(deviceId.ToNameConformingString(), out DeviceID _))
                {
                    this.symbolPaletteHandler.AddDataSourceToPalette(
                        deviceId,
                        sysaLioMetaData,
                        false);
                    diagramNodeTupleForDeviceId = this.diagramNodeHandler.GetOriginNode(deviceId, true, true);
                }
                else
                {
                    this.symbolPaletteHandler.EnableDacqPaletteItem(deviceId);
                }
            }

            // The rest runs only if the palette lists the device's product; otherwise the device's
            // connection state is updated with both flags false. InvalidateRequerySuggested makes
            // WPF re-evaluate CanExecute for all commands.
            if (this.symbolPaletteHandler.IsDeviceProductAvailable(deviceId.ToNameConformingString(), out DeviceID _, out bool _, out bool _))
            {
                // enable and change appereance of dacq node belonging to device
                bool gotHeadstageConnection = deviceId.IsHeadstageConnected(); // for W or SCU device
                CommandManager.InvalidateRequerySuggested();
                // Without a diagram node there is no node to enable, so the method stops once the
                // commands have been refreshed.
                if (diagramNodeTupleForDeviceId.Item1 == null)
                {
                    return;
                }

                InstrumentNodeContent content = (InstrumentNodeContent)diagramNodeTupleForDeviceId.Item1.Content;
                // A node of another product gets both flags false. For a node of the same product
                // whose ID differs beyond the virtual device, the content is first updated to the
                // new ID, and the node is enabled only if the adapter type is unchanged.
                if (content.DeviceID.IsSameProduct(deviceId))
                {
                    if (!content.DeviceID.EqualsWithoutVirtualDevice(deviceId))
                    {
                        this.diagramNodeHandler.UpdateReconnectedNodeContent(
                            diagramNodeTupleForDeviceId.Item1,
                            deviceId);

                        if (content.DeviceID.PropDeviceConfig.AdapterType == deviceId.PropDeviceConfig.AdapterType)
                        {
                            this.EnableDataSourceNode(content, gotHeadstageConnection);
                        }
                        else
                        {
                            this.diagramNodeHandler.UpdateDacqAndHsConnectionStateAfterAssistantSetup(content.DeviceID, false, false);
                        }
                    }
                    else
                    {
                        // When the IDs match, wireless, W2100 and SCU devices are tested in that
                        // order and the first match decides. The node's enabled flag is true when
                        // its acquisition reports at least one connected or selected headstage, so
                        // a count of 0 passes false.
                        if (content.DeviceID.IsWirelessDevice())
                        {
                            int numberOfHealthyWpaHeadstages = ((DataAcquisition)content.Instrument).GetNumberOfConnectedWpaHeadstages();
                            this.EnableDataSourceNode(content, numberOfHealthyWpaHeadstages > 0);
                            return;
                        }

                        if (content.DeviceID.IsW2100Device())
                        {
                            int numberOfHealthyW2100Headstages = ((DataAcquisition)content.Instrument).GetNumberOfSelectedW2100Headstages();
                            this.EnableDataSourceNode(content, numberOfHealthyW2100Headstages > 0);
                            return;
                        }

                        if (content.DeviceID.IsScuDevice())
                        {
                            int numberOfHealthyMe2100Headstages = ((DataAcquisition)content.Instrument).GetNumberOfSelectedMe2100Headstages();
                            this.EnableDataSourceNode(content, numberOfHealthyMe2100Headstages > 0);
                            return;
                        }

                        // if device is still connected to the same driver the node is enabled again
                        if (content.DeviceID.PropDeviceConfig.AdapterType == deviceId.PropDeviceConfig.AdapterType)
                        {
                            this.EnableDataSourceNode(content, gotHeadstageConnection);
                        }
                        else
                        {
                            this.diagramNodeHandler.UpdateDacqAndHsConnectionStateAfterAssistantSetup(content.DeviceID, false, false);
                        }
                    }
                }
                else
                {
                    this.diagramNodeHandler.UpdateDacqAndHsConnectionStateAfterAssistantSetup(content.DeviceID, false, false);
                }
            }
            else
            {
                this.diagramNodeHandler.UpdateDacqAndHsConnectionStateAfterAssistantSetup(deviceId, false, false);
            }
        }

        /// <summary>
        /// The enable data source node.
        /// </summary>
        /// <param name="content">
        /// The content.
        /// </param>
        /// <param name="isEnabled">
        /// The is enabled.
        /// </param>
        private void EnableDataSourceNode(InstrumentNodeContent content, bool isEnabled)
        {
            // Sets the node's connection state with the first flag true and the second as given,
            // then updates the palette entry under the instrument name combined with the device
            // ID.
            this.diagramNodeHandler.UpdateDacqAndHsConnectionStateAfterAssistantSetup(
                content.DeviceID, 
                true, 
                isEnabled);
            string displayText = InstrumentControl.GetInstrumentNameWithDeviceID(content.DeviceID, content.UniqueName);

            // Multi-instance SCU devices pass their selected serial number and false as the fourth
            // argument; every other device passes null and true.
            if (content.DeviceID.IsScuMultiInstance())
            {
                this.symbolPaletteHandler.HandleDataAcquisitionNodeAddition(
                    displayText, 
                    content.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber, 
                    false,
                    false,
                    content.DeviceID);
                return;
            }

            this.symbolPaletteHandler.HandleDataAcquisitionNodeAddition(displayText, null, false, true, content.DeviceID);
        }

        /// <summary>
        /// The handle device removal.
        /// </summary>
        /// <param name="deviceId">
        /// The device id.
        /// </param>
        private void HandleDeviceRemoval(DeviceID deviceId)
        {
            // When the diagram has no data-acquisition node, the device's palette entry is removed
            // at once. A device still tied to a diagram node then keeps that node, updated with
            // both flags false; any other device has its palette entry removed, which can repeat
            // the first removal for the same ID.
            Syncfusion.Windows.Diagram.Node slotNode = this.diagramNodeHandler.GetDataAcquisitionNode();
            if (slotNode == null)
            {
                this.symbolPaletteHandler.RemoveDataSourceFromPalette(deviceId);
            }

            if (this.diagramNodeHandler.GetOriginNode(deviceId, false, false).Item1 != null)
            {
                this.diagramNodeHandler.UpdateDacqAndHsConnectionStateAfterAssistantSetup(deviceId, false, false);
            }
            else
            {
                this.symbolPaletteHandler.RemoveDataSourceFromPalette(deviceId);
            }

            // Makes WPF re-evaluate CanExecute for all commands after the change.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The handle stimulator arrival.
        /// </summary>
        /// <param name="deviceID">
        /// The device id.
        /// </param>
        private void HandleStimulatorArrival(DeviceID deviceID)
        {
            IBranelorExtensionMetadata metaData = this.deviceManager.DataAcquisitionMetaData;

            // Devices matching IsMea21Device, IsMea21LiteDevice, IsW2100Device, IsScuDevice or
            // IsMea21_256Device are not added as separate stimulators; any other device enters the
            // palette with the data-acquisition metadata.
            bool IsMea21 = deviceID.IsMea21Device();
            bool IsMea21Lite = deviceID.IsMea21LiteDevice();

            if (!(IsMea21 || IsMea21Lite || deviceID.IsW2100Device() || deviceID.IsScuDevice() || deviceID.IsMea21_256Device()))
            {
                this.symbolPaletteHandler.AddStimulatorToPalette(deviceID, metaData);
            }
        }

        /// <summary>
        /// The handle stimulator removal.
        /// </summary>
        /// <param name="deviceID">
        /// The device id.
        /// </param>
        private void HandleStimulatorRemoval(DeviceID deviceID)
        {
            // Removal checks no device type; every removed stimulator ID is passed to the palette
            // handler.
            this.symbolPaletteHandler.RemoveStimulatorFromPalette(deviceID);
        }

        /// <summary>
        /// The load instruments into palette.
        /// </summary>
        /// <param name="isTestMode">
        /// The is test mode.
        /// </param>
        private void LoadInstrumentsIntoPalette(bool isTestMode)
        {
            // Both filters exclude the same seven device categories and any description whose
            // operation mode is Instrument, and both apply AreInstrumentsEnabled for the current
            // edition; only the non-test filter also drops descriptions tagged TestMode. Item1
            // holds load errors and Item2 the remaining descriptions grouped by palette category.
            Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, SortedDictionary<string, List<IBranelorExtensionMetadata>>> tuple;
            if (isTestMode)
            {
                // test mode also shows instruments tagged for testing
                tuple = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(
                     (i =>
                         (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Stimulus))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataAcquisition))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Feedback))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ItemTemplate))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Item))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.HeadstageSelector))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Group))
                         && (i.OperationMode != ExtensionEnumerations.GetOperationModeString(ExtensionEnumerations.OperationMode.Instrument))
                        && this.AreInstrumentsEnabled(i, this.AppSettings.ExperimenterEdition)));
            }
            else
            {
                tuple = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(
                     (i =>
                         (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Stimulus))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataAcquisition))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Feedback))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ItemTemplate))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Item))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.HeadstageSelector))
                         && (i.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Group))
                         && (i.StatusTag != "TestMode")
                         && (i.OperationMode != ExtensionEnumerations.GetOperationModeString(ExtensionEnumerations.OperationMode.Instrument))
                        && this.AreInstrumentsEnabled(i, this.AppSettings.ExperimenterEdition)));
            }

            string errorMessage = string.Empty;
            // Error texts are joined with no separator into one message, which is shown only when
            // at least one text was non-empty.
            foreach (Tuple<string, IBranelorExtensionMetadata> tupleItem in tuple.Item1)
            {
                errorMessage += tupleItem.Item1;
            }

            if (errorMessage != string.Empty)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(errorMessage);
            }

            // The palette receives the groups in SortedDictionary key order.
            this.symbolPaletteHandler.AddInstrumentsToPalette(tuple.Item2);
        }

        /// <summary>
        /// The are instruments enabled.
        /// </summary>
        /// <param name="extensionMeta">
        /// The extension meta.
        /// </param>
        /// <param name="edition">
        /// The edition.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        private bool AreInstrumentsEnabled(IBranelorExtensionMetadata extensionMeta, GeneralTools.EnEdition edition)
        {
            // In the Beta edition only the four names below are enabled; every other edition hides
            // any name containing BetaScreen, matched case-sensitively. Example:
            // BetaScreenRecorder is true for Beta and false otherwise, FilterInstrument is true
            // for both, and any unlisted name is false for Beta.
            switch (edition)
            {
                case GeneralTools.EnEdition.Beta:
                    {
                        if ((extensionMeta.UniqueName == "DataAcquisition")
                            || (extensionMeta.UniqueName == "FilterInstrument")
                            || (extensionMeta.UniqueName == "BetaScreenRecorder"))
                        {
                            return true;
                        }

                        return extensionMeta.UniqueName == "BetaScreenInstrumentExperimenter";
                    }
            }

            if (extensionMeta.UniqueName.Contains("BetaScreen"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The process add instrument node.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void ProcessAddInstrumentNode(CommonGui.AddInstrumentNodeEventArgs e)
        {
            // Failures returned in the result are shown here; exceptions propagate to
            // OnAddInstrumentNode, which shows them and restores the cursor.
            ResultTuple res = this.GetViewModel().AddInstrument(e);
            if (!res.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(res.Message);
            }
        }
    }
}

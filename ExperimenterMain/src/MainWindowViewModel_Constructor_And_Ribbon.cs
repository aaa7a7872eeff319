/*
 * Builds the main window's view model and handles its ribbon commands. The constructor wires each
 * ribbon ActionCommand to an execute handler and a can-execute predicate, sets default file
 * folders, the recorder and stimulator states and the theme, subscribes to operating-system
 * session and power events, and creates a popup auto-close timer. The constructor receives no
 * collaborators, so SetExperimenterMain must run afterwards to supply the window, instrument
 * control, diagram, settings and environment, and SetEnvPaths to supply the folders; handlers that
 * use instrumentControl, appSettings, diagramView, mainWindow or rackFilePath depend on those
 * calls. Most predicates disable a command while instrumentControl reports data acquisition
 * started. The options dialogs write their results into appSettings, save them to ini files and
 * pass changed paths on to instrumentControl.
 */
using JaldeVia;
using GalteLio;
using GalteLio.InstrumentManagement;
using GalteLio.IPC;
using GalteLio.Persistance;
using GalteLio.Tools;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Instruments.Contracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace ExperimenterMain
{
    internal partial class MainWindowViewModel : CommonGui.MainWindowViewModelBase
    {
        #region NotifyProp
        /// <summary>
        /// Declared volatile so that a read on one thread sees the latest write from another
        /// without a lock; it starts true.
        /// </summary>
        private volatile bool canExecuteStartStopDataAcquisition = true;

        /// <summary>
        /// Like the other notifying properties here, the setter stores the value and raises
        /// OnChanged every time, even when the value is unchanged, so bindings refresh on every
        /// assignment.
        /// </summary>
        public bool StgLedGreen9On
        {
            get { return stgLedGreen9On; }
            set
            {
                stgLedGreen9On = value;
                OnChanged("StgLedGreen9On");
            }
        }

        public bool StgLedBlue9On
        {
            get { return stgLedBlue9On; }
            set
            {
                stgLedBlue9On = value;
                OnChanged("StgLedBlue9On");
            }
        }

        /// <summary>
        /// Paired with RecorderErrorMessage; each raises its own notification, so setting both
        /// raises two change events.
        /// </summary>
        public bool IsRecorderError
        {
            get { return isRecorderError; }
            set
            {
                isRecorderError = value;
                OnChanged("IsRecorderError");
            }
        }

        public string RecorderErrorMessage
        {
            get { return recorderErrorMessage; }
            set
            {
                recorderErrorMessage = value;
                OnChanged("RecorderErrorMessage");
            }
        }

        /// <summary>
        /// Computed from freeMegaBytesAvailable on each read, with no backing field. Zero means no
        /// value and shows as an empty string; otherwise megabytes are divided by 1024.0 and shown
        /// with two decimals, e.g. 1536 gives "1.50 GB" and 3072 gives "3.00 GB".
        /// </summary>
        public string FreeDiskSpace
        {
            get
            {
                if (freeMegaBytesAvailable == 0)
                    return string.Empty;
                else
                    return string.Format("{0:0.00} GB", freeMegaBytesAvailable / 1024.0);
            }
        }

        /// <summary>
        /// Black when there is no value (zero) or more than 2048 MB (2 GB) is free, otherwise
        /// OrangeRed; e.g. 2049 gives Black, while 2048 and 500 both give OrangeRed.
        /// </summary>
        public Brush FreeDiskSpaceColor
        {
            get
            {
                if (freeMegaBytesAvailable == 0 || freeMegaBytesAvailable > 2048)
                    return System.Windows.Media.Brushes.Black;
                else
                    return System.Windows.Media.Brushes.OrangeRed;
            }
        }

        /// <summary>
        /// These stimulator and subtraction LED groups all start Collapsed and stay hidden until
        /// something sets them Visible.
        /// </summary>
        private Visibility stgLedsMea2100Visibility = Visibility.Collapsed;

        private Visibility stgLedsW2100Hs1Visibility = Visibility.Collapsed;

        private Visibility stgLedsW2100Hs2Visibility = Visibility.Collapsed;

        private Visibility stgLedsW2100Hs3Visibility = Visibility.Collapsed;

        private Visibility stgLedsW2100Hs4Visibility = Visibility.Collapsed;

        private Visibility stgLedsMe2100Hs1Visibility = Visibility.Collapsed;

        private Visibility stgLedsMe2100Hs2Visibility = Visibility.Collapsed;

        private Visibility stgLedsMe2100Hs3Visibility = Visibility.Collapsed;

        private Visibility stgLedsMe2100Hs4Visibility = Visibility.Collapsed;

        private Visibility stgLedsMe2100Scu1Visibility = Visibility.Collapsed;

        private Visibility stgLedsMe2100Scu2Visibility = Visibility.Collapsed;

        private Visibility stgLedsMe2100Scu3Visibility = Visibility.Collapsed;

        private Visibility stgLedsMe2100Scu4Visibility = Visibility.Collapsed;

        private Visibility subtractionLeds1Me2100Visibility = Visibility.Collapsed;

        private Visibility subtractionLeds2Me2100Visibility = Visibility.Collapsed;

        private Visibility subtractionLeds3Me2100Visibility = Visibility.Collapsed;

        private Visibility subtractionLeds4Me2100Visibility = Visibility.Collapsed;

        /// <summary>
        /// The label starts at DefaultDaqTimeLabel.
        /// </summary>
        private string daqTimeLabel = DefaultDaqTimeLabel;

        /// <summary>
        /// True only when the SCU LED group is exactly Visible; both Hidden and Collapsed give
        /// false.
        /// </summary>
        public bool HasMe2100ScuStimulator => StgLedsMe2100ScuVisibility == Visibility.Visible;

        /// <summary>
        /// The setter stores the flag and raises a change notification on every assignment.
        /// </summary>
        public bool LoadingExperimentVisible
        {
            get => loadingExperimentVisible;
            set
            {
                loadingExperimentVisible = value;
                OnChanged(nameof(LoadingExperimentVisible));
            }
        }
        #endregion

        public MainWindowViewModel()
        {
            // Each ActionCommand pairs an execute handler with a predicate; both receive the
            // command parameter as an object.
            CmdStartStopDataAcquisition = new WpfTools.MVVM.ActionCommand(CmdStartStopDataAcquisitionExecute, StartStopDataAcquisitionCommandCanExecute);
            CmdStartStopStimulator = new WpfTools.MVVM.ActionCommand(StartAllStimulatorsExecute, StartAllStimulatorsCommandCanExecute);
            CmdStartStopScuStimulator = new WpfTools.MVVM.ActionCommand(StartAllScuStimulatorsExecute, StartAllScuStimulatorsCommandCanExecute);
            CmdSetDockingManagerState = new WpfTools.MVVM.ActionCommand(CmdSetDockingManagerStateExecute, CmdSetDockingManagerStateCanExecute);
            // The recorder start/stop command switches the recorder on and off.
            CmdStartStopRecorder = new WpfTools.MVVM.ActionCommand(SwitchRecorderOnOffCommandExecute, CanSwitchRecorderOnOffCommandExecute);
            CmdEnableConnection = new WpfTools.MVVM.ActionCommand(CmdEnableConnectionExecute, CanEditConnectionProperty);
            CmdNodeEditLabel = new WpfTools.MVVM.ActionCommand(CmdNodeEditLabelExecute, CmdNodeEditLabelCanExecute);
            CmdNodeContextMenuDisplayDeviceInfo = new WpfTools.MVVM.ActionCommand(CmdNodeContextMenuDisplayDeviceInfoExecute, CmdNodeContextMenuDisplayDeviceInfoCanExecute);
            // Clearing the diagram ignores the command parameter and shares
            // CanEditConnectionProperty with CmdEnableConnection, so the two are enabled and
            // disabled together.
            CmdClearExperiment = new WpfTools.MVVM.ActionCommand(o => ClearExperimentDiagram(), CanEditConnectionProperty);
            CmdLoadExperiment = new WpfTools.MVVM.ActionCommand(HandleLoadFromFileEvent, RequestImportSettingCanExecute);
            CmdSaveExperiment = new WpfTools.MVVM.ActionCommand(HandleSaveExperimentAsEvent, CanSaveExperimentFile);
            CmdSaveExperimentAs = new WpfTools.MVVM.ActionCommand(NewCommandExecute, CanSaveExperimentAs);
            // All seven predefined rack commands share the latest-rack can-execute predicate, so
            // they are always enabled and disabled together; the last two share the reserved one.
            CmdPredefinedRack = new WpfTools.MVVM.ActionCommand(OpenScaffoldExperiment, CmdLatestRack_CanExecute);
            CmdPredefinedRack2 = new WpfTools.MVVM.ActionCommand(OpenSorterExperiment, CmdLatestRack_CanExecute);
            CmdPredefinedRack3 = new WpfTools.MVVM.ActionCommand(OpenSpikeSorterExperiment, CmdLatestRack_CanExecute);
            CmdPredefinedRack4 = new WpfTools.MVVM.ActionCommand(ReservedCommand1, CmdLatestRack_CanExecute);
            CmdPredefinedRack5 = new WpfTools.MVVM.ActionCommand(ReservedCommand2, CmdLatestRack_CanExecute);
            CmdPredefinedRack6 = new WpfTools.MVVM.ActionCommand(ReservedCommand3, CmdLatestRack_CanExecute);
            CmdPredefinedRack7 = new WpfTools.MVVM.ActionCommand(ReservedCommand3, CmdLatestRack_CanExecute);
            // Fit-to-page reuses the docking-manager predicate, which always returns true, so this
            // command is always enabled.
            CmdDiagramFitToPage = new WpfTools.MVVM.ActionCommand(ViewZoomresetCommandExecute, CmdSetDockingManagerStateCanExecute);
            CmdAboutDialog = new WpfTools.MVVM.ActionCommand(CmdAboutDialogExecute, CmdAboutDialogCanExecute);
            CmdHelp = new WpfTools.MVVM.ActionCommand(CmdHelpExecute, CmdHelpCanExecute);
            CmdOptionsDialog = new WpfTools.MVVM.ActionCommand(CmdOptionsDialogExecute, CmdOptionsDialogCanExecute);
            CmdGlobalOptionsDialog = new WpfTools.MVVM.ActionCommand(CmdGlobalOptionsDialogExecute, CmdGlobalOptionsDialogCanExecute);
            CmdAnalyzerOptionsDialog = new WpfTools.MVVM.ActionCommand(CmdAnalyzerOptionsDialogExecute, CmdAnalyzerOptionsDialogCanExecute);
            CmdCheckForUpdates = new WpfTools.MVVM.ActionCommand(CmdCheckForUpdatesExecute, CmdCheckForUpdatesCanExecute);
            // CmdLatestRack uses the same predicate as the predefined rack commands, so the
            // most-recently-used list and those commands are enabled and disabled together.
            CmdLatestRack = new WpfTools.MVVM.ActionCommand(CmdLatestRack_Executed, CmdLatestRack_CanExecute);
            CmdInsertInstrument = new WpfTools.MVVM.ActionCommand(CmdInsertInstrument_Executed, CmdInsertInstrument_CanExecute);

            //init some members
            experimentSetupPersistence = new ExperimentSetupPersistance(
                Assembly.GetExecutingAssembly().GetName().Name,
                Assembly.GetExecutingAssembly().GetName().Version.ToString());

            //set default path for files
            recorderDataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // Both data folders start at the user's personal documents folder until SetEnvPaths
            // replaces them.
            replayerDataFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            //default theme before common settings are loaded
            currentTheme = Theme.BlueTheme;

            RecorderState = EnRecorderState.Off;           // recorder state (recording mode)
            recorderIsManualStart = true;                  // true: manual recording of data (normal mode),
                                                           // false: recording controlled by external device

            StgState = EnStgState.Disconnected;            // stimulator state
            // The main and SCU stimulator states both start Disconnected.
            StgScuState = EnStgState.Disconnected;

            //register to handle system shutdown, logoff and suspend during data acquisition
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(OnPowerModeChanged);
            // SystemEvents are static events, so while subscribed they keep a reference to this
            // instance; each handler checks IsDataAcquisitionRunning before acting.
            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(OnSessionEnding);
            Microsoft.Win32.SystemEvents.SessionEnded += new Microsoft.Win32.SessionEndedEventHandler(OnSessionEnded);

            // The LED and sweep notification child view models are created once here.
            this.EvGenLedViewModel = new EvGenLedViewModel();
            this.SweepNotificationViewModel = new SweepNotificationViewModel();

            StgLedsMea2100Led3Visibility = Visibility.Collapsed;

            // A five-second timer that is created but not started here; its tick closes the popup
            // and stops the timer, so it fires once for each Start.
            autoCloseTimer = new System.Windows.Threading.DispatcherTimer();
            autoCloseTimer.Interval = new TimeSpan(0, 0, 0, 5);
            autoCloseTimer.Tick += new EventHandler(AutoCloseTimer_Tick);
        }

        #region Ribbon commands
        /// <summary>
        /// Stopping inside the tick makes the timer one-shot; without it PopupOpen would be set
        /// false again every five seconds.
        /// </summary>
        private void AutoCloseTimer_Tick(Object sender, EventArgs e)
        {
            PopupOpen = false;
            autoCloseTimer.Stop();
        }

        #region ViewTabItems
        /// <summary>
        /// Always true, so docking-state changes are allowed even during acquisition.
        /// </summary>
        private bool CmdSetDockingManagerStateCanExecute(object arg)
        {
            return true;
        }

        private void CmdSetDockingManagerStateExecute(object arg)
        {
            // Uses mainWindow, which is set only in SetExperimenterMain.
            CommonGui.DockingManagerHelper.SetToolBarDockingManagerState(mainWindow.ToolBarStackPanel);
        }
        #endregion

        #region HelpTabItems
        /// <summary>
        /// Unlike the options predicates, this returns false while instrumentControl is still null
        /// (before SetExperimenterMain) as well as while acquisition is running.
        /// </summary>
        private bool CmdCheckForUpdatesCanExecute(object arg)
        {
            return instrumentControl != null ? !instrumentControl.IsDataAcquisitionStarted : false;
        }

        /// <summary>
        /// Check for updates via BranelorWebUpdate
        /// </summary>
        /// <param name="arg"></param>
        private void CmdCheckForUpdatesExecute(object arg)
        {
            // Passes the command parameter on unchanged.
            CheckForUpdate(arg);
        }

        /// <summary>
        /// Only shows a fixed message when a download completes.
        /// </summary>
        private void Dlg_DownloadFinished(object sender, Branelor.WebUpdate.Dialog.FileDownloadFinishedEventArgs e)
        {
            MessageBox.Show("Download finished");
        }

        /// <summary>
        /// Invoked at a broadcast message.
        /// Stop data acquisition on windows shut down if running.
        /// Shut down hardware not considering the current hardware state.
        /// Shut down of adapter or host computer during data acquisition may cause all recorded data since last save time to be lost.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSessionEnded(object sender, Microsoft.Win32.SessionEndedEventArgs e)
        {
            //the window is shutting down and the data is lost anyway
            if (IsDataAcquisitionRunning)
            {
                // Devices are stopped before the flag is cleared, so the flag never reads false
                // while devices are still acquiring; the same order is used in the shutdown and
                // suspend handlers.
                StopDataAcquisitionFromDevices();

                IsDataAcquisitionRunning = false;
            }
        }

        /// <summary>
        /// Cancel a logoff while data acquisition is running, stop data acquisition on system shutdown.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // Only logoff is cancelled. On shutdown the handler does not cancel; it stops
            // acquisition instead. Other reasons are ignored.
            switch (e.Reason)
            {
                case Microsoft.Win32.SessionEndReasons.Logoff:
                    if (IsDataAcquisitionRunning)
                    {
                        // Setting Cancel asks the system to abort the logoff; the message box then
                        // tells the user why.
                        e.Cancel = true;
                        MessageBox.Show("Data acquisition still running");
                    }
                    break;
                case Microsoft.Win32.SessionEndReasons.SystemShutdown:
                    if (IsDataAcquisitionRunning)
                    {
                        StopDataAcquisitionFromDevices();

                        IsDataAcquisitionRunning = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// When system changes to suspension the data acqusition will be stopped.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // Only Suspend is acted on; resume and status changes fall through to default.
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Suspend:
                    if (IsDataAcquisitionRunning)
                    {
                        StopDataAcquisitionFromDevices();

                        IsDataAcquisitionRunning = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same rule as the update check: disabled while instrumentControl is null or acquisition
        /// is running.
        /// </summary>
        private bool CmdHelpCanExecute(object arg)
        {
            return instrumentControl != null ? !instrumentControl.IsDataAcquisitionStarted : false;
        }

        private void CmdHelpExecute(object arg)
        {
            // The edition chooses which manual opens. Process.Start with a document address hands
            // it to the shell's default handler.
            if (appSettings.ExperimenterEdition == GeneralTools.EnEdition.BetaScreen)
            {
                Process.Start("http://docs.example/manuals/MEA2100-Beta-Screen-System_Manual.pdf");
            }
            else
            {
                Process.Start("http://docs.example/manuals/Experimenter_Manual.pdf");
            }
        }
        #endregion

        #region ConfigTabItems
        /// <summary>
        /// Always true, so instruments can be inserted at any time.
        /// </summary>
        private bool CmdInsertInstrument_CanExecute(object arg)
        {
            return true;
        }

        //(WPF AddIn) Insert the instrument at the given palette index.
        private void CmdInsertInstrument_Executed(object arg)
        {
            // arg must be a string holding an integer palette row. A non-string throws
            // InvalidCastException and a non-numeric string throws FormatException.
            int iRow = int.Parse((string)arg);

            //find instrument in the list
            if (iRow < diagramControl.SymbolPalette.SymbolGroups[0].Items.Count)
            {
                // The row picks an item from the first symbol group; its content supplies the
                // unique name, Guid and name-with-device-id.
                PaletteItemContent pic = (PaletteItemContent)(diagramControl.SymbolPalette.SymbolGroups[0].Items[iRow] as Syncfusion.Windows.Diagram.SymbolPaletteItem).Content;

                // A fresh node is created first and handed to AddInstrument with the palette data;
                // the last argument is an empty string.
                Syncfusion.Windows.Diagram.Node newNode = diagramNodeHandler.CreateNode();

                AddInstrument(new CommonGui.AddInstrumentNodeEventArgs(newNode, pic.UniqueName, pic.Guid, pic.NameWithDeviceID, string.Empty));
            }
        }

        /// <summary>
        /// Requires a set instrumentControl that is not acquiring; while instrumentControl is null
        /// this returns false.
        /// </summary>
        private bool CmdLatestRack_CanExecute(object arg)
        {
            return (instrumentControl != null && instrumentControl.IsDataAcquisitionStarted == false);
        }

        private void CmdLatestRack_Executed(object arg)
        {
            //create path file and execute rack file
            //read the overview file

            List<CommonGui.ExperimentFileInfo> mru = LoadMostRecentlyUsedInternal(false);

            // arg is a string row index, parsed the same way as in CmdInsertInstrument_Executed;
            // rows at or beyond the list count do nothing.
            int iRow = int.Parse((string)arg);

            if (iRow < mru.Count)
            {
                // Sorts newest first, so row 0 is the most recently used file. E.g. entries last
                // used at 10:00, 12:00 and 11:00 are ordered 12:00, 11:00, 10:00, and arg "1"
                // selects the 11:00 entry.
                mru.Sort((x, y) => DateTime.Compare(y.LastUsedTime, x.LastUsedTime));

                string fullFilePath = mru[iRow].FileName;
                string description = mru[iRow].Description;

                // Stored names are joined to rackFilePath; if a stored name is already rooted,
                // Path.Combine returns it unchanged. An empty name stays empty and is skipped
                // below.
                if (fullFilePath != string.Empty)
                {
                    fullFilePath = Path.Combine(rackFilePath, fullFilePath);
                }
                else
                {
                    fullFilePath = string.Empty;
                }

                (string absPath, string description) rackFile = (fullFilePath, description);

                if (rackFile.absPath != string.Empty)
                {
                    // Only a non-empty path is loaded; the description travels with it in the
                    // tuple.
                    LoadExperimentWithDesiredFile(rackFile);
                }
            }
        }


        private bool CmdNodeContextMenuDisplayDeviceInfoCanExecute(object arg)
        {
            // The null-conditional gives null when instrumentControl is unset, and null != true is
            // true, so the command is enabled before SetExperimenterMain and disabled only during
            // acquisition.
            return (instrumentControl?.IsDataAcquisitionStarted) != true;
        }

        /// <summary>
        /// Display properties of an instrument in the instrument table
        /// </summary>
        /// <param name="arg"></param>
        private void CmdNodeContextMenuDisplayDeviceInfoExecute(object arg)
        {
            // The dialog and its model are built before the selection check; when the selection
            // count is not exactly one, nothing is shown.
            DlgShowInstrumentInfo dlgShowDeviceInfo = new DlgShowInstrumentInfo();
            DlgShowInstrumentInfoViewModel model = new DlgShowInstrumentInfoViewModel();

            //assuming that only one is selected
            if (diagramView.SelectionList.Count == 1)
            {
                //get selected item
                Syncfusion.Windows.Diagram.Node node = diagramView.SelectionList[0] as Syncfusion.Windows.Diagram.Node;

                // If the single selected item is not a Node, the fill-in is skipped but the dialog
                // below still opens with an empty model.
                if (node != null)
                {
                    // Throws InvalidCastException if the node's content is not an
                    // InstrumentNodeContent.
                    InstrumentNodeContent instrumentNode = (InstrumentNodeContent)node.Content;

                    model.UserDefinedInstrumentName = instrumentNode.UserDefinedInstrumentName;
                    model.Version = instrumentNode.InstrumentIdentifier.GetStandardVersionString();
                    // Without a device id the display name is used and the serial number and
                    // adapter type read "N/A".
                    if (instrumentNode.DeviceID != null)
                    {
                        model.DeviceName = instrumentNode.DeviceID.DeviceName;
                        model.SerialNumber = instrumentNode.DeviceID.SerialNumber;
                        model.AdapterType = instrumentNode.DeviceID.PropDeviceConfig.GetAdapterTypeString();
                    }
                    else
                    {
                        model.DeviceName = instrumentNode.DisplayName;
                        model.SerialNumber = "N/A";
                        model.AdapterType = "N/A";
                    }
                }

                //set data context, show
                dlgShowDeviceInfo.DataContext = model;

                dlgShowDeviceInfo.ShowDialog();
            }
        }

        /// <summary>
        /// Same null-conditional rule as the device-info predicate: enabled until acquisition
        /// starts.
        /// </summary>
        private bool CmdNodeEditLabelCanExecute(object arg)
        {
            return (instrumentControl?.IsDataAcquisitionStarted) != true;
        }

        /// <summary>
        /// Edit a user defined instrument name
        /// </summary>
        /// <param name="arg"></param>
        private void CmdNodeEditLabelExecute(object arg)
        {
            //assuming that only one is selected
            if (diagramView.SelectionList.Count == 1)
            {
                //get selected item
                Syncfusion.Windows.Diagram.Node node = diagramView.SelectionList[0] as Syncfusion.Windows.Diagram.Node;

                // Anything other than a single selected Node is ignored, and no dialog appears.
                if (node != null)
                {
                    //get node content
                    InstrumentNodeContent nodeContent = (InstrumentNodeContent)node.Content;

                    //update viewmodel default text fields
                    BranelorUserControls.InputDialog.InputDialog inputDialog = new BranelorUserControls.InputDialog.InputDialog();
                    BranelorUserControls.InputDialog.InputDalogViewModel inputDialogVm = new BranelorUserControls.InputDialog.InputDalogViewModel();

                    // The prompt is prefilled with the current user-defined name so the user can
                    // edit it.
                    inputDialogVm.TitleVisible = false;
                    inputDialogVm.PromptText = "Please enter a name for the instrument:";
                    inputDialogVm.InputText = nodeContent.UserDefinedInstrumentName;

                    //invoke dialog
                    inputDialog.DataContext = inputDialogVm;
                
                    // ShowDialog returns a nullable bool; only an explicit true applies the name,
                    // so cancelling or closing leaves everything unchanged.
                    if (inputDialog.ShowDialog() == true)
                    {
                        //set the input text to node
                        nodeContent.UserDefinedInstrumentName = inputDialogVm.InputText;

                        //set DisplayName of instrument

                        NorneMex.Core.Instruments.Contracts.InstrumentBase instrument = (NorneMex.Core.Instruments.Contracts.InstrumentBase)nodeContent.Instrument;

                        // The node content is updated first, and the instrument then takes its
                        // name from that content, so both hold the same text; the docking header
                        // gets the shortened form.
                        instrument.SetUserDefinedName(nodeContent.UserDefinedInstrumentName);

                        //use smaller text in the docking title
                        Syncfusion.Windows.Tools.Controls.DockingManager.SetHeader(instrument.UI, nodeContent.ShortenedUserDefinedInstrumentName);
                    }
                }
            }
        }
        #endregion

        #region OptionsTabItems
        private bool CmdAnalyzerOptionsDialogCanExecute(object arg)
        {
            // True when appSettings is still null or the edition is not BetaScreen. The BetaScreen
            // edition disables this command in all states.
            bool isExperimenter = appSettings != null ? (appSettings.ExperimenterEdition == GeneralTools.EnEdition.BetaScreen ? false : true) : true;

            if (isExperimenter == false)
                return false;

            // For the other editions, the command is enabled while instrumentControl is null and
            // disabled during acquisition.
            return instrumentControl != null ? !instrumentControl.IsDataAcquisitionStarted : true;
        }

        /// <summary>
        /// Execute options dialog for running instance
        /// </summary>
        /// <param name="arg"></param>
        private void CmdAnalyzerOptionsDialogExecute(object arg)
        {
            ExperimenterMain.OptionsDialog.DlgAnalyzerOptions dlg = new OptionsDialog.DlgAnalyzerOptions();

            // The dialog's view model reads its initial values from appSettings.
            ExperimenterMain.OptionsDialog.DlgAnalyzerOptionsViewModel dlgVm = new ExperimenterMain.OptionsDialog.DlgAnalyzerOptionsViewModel(appSettings);

            dlg.DataContext = dlgVm;

            if (dlg.ShowDialog() == true)
            {
                // On OK the new file name base is stored in the settings first, and
                // instrumentControl is then told about it.
                appSettings.AnalyzerExportFileNameBase = dlgVm.AnalyzerExportFileNameBase;

                instrumentControl.AnalyzerExportFileNameBaseChanged(appSettings.AnalyzerExportFileNameBase);
            }
        }

        private bool CmdGlobalOptionsDialogCanExecute(object arg)
        {
            // Same edition and acquisition rule as the analyzer options predicate.
            bool isExperimenter = appSettings != null ? (appSettings.ExperimenterEdition == GeneralTools.EnEdition.BetaScreen ? false : true) : true;

            if (isExperimenter == false)
                return false;

            return instrumentControl != null ? !instrumentControl.IsDataAcquisitionStarted : true;
        }

        /// <summary>
        /// Execute options dialog for running instance
        /// </summary>
        /// <param name="arg"></param>
        private void CmdGlobalOptionsDialogExecute(object arg)
        {
            ExperimenterMain.OptionsDialog.DlgGlobalOptions dlg = new OptionsDialog.DlgGlobalOptions();

            //assuming, that we are no longer running multi instance on startup, because we are the running instance currently
            ExperimenterMain.OptionsDialog.DlgGlobalOptionsViewModel dlgVm = new OptionsDialog.DlgGlobalOptionsViewModel(appSettings.IsMe2100MultiInstanceMode, appSettings.ScuStimulatorMode, globalEnvironment.TestMode);

            dlg.DataContext = dlgVm;

            if (dlg.ShowDialog() == true)
            {
                // EffectiveScuStimulatorMode is what gets stored, rather than a raw selection.
                appSettings.IsMe2100MultiInstanceMode = dlgVm.IsMultiInstanceMode;
                appSettings.ScuStimulatorMode = dlgVm.EffectiveScuStimulatorMode;

                //write global settings
                try
                {
                    // The settings in memory have already changed before saving. The restart
                    // notice appears only if the save succeeds; a failure shows just the exception
                    // message.
                    appSettings.SaveCommonOptionsToIni();

                    MessageBox.Show("Please restart the software to change the mode for the ME2100 / MEA2100-Mini device");
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }

        private bool CmdOptionsDialogCanExecute(object arg)
        {
            // Enabled while instrumentControl is null; disabled only during acquisition.
            return instrumentControl != null ? !instrumentControl.IsDataAcquisitionStarted : true;
        }

        private void CmdOptionsDialogExecute(object arg)
        {
            ExperimenterMain.OptionsDialog.DlgOptions dlg = new OptionsDialog.DlgOptions();

            // The view model receives both the settings and the dialog window.
            ExperimenterMain.OptionsDialog.DlgOptionsViewModel dlgVm = new OptionsDialog.DlgOptionsViewModel(appSettings, dlg);

            dlgVm.IsThemeSelectionEnabled = true;

            //enable the replayer path only if a replayer is part of the instruments
            dlgVm.IsReplayerPathEnabled = isReplayerInInstrumentOption;

            //get current value for theme
            var foundTheme = dlgVm.AvailableThemes.Find(item => item.ThemeString == appSettings.GuiTheme);

            //set current theme as selected
            dlgVm.SelectedTheme = foundTheme;

            //lambda expression to check of seleted theme is different from current - update the state of CmdApply
            dlgVm.IsSelectedThemeDifferentFromCurrent = theme => CurrentTheme != theme;
            // Lets the dialog apply a theme before it closes; the string is read from
            // SelectedTheme at call time. A theme applied this way stays applied even if the
            // dialog is then cancelled.
            dlgVm.ApplyThemeAction = theme => ApplyThemeByUserChoice(theme, dlgVm.SelectedTheme.ThemeString);

            //attach viewmodel
            dlg.DataContext = dlgVm;

            if (dlg.ShowDialog() == true)
            {
                //write folders back in settings object
                appSettings.PathToRackFiles = dlgVm.PathToRackFiles;
                appSettings.PathToRecorderDataFiles = dlgVm.PathToRecorderDataFiles;
                appSettings.PathToReplayerDataFiles = dlgVm.PathToReplayerDataFiles;
                appSettings.PathToCustomLayoutFiles = dlgVm.PathToCustomLayoutFiles;
                appSettings.PathToStimulusFiles = dlgVm.PathToStimulusFiles;

                //save in ini file
                appSettings.SavePathsToIni();

                //write back in UI environment = update backing fields
                SetEnvPaths(appSettings.PathToRackFiles, appSettings.PathToRecorderDataFiles, appSettings.PathToReplayerDataFiles, appSettings.PathToAnalyzerExportFiles, appSettings.AnalyzerExportFileNameBase, appSettings.PathToUserConfigFiles, appSettings.PathToCustomLayoutFiles, appSettings.PathToStimulusFiles, firmwarePath);

                //inform instrument
                instrumentControl.RecorderDataFilePathChanged(appSettings.PathToRecorderDataFiles);
                // After the fields are refreshed, each consumer is told about its new folder.
                instrumentControl.ReplayerDataFilePathChanged(appSettings.PathToReplayerDataFiles);

                // The data-export instrument receives the recorder data folder, not a separate
                // export folder.
                instrumentControl.DataExportInstrumentFilePathChanged(appSettings.PathToRecorderDataFiles);

                instrumentControl.StimulusFilePathChanged(appSettings.PathToStimulusFiles);

                // If Apply already set this theme, ApplyThemeByUserChoice returns early because
                // CurrentTheme already matches.
                ApplyThemeByUserChoice(dlgVm.SelectedTheme.Theme, dlgVm.SelectedTheme.ThemeString);
            }
        }

        /// <summary>
        /// Sets CurrentTheme and then records the theme string in appSettings.GuiTheme; writing
        /// that setting to disk is not done here.
        /// </summary>
        private void ApplyThemeByUserChoice(NorneMex.Core.Instruments.Accessories.VisualAppearance.Theme newTheme, string newThemeString)
        {
            // When the theme is unchanged, neither CurrentTheme nor the settings string is
            // written.
            if (CurrentTheme == newTheme)
            {
                return;
            }

            CurrentTheme = newTheme;

            appSettings.GuiTheme = newThemeString;
        }
        #endregion

        #region AboutTabItems
        /// <summary>
        /// Enabled while instrumentControl is null; disabled only during acquisition.
        /// </summary>
        private bool CmdAboutDialogCanExecute(object arg)
        {
            return instrumentControl != null ? !instrumentControl.IsDataAcquisitionStarted : true;
        }

        private void CmdAboutDialogExecute(object arg)
        {
            ExperimenterMain.AboutDialog.DlgAbout wdlgAbout = new AboutDialog.DlgAbout();
            ExperimenterMain.AboutDialog.DlgAboutViewModel dlgVm = new AboutDialog.DlgAboutViewModel();

            // Name, architecture and version all come from the executing assembly. Edition is set
            // only for BetaScreen; otherwise the view model keeps its own default.
            dlgVm.ProgramName = Assembly.GetExecutingAssembly().GetName().Name;

            if (appSettings.ExperimenterEdition == GeneralTools.EnEdition.BetaScreen)
            {
                //60 channel at some labs it's called Beta screen edition
                dlgVm.Edition = "Beta-Screen Edition";
            }

            // Describes the architecture the assembly was built for, as reported by its
            // AssemblyName, not the processor of the machine.
            dlgVm.ProcessorArchitecture = GetProcArchitectureString(Assembly.GetExecutingAssembly().GetName().ProcessorArchitecture);
            dlgVm.ProgramVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            wdlgAbout.DataContext = dlgVm;

            wdlgAbout.ShowDialog();
        }

        /// <summary>
        /// Convert processor architecture to a friendly readable string
        /// </summary>
        /// <param name="arch"></param>
        /// <returns></returns>
        private static string GetProcArchitectureString(ProcessorArchitecture arch)
        {
            // Maps each ProcessorArchitecture member to a label followed by the enum name, e.g.
            // X86 gives "32 Bit (X86)", and Amd64 and IA64 both count as 64 bit. Only a value
            // outside the named members reaches "NA".
            switch (arch)
            {
                case ProcessorArchitecture.Amd64:
                case ProcessorArchitecture.IA64:
                    {
                        return "64 Bit (" + arch.ToString() + ")";
                    }
                case ProcessorArchitecture.X86:
                    {
                        return "32 Bit (" + arch.ToString() + ")";
                    }
                case ProcessorArchitecture.MSIL:
                    {
                        return "OS specific - 64 Bit on 64 OS, 32 Bit on 32 OS (" + arch.ToString() + ")";
                    }
                case ProcessorArchitecture.None:
                    {
                        return "Not available (" + arch.ToString() + ")";
                    }
                case ProcessorArchitecture.Arm:
                    {
                        return "ARM processor (" + arch.ToString() + ")";
                    }
                default:
                    return "NA";
            }
        }

        #endregion

        //Prevent deletion of an instrument
        protected override bool OnNodeDeleteCanExecute(object arg)
        {
            // While IsFromRecordingFinished is true, deletion is blocked; otherwise the base class
            // decides.
            if (IsFromRecordingFinished == true)
                return false;

            return base.OnNodeDeleteCanExecute(arg);
        }

        protected override void OnPortMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Marking the event handled and returning skips the base port hover behaviour while
            // IsFromRecordingFinished is true.
            if (IsFromRecordingFinished == true)
            {
                e.Handled = true;
                return;
            }

            base.OnPortMouseEnter(sender, e);
        }
        #endregion

        #region Init methods
        /// <summary>
        /// This method start the member initialization and is needed for partial class definition.
        /// </summary>
        /// <param name="mainWindow"></param>
        /// <param name="instrumentControl"></param>
        /// <param name="diagramView"></param>
        /// <param name="diagramNodeHandler"></param>
        /// <param name="dockingManager"></param>
        /// <param name="symbolPaletteHandler"></param>
        /// <param name="programInstanceHandler"></param>
        /// <param name="instanceIndex"></param>
        /// <param name="deviceManager"></param>
        /// <param name="diagramModel"></param>
        /// <param name="diagramControl"></param>
        /// <param name="appSettings"></param>
        /// <param name="globalEnvironment"></param>
        public void SetExperimenterMain(MainWindow mainWindow, InstrumentControl instrumentControl, Syncfusion.Windows.Diagram.DiagramView diagramView, DiagramNodeHandler diagramNodeHandler,
            Syncfusion.Windows.Tools.Controls.DockingManager dockingManager, SymbolPaletteHandler symbolPaletteHandler, ProgramInstanceHandler programInstanceHandler, int instanceIndex,
            DeviceManager deviceManager, ExperimentDiagramSettings diagramModel, Syncfusion.Windows.Diagram.DiagramControl diagramControl, ApplicationSettings appSettings, NorneMex.Utilities.GlobalEnvironment globalEnvironment)
        {
            // Must be called after construction and before any command that dereferences these
            // fields. The stored diagram model is taken from diagramControl.Model.
            this.instrumentControl = instrumentControl;
            this.diagramView = diagramView;
            this.diagramNodeHandler = diagramNodeHandler;
            this.dockingManager = dockingManager;
            this.symbolPaletteHandler = symbolPaletteHandler;
            this.programInstanceHandler = programInstanceHandler;
            this.deviceManager = deviceManager;
            this.InstanceIndex = instanceIndex;
            this.diagramModel = diagramControl.Model;
            this.diagramControl = diagramControl;
            this.appSettings = appSettings;
            this.globalEnvironment = globalEnvironment;
            this.mainWindow = mainWindow;
        }

        public void SetEnvPaths(string rackPath, string recorderPath, string replayerPath, string analyzerPath, string analyzerNameBase, string configPath, string customLayoutPath, string stimFilePath, string firmwarePath)
        {
            // Replaces the personal-folder defaults set in the constructor; the options dialog
            // calls this again after the user changes paths.
            this.rackFilePath = rackPath;
            this.recorderDataFilePath = recorderPath;
            this.replayerDataFilePath = replayerPath;
            this.analyzerExportFileNameBase = analyzerNameBase;
            this.userConfigFilePath = configPath;
            this.customLayoutDir = customLayoutPath;
            this.stimulusFilePath = stimFilePath;
            this.firmwarePath = firmwarePath;
        }
        #endregion
    }
}

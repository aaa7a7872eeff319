/*
 * Builds and wires the experimenter main window. The constructor parses command-line options,
 * picks a theme and claims a program instance slot. It then creates the docking, diagram and
 * symbol palette helpers, starts the instrument bootstrapper and fills the palette with data
 * sources, stimulators and instruments before handing every collaborator to MainWindowViewModel.
 * Most later work goes through GetViewModel, which reads DataContext, so the view model must be
 * assigned first. Instrument-control events are queued onto the Dispatcher, diagram and palette
 * events wrap view model calls in a wait cursor and error messages, and two Closing handlers run
 * in the order they are attached.
 */
namespace ExperimenterMain
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;

    using CommonGui;

    using GalteLio.InstrumentManagement;
    using GalteLio.IPC;
    using GalteLio.Persistance;
    using GalteLio.PluginManagement;
    using GalteLio.Tools;

    using NorneMex.Core.ExtensionDefinitions;
    using NorneMex.Core.Instruments.Accessories.VisualAppearance;
    using NorneMex.Core.Instruments.Contracts;
    using NorneMex.Utilities;

    using Branelor.Tools;

    using AlnoTra.SysaLio;

    using BranelorUserControls.BlinkingLedControl;

    using Syncfusion.Windows.Diagram;

    using WpfTools;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region Private Fields

        /// <summary>
        /// The default instrument image.
        /// </summary>
        private const string DefaultInstrumentImage = "DefaultInstrumentIconImage";

        /// <summary>
        /// The default instrument image not found path.
        /// </summary>
        private const string DefaultInstrumentImageNotFound = "DefaultInstrumentIconNotFound.png";

        /// <summary>
        /// The default image path.
        /// </summary>
        private const string DefaultImagePath = "pack://application:,,,/Resources/DefaultInstrumentIconImage";

        /// <summary>
        /// The default image not found path.
        /// </summary>
        private const string DefaultImageNotFoundPath = "pack://application:,,,/Resources/DefaultInstrumentIconNotFound.png";

        /// <summary>
        /// The index of this instance.
        /// </summary>
        private int instanceIndex;

        /// <summary>
        /// The instrument control.
        /// </summary>
        private readonly InstrumentControl instrumentControl;

        /// <summary>
        /// The device manager.
        /// </summary>
        private readonly JaldeVia.DeviceManager deviceManager;

        /// <summary>
        /// The symbol palette handler.
        /// </summary>
        private readonly SymbolPaletteHandler symbolPaletteHandler;

        /// <summary>
        /// The diagram node handler.
        /// </summary>
        private readonly DiagramNodeHandler diagramNodeHandler;

        /// <summary>
        /// The experiment diagram settings.
        /// </summary>
        private ExperimentDiagramSettings experimentDiagramSettings;

        /// <summary>
        /// The docking manager helper.
        /// </summary>
        private DockingManagerHelper dockingManagerHelper;

        /// <summary>
        /// The diagram helper.
        /// </summary>
        private DiagramHelper diagramHelper;

        /// <summary>
        /// The experiment setup file, if given as argument to bypass file dialog.
        /// </summary>
        private readonly string experimentSetupFileAtLoadTime;

        #endregion

        #region Private Properties

        /// <summary>
        /// Gets or sets the application settings.
        /// </summary>
        private ApplicationSettings AppSettings { get; set; }

        /// <summary>
        /// Gets or sets the program instance handler.
        /// </summary>
        private ProgramInstanceHandler ProgramInstanceHandler { get; set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            // Environment.GetCommandLineArgs includes the program path as its first element, so
            // CommandLineOptions receives the full argument list, not only the user's switches.
            CommandLineOptions cmdLine = new CommandLineOptions(Environment.GetCommandLineArgs());
            bool debugMode = cmdLine.DebugOption.IsMatched;

            // An empty string marks that no setup file was given; the path patch below and
            // OnLoaded both test for exactly this value.
            if (cmdLine.ExperimentSetupOption.IsMatched)
            {
                this.experimentSetupFileAtLoadTime = (string)cmdLine.ExperimentSetupOption.Value;
            }
            else
            {
                this.experimentSetupFileAtLoadTime = string.Empty;
            }

            // The view model is assigned to DataContext before anything else because GetViewModel
            // casts DataContext; called any earlier it would return null and the theme switch
            // below would throw.
            MainWindowViewModel viewModel = new MainWindowViewModel();
            this.DataContext = viewModel;

            this.AppSettings = new ApplicationSettings();

            #region setting the current theme
            // Maps the stored theme name to the Theme enum; any unknown name is traced and falls
            // back to Standard, so CurrentTheme is set before the window content is built.
            switch (this.AppSettings.GuiTheme)
            {
                case "Red Light": this.GetViewModel().CurrentTheme = Theme.RedLight; break;
                case "Standard": this.GetViewModel().CurrentTheme = Theme.Standard; break;
                default: { Trace.TraceInformation("Could not find GuiTheme: {0}", this.AppSettings.GuiTheme); this.GetViewModel().CurrentTheme = Theme.Standard; } break;
            }
            #endregion setting the current theme

            // Named XAML elements such as DockingManagerMain and DiagramControlMain exist only
            // after InitializeComponent, so every helper that takes them is created after this
            // call.
            this.InitializeComponent();

            // CheckProgramInstance fills instanceIndex through a ref argument and subscribes the
            // shared-memory events; on failure the constructor returns right after requesting
            // shutdown, so none of the later setup runs and the remaining fields keep their
            // defaults.
            ResultTuple res = this.CheckProgramInstance();
            if (!res.IsOK())
            {
                System.Windows.MessageBox.Show(
                    res.Message, 
                    "Multi Channel Experimenter", 
                    MessageBoxButton.OK, 
                    MessageBoxImage.Error);
                Application.Current.Shutdown();
                return;
            }

            // The index is known only once CheckProgramInstance has run, so the settings receive
            // it here rather than when they are created.
            this.AppSettings.SetInstanceIndex(this.instanceIndex);

            // Patch path of experimentSetupFile, because this file is expected to be in same directory as rack files...
            if (this.experimentSetupFileAtLoadTime != string.Empty)
            {
                // Path.Combine returns the second part unchanged when it is rooted, so an absolute
                // argument survives; a bare name such as a.xml with rack path Racks becomes
                // Racks\a.xml.
                this.experimentSetupFileAtLoadTime = Path.Combine(this.AppSettings.PathToRackFiles, this.experimentSetupFileAtLoadTime);
            }

            // Computed once and reused for both LoadAvailableDataSources and SetEnvPaths, so both
            // see the same folder.
            string pathToFirmwares = GetFirmwareDirectory();
            // Loaded restores the window placement and opens the command-line setup file; Closed
            // saves the placement and releases the instance slot.
            this.Loaded += this.OnLoaded;
            this.Closed += this.MainWindow_OnClosed;
            // Setting Cancel here keeps the window open; MainWindow_OnClosing is added after it, so
            // it sees the Cancel and shuts nothing down.
            this.Closing += this.PreventClosingIfDataAcquisitionIsRunning;
            this.Closing += this.MainWindow_OnClosing;

            // The helper pairs the docking manager with the diagram control, and
            // InitDockingManager runs at once so docking is configured before the diagram helpers
            // are created.
            this.dockingManagerHelper = new DockingManagerHelper(this.DockingManagerMain, this.DiagramControlMain);
            this.dockingManagerHelper.InitDockingManager();

            #region instrument envionment & variables

            this.instrumentControl = new InstrumentControl();
            // Both handlers queue their work on the Dispatcher, so the view model runs it on the
            // UI thread whichever thread raises these events.
            this.instrumentControl.EvtMiniRecordingFinished += this.OnEvtMiniRecordingFinished;
            this.instrumentControl.EvtMiniRecordingStart += this.OnEvtMiniRecordingStart;

            // initialize diagram node handler
            this.diagramNodeHandler = new DiagramNodeHandler(this.DiagramControlMain, (ConnectorType)this.AppSettings.DiagramConnectorType, this.AppSettings.IsLineRoutingEnabled);
            // Passing the current theme as both the old and the new value pushes the initial theme
            // into the instrument control.
            this.instrumentControl.ThemeChanged(this.GetViewModel().CurrentTheme, this.GetViewModel().CurrentTheme);
            // DiagramHelper turns user actions on the diagram into the four events below; each
            // handler forwards to the view model and reports failures in a message box.
            this.diagramHelper = new DiagramHelper(this.DiagramView, this.DiagramControlMain, this.diagramNodeHandler, this.instrumentControl);
            this.diagramHelper.InitDiagramControl();
            this.diagramHelper.EvtAddInstrumentNode += this.OnAddInstrumentNode;
            this.diagramHelper.EvtOpenInstrumentGui += this.OnOpenInstrumentGui;
            this.diagramHelper.EvtRemoveInstrumentNode += this.OnEvtNodeRemoveInstrument;
            this.diagramHelper.EvtConnectorDragEnd += this.OnEvtConnectorDragEnd;
            #endregion

            // The bootstrapper gets the executing assembly's location and a list naming one plugin
            // assembly. Its PluginPath feeds the palette handler built next, together with the
            // default and not-found icon pack URIs; the palette handler's DeviceManager is set
            // later, and only if the bootstrapper starts.
            List<string> pluginList = new List<string> { "AlnoTra.dll" };
            InstrumentBootstrapper intrumdentBootstrapper = InstrumentBootstrapper.GetInstance(Assembly.GetExecutingAssembly().Location, pluginList);

            // init global symbol palette
            this.symbolPaletteHandler = new SymbolPaletteHandler(
                                        this.DiagramControlMain, 
                                        DefaultImagePath, 
                                        DefaultImageNotFoundPath, 
                                        intrumdentBootstrapper.PluginPath, 
                                        this.AppSettings, 
                                        cmdLine.IsTestMode);

            // Double-clicking a palette item creates an instrument through
            // OnPaletteNodeDoubleClick.
            this.symbolPaletteHandler.EvtPaletteDoubleClick += this.OnPaletteNodeDoubleClick;

            string message;
            // Start reports failure through its result and an optional warning through message. On
            // failure none of the device or palette setup below runs, so deviceManager stays null
            // and is later handed to the view model as null.
            ResultTuple startRes = intrumdentBootstrapper.Start(out message);
            if (!startRes.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(startRes.Message);
            }
            else
            {
                if (message != null)
                {
                    StandardMessageBoxes.DisplayStandardWarningMessage(message);
                }

                // bind device manager
                this.deviceManager = new JaldeVia.DeviceManager(cmdLine.GetDaqPlugin());
                this.symbolPaletteHandler.DeviceManager = this.deviceManager;
                this.diagramNodeHandler.DeviceManager = this.deviceManager;
                this.deviceManager.EvtDeviceArrival += this.HandleDeviceArrival;
                this.deviceManager.EvtDeviceRemoval += this.HandleDeviceRemoval;

                // The beta flag is true only for the Beta edition; a failed load shows its message
                // and leaves data sources out of the palette, while a successful one adds them.
                res = this.deviceManager.LoadAvailableDataSources(
                                    this.instanceIndex,
                                    this.AppSettings.IsMe2100MultiInstanceMode,
                                    pathToFirmwares,
                                    this.AppSettings.ExperimenterEdition == GeneralTools.EnEdition.Beta,
                                    cmdLine.IsTestMode);
                if (!res.IsOK())
                {
                    System.Windows.MessageBox.Show(res.Message);
                }
                else
                {
                    this.symbolPaletteHandler.AddAvailableDataSourcesToPalette();
                }

                // In replay-only mode the palette also gets a replayer built from the first
                // data-acquisition description in Item2; that list must hold at least one entry or
                // the indexer throws.
                if (cmdLine.IsReplayOnly())
                {
                    Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, List<IBranelorExtensionMetadata>> recordingSimulationMeta = InstrumentFactory.GetAllInstrumentDescriptionsWhere(
                                                                                                            i => i.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataAcquisition),
                                                                                                            true);

                    this.symbolPaletteHandler.AddReplayerToPalette(recordingSimulationMeta.Item2[0]);
                }

                // add stimulator
                res = this.deviceManager.LoadAvailableStimulators(
                                                      this.instanceIndex,
                                                      this.AppSettings.IsMe2100MultiInstanceMode);
                // The stimulator handlers are attached only after LoadAvailableStimulators has
                // returned; as with data sources, failure shows the message and success adds the
                // stimulators to the palette.
                this.deviceManager.EvtStimulatorArrival += this.HandleStimulatorArrival;
                this.deviceManager.EvtStimulatorRemoval += this.HandleStimulatorRemoval;
                if (!res.IsOK())
                {
                    System.Windows.MessageBox.Show(res.Message);
                }
                else
                {
                    this.symbolPaletteHandler.AddAvailableStimulatorsToPalette();
                }

                // Instruments go into the palette last; in test mode the filter also lets
                // test-tagged instruments through.
                this.LoadInstrumentsIntoPalette(cmdLine.IsTestMode);
            }

            // Runs whether or not the bootstrapper started: palette items for devices that other
            // instances already hold in shared memory are disabled.
            this.ApplySharedMemoryDeviceState();

            #region viewmodel init
            // One settings object is shared by the node handler and the view model, so changes
            // made through either are seen by both.
            this.experimentDiagramSettings = new ExperimentDiagramSettings();
            this.diagramNodeHandler.SetExperimentDiagramSettings(this.experimentDiagramSettings);

            // Name, version and architecture come from the executing assembly, and SimulationMode
            // is true when either the command-line flag or the demo setting is on. The view model
            // then receives this environment with every collaborator built above, including the
            // possibly null device manager, the settings paths plus the firmware folder, and the
            // raw command-line switches.
            GlobalEnvironment globalEnvironment = new GlobalEnvironment(
                Assembly.GetExecutingAssembly().GetName().Name, 
                Assembly.GetExecutingAssembly().GetName().Version, 
                Assembly.GetExecutingAssembly().GetName().ProcessorArchitecture)
                                        {
                                            InstanceIndex = this.instanceIndex, 
                                            MaxInstanceCount = this.AppSettings.MaxInstanceCount, 
                                            DebugMode = cmdLine.IsDebugMode, 
                                            TestMode = cmdLine.IsTestMode, 
                                            ExperimentalMode = this.AppSettings.ExperimentalFeatures, 
                                            SimulationMode = cmdLine.IsSimulationMode || this.AppSettings.DemoEnabled,
                                            ReplayUntilStop = cmdLine.IsReplayUntilStop,
                                            GrapheneOffsetCorrection = cmdLine.IsGrapheneOffsetCorrection,
                                            MultipleStimulationElectrodes = cmdLine.IsMultipleStimulationElectrodes,
                                            Theme = this.GetViewModel().CurrentTheme,
                                            TraceLevel = CommandLineOptions.GetTraceLevel(cmdLine.PluginTraceLevelOption)
                                        };
            
            (this.DataContext as MainWindowViewModel).SetExperimenterMain(
                this, 
                this.instrumentControl, 
                this.DiagramView, 
                this.diagramNodeHandler, 
                this.DockingManagerMain,
                this.symbolPaletteHandler, 
                this.ProgramInstanceHandler, 
                this.instanceIndex,
                this.deviceManager,
                this.experimentDiagramSettings,
                this.DiagramControlMain, 
                this.AppSettings,
                globalEnvironment);
            (this.DataContext as MainWindowViewModel).SetEnvPaths(
                this.AppSettings.PathToRackFiles,
                this.AppSettings.PathToRecorderDataFiles,
                this.AppSettings.PathToReplayerDataFiles,
                this.AppSettings.PathToAnalyzerExportFiles,
                this.AppSettings.AnalyzerExportFileNameBase,
                this.AppSettings.PathToUserConfigFiles,
                this.AppSettings.PathToCustomLayoutFiles,
                this.AppSettings.PathToStimulusFiles,
                pathToFirmwares);
            (this.DataContext as MainWindowViewModel).SetTitle(string.Empty, string.Empty);
            (this.DataContext as MainWindowViewModel).SetParameters(
                cmdLine.DebugOption.IsMatched,
                cmdLine.IsReplayOnly(),
                cmdLine.IsReplayUntilStop,
                cmdLine.IsSimulationMode,
                cmdLine.GetSimulationFile(),
                cmdLine.EnableAccelerator,
                cmdLine.EnableImpossibleMode,
                cmdLine.EnableHighQuality);
        #endregion
        }

        #endregion

        /// <summary>
        /// Handles the end of a mini recording on the dispatcher thread.
        /// </summary>
        private void OnEvtMiniRecordingFinished()
        {
            // BeginInvoke returns at once, so the thread raising the event does not wait; the
            // async lambda then awaits the view model handler on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(async () =>
            {
                await this.GetViewModel().OnEvtMiniRecordingFinishedAsync();
            }));
        }

        /// <summary>
        /// Handles the start of a mini recording on the dispatcher thread.
        /// </summary>
        private void OnEvtMiniRecordingStart()
        {
            // Same queuing as OnEvtMiniRecordingFinished, here for the start of a mini recording.
            this.Dispatcher.BeginInvoke(new Action(async () =>
            {
                await this.GetViewModel().OnEvtMiniRecordingStartAsync();
            }));
        }

        /// <summary>
        /// Gets the firmware directory, located beside the executing assembly.
        /// </summary>
        /// <returns>      
        /// The <see cref="string"/>.Complete path to firmware files.
        /// </returns>
        private static string GetFirmwareDirectory()
        {
            // For an assembly at Apps\Exp.exe this yields Apps\Firmware.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Firmware");
        }

        /// <summary>
        /// The try start log.
        /// </summary>
        /// <param name="logFileDirectory">
        /// The log file directory.
        /// </param>
        private void TryStartLog(string logFileDirectory)
        {
            DateTime timeStamp = DateTime.Now;
            string timeStampString = timeStamp.ToString("yyyy-MM-dd_HH-mm-ss");
            string logFileName = Path.Combine(
                logFileDirectory, 
                "ExperimenterLog_" + timeStampString + ".txt");
            try
            {
                FileStream logFileStream = new FileStream(
                    logFileName, 
                    FileMode.Append, 
                    FileAccess.Write);
                Trace.Listeners.Add(new TextWriterTraceListener(logFileStream));
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error creating FileStream for trace file \"{0}\":\r\n{1}", logFileName, e.Message);
            }
        }

        /// <summary>
        /// The on palette node double click.
        /// </summary>
        /// <param name="content">
        /// The content.
        /// </param>
        private void OnPaletteNodeDoubleClick(PaletteItemContent content)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                // NameWithDeviceID identifies the palette item whose instrument is created.
                this.GetViewModel().CreateInstrumentFromPaletteItem(content.NameWithDeviceID);
            }
            catch
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }

            // Runs after the try in both outcomes, because the catch swallows any exception thrown
            // while creating the instrument.
            this.GetViewModel().ActivateLastInstrumentGui();
        }

        /// <summary>
        /// Handle digital event which got to be displayed as blinking icon in toolbar.
        /// </summary>
        /// <param name="args">
        /// The args.
        /// </param>
        public void HandleGeneratedDigitalEvent(GeneratedEventArgs args)
        {
            // foreach digital event lamp, on control check, if instance fits and if yes then raise the alarm
            int len = this.EvGenLedItemControl.ItemContainerGenerator.Items.Count;
            // LED containers are matched by position: instrument instance 1 maps to index 0 and
            // instance 3 to index 2. Containers without a BlinkingLedCtrl are skipped.
            for (int i = 0; i < len; i++)
            {
                BlinkingLedCtrl ledCtrl = WpfHelper.FindVisualChild<BlinkingLedCtrl>(this.EvGenLedItemControl.ItemContainerGenerator.ContainerFromIndex(i));
                if (ledCtrl != null && i == args.SourceInstrumentID.Instance - 1)
                {
                    ledCtrl.RaiseLedAlarmEvent();
                }
            }
        }

        /// <summary>
        /// The on evt connector drag end.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnEvtConnectorDragEnd(ConnectorDragEndResultEventArgs e)
        {
            // Only failed connector drags are reported; a successful drag needs no action here.
            if (e.ResultOk == false)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(e.ErrorMessage);
            }
        }

        /// <summary>
        /// The on evt node remove instrument.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnEvtNodeRemoveInstrument(InstrumentNodeContentBase e)
        {
            // The as cast yields null when the node content is not an InstrumentNodeContent, and
            // that null is what RemoveInstrument receives.
            this.GetViewModel().RemoveInstrument(e as InstrumentNodeContent);
        }

        /// <summary>
        /// The on open instrument gui.
        /// </summary>
        /// <param name="contentTuple">
        /// The content tuple.
        /// </param>
        private void OnOpenInstrumentGui(Tuple<InstrumentNodeContentBase, bool> contentTuple)
        {
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                // The second argument is passed as false, and the GUI for Item1 is activated after
                // the try whichever way OpenInstrumentGui ended.
                this.GetViewModel().OpenInstrumentGui(contentTuple, false);
            }
            catch
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }

            this.GetViewModel().ActivateInstrumentGui(contentTuple.Item1);
        }

        /// <summary>
        /// The on add instrument node.
        /// </summary>
        /// <param name="e">
        /// The e.
        /// </param>
        private void OnAddInstrumentNode(CommonGui.AddInstrumentNodeEventArgs e)
        {
            // The window's own Cursor is saved and written back to Mouse.OverrideCursor in
            // finally, so the wait cursor ends even when adding fails.
            Cursor tmpCursor = this.Cursor;
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = Cursors.Wait;
                this.ProcessAddInstrumentNode(e);
            }
            catch (TypeLoadException exc)
            {
                // TypeLoadException must precede the general catch, because C# rejects a more
                // specific catch placed after a broader one; type-loading failures therefore get
                // their own message text.
                StandardMessageBoxes.DisplayStandardErrorMessage("Error creating instrument object " + exc.Message);
            }
            catch (Exception exc)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("Error creating instrument " + exc.Message);
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = tmpCursor;
            }
        }

        /// <summary>
        /// The prevent closing if data acquisition is running.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void PreventClosingIfDataAcquisitionIsRunning(object sender, CancelEventArgs e)
        {
            // The three checks run in order so that the combined case gets its own message, and
            // any match cancels the close before cleanup. Example: acquisition running with
            // stimulators off passes the first check and is stopped by the second.
            if (this.GetViewModel().IsDataAcquisitionRunning && this.GetViewModel().StgState == MainWindowViewModel.EnStgState.On)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("Cannot close program: Please stop data acquisition and stimulators");
                e.Cancel = true;
                return;
            }

            if (this.GetViewModel().IsDataAcquisitionRunning)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("Cannot close program: Please stop data acquisition");
                e.Cancel = true;
                return;
            }

            if (this.GetViewModel().StgState == MainWindowViewModel.EnStgState.On)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("Cannot close program: Please stop stimulators");
                e.Cancel = true;
                return;
            }

            // Cleanup runs only when closing is allowed: the stimulator, if any, is closed down
            // and the remote video handler disposed, all before MainWindow_OnClosing shuts down
            // the hardware acquisition.
            this.instrumentControl.GetStimulator()?.HandleCloseDown();
            this.GetViewModel().DisposeRemoteVideoHandler();

            // The as cast leaves acquisition null for any instrument that is not a
            // DataAcquisition, and the null-conditional call then does nothing.
            IMultichannelSuiteInstrument acquisition = this.instrumentControl?.GetDataAcquisition();
            // try to stop RecorderVideoSync feedback device if acquisition turned off with button, not with keyboard 'End'
            (acquisition as DataAcquisition)?.StopFeedbackIfAvailable();
        }

        /// <summary>
        /// The get view model.
        /// </summary>
        /// <returns>
        /// The <see cref="MainWindowViewModel"/>.
        /// </returns>
        private MainWindowViewModel GetViewModel()
        {
            // Returns null if DataContext holds anything other than a MainWindowViewModel.
            return this.DataContext as MainWindowViewModel;
        }
    }
}

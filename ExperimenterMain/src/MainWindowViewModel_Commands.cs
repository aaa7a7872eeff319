/*
 * Implements the main window's command handlers for experiment setup files, data acquisition,
 * recorder and stimulator toggling, themes and update checks. New and load commands run dialogs
 * against the rack folder; the load list is built by scanning it, optionally recursively, for
 * setup files whose XML header can be read. Starting acquisition locks the symbol palette and
 * diagram connections, and stopping unlocks them, unless the stop comes from a finished mini
 * recording. In that case they stay locked until the next mini recording starts. Recorder
 * switching moves RecorderState between Off, Standby and On, checks disk space first and refuses
 * to switch off while an instrument runs an internal process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CommonGui;
using ExperimenterMain.LoadSaveExperiment;
using ExperimenterMain.OptionsDialog;
using GalteLio.InstrumentManagement;
using GalteLio.Tools;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Instruments.Contracts;
using Syncfusion.Windows.Diagram;
using Branelor.Tools;
using Branelor.WebUpdate;
using WpfTools;

namespace ExperimenterMain
{
    internal partial class MainWindowViewModel : MainWindowViewModelBase
    {
        #region Commands

        private void NewCommandExecute(object param)
        {
            // The save dialog returns the chosen name and description; an empty file name ends the
            // command without writing anything.
            DlgSaveExperimentFileName dlg = new DlgSaveExperimentFileName();
            (string fileName, string description) = GetFilenameFromSaveDialog(rackFilePath, currentRackFileName, currentRackFileDescription, ExperimentSetupFileExtension, dlg);

            if (fileName != string.Empty)
            {
                // SetNewFilename returning false stops the command before any setup file is
                // written.
                if (!SetNewFilename((fileName, description), ExperimentSetupFileExtension))
                {
                    return; // user selected no
                }
                // Calls the overload that writes the setup XML, which reads the current rack file
                // fields rather than the tuple returned by the dialog.
                NewCommandExecute(description, ExperimentSetupFileExtension);
            }
        }

        /// <summary>
        /// Writes the setup XML first and only then, if the app settings ask for it, stores the
        /// docking layout next to it.
        /// </summary>
        private void NewCommandExecute(string fileDescription, string filenamePostFix)
        {
            if (!WriteSetupXmlFile(fileDescription, filenamePostFix))
            {
                // A failed XML write also skips saving the docking layout, so no layout is stored
                // for a setup that was not written.
                return;
            }

            if (appSettings.RestoreDockingManager)
            {
                // The layout path is the rack folder combined with the current rack file name, so
                // the layout is stored under the same name as the setup.
                string dockPath = Path.Combine(rackFilePath, currentRackFileName);
                try
                {
                    // Any exception from saving the layout is swallowed, so a layout error never
                    // undoes or reports against the setup file already written.
                    SaveDockingManager(dockPath); // Store DockingManager-Layout
                }
                catch (Exception)
                {
                    // Be silent by intention
                }
            }
        }


        /// <summary>
        /// Shows the load dialog and returns an absolute path plus the description, or two empty
        /// strings when the dialog is cancelled.
        /// </summary>
        private (string fileName, string fileDescription) DlgLoadExperimentNameShow()
        {
            DlgLoadExperiment dlg = new DlgLoadExperiment();
            // The same recursive flag drives both the file scan and the dialog's group headers, so
            // grouping by folder appears only when subfolders were scanned.
            bool showSubDirectories = appSettings.LoadExpSetupsRecursive;

            List<ExperimentFileInfo> experimentFileList = BuildExperimentFileList(showSubDirectories);
            DlgLoadExperimentViewModel vm = new DlgLoadExperimentViewModel(rackFilePath, experimentFileList, dlg);
            dlg.DataContext = vm;
            dlg.ShowGroupHeader(showSubDirectories);
            if (dlg.ShowDialog() == true)
            {
                // We get only the file name without extension, or the relative path with the file name (with extension)
                string selectedFile = vm.GetFileName();
                string absoluteFileName = string.Empty;
                if (showSubDirectories)
                {
                    // In recursive mode the entry carries its own folder, so the path is built
                    // from the directory the view model reports for the selection.
                    if (selectedFile != string.Empty)
                    {
                        absoluteFileName = System.IO.Path.Combine(vm.GetFileDirectory(), selectedFile);
                    }
                }
                else
                {
                    // In flat mode every listed file lies directly in the rack folder, so the rack
                    // path is used as the base.
                    if (selectedFile != string.Empty)
                    {
                        absoluteFileName = System.IO.Path.Combine(rackFilePath, selectedFile);
                    }
                }

                // When nothing was selected, the path is empty but the description from the view
                // model is still returned.
                return (absoluteFileName, vm.GetDescription());
            }
            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// Find an build a list of all experiment setup files in the current directory. If optional parameter
        /// showSubDirectories is true, also look in all subdirectories
        /// </summary>
        /// <param name="showSubDirectories"></param>
        /// <returns></returns>
        private List<ExperimentFileInfo> BuildExperimentFileList(bool showSubDirectories)
        {
            // Shows the wait cursor during the possibly slow disk scan; the finally block restores
            // the default cursor even if the scan throws.
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                List<ExperimentFileInfo> experimentFileList = new List<ExperimentFileInfo>();
                BuildExperimentFileList(experimentFileList, rackFilePath, showSubDirectories);
                return experimentFileList;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Recursively appends readable setup files in mcdPath to the shared list, depth first,
        /// files of a folder before those of its subfolders.
        /// </summary>
        private void BuildExperimentFileList(List<ExperimentFileInfo> experimentFileList, string mcdPath, bool showSubDirectories)
        {
            DirectoryInfo directory = new DirectoryInfo(mcdPath);
            if (directory.Exists)
            {
                FileInfo[] filesArray = null;
                try
                {
                    // A folder whose files cannot be listed is skipped, and because subfolders are
                    // visited only when the file array was read, its subfolders are skipped as
                    // well.
                    filesArray = directory.GetFiles("*.mse");
                }
                catch (UnauthorizedAccessException)
                {
                    //Ignore no access for file in the list.
                }
                if (filesArray != null)
                {
                    foreach (FileInfo fileInfo in filesArray)
                    {
                        // Keeps only files whose extension is exactly ".mse", since a three-letter
                        // search pattern can also match longer extensions.
                        if (fileInfo.Extension == ".mse")
                        {
                            // Files whose header cannot be read come back as null and are left out
                            // of the list.
                            ExperimentFileInfo experimentInfo = CreateExperimentFileInfo(fileInfo);
                            if (experimentInfo != null)
                                experimentFileList.Add(experimentInfo);
                        }
                    }
                    if (showSubDirectories)
                    {
                        // Only runs in recursive mode; each subfolder is scanned with the flag
                        // still set, so the whole tree below the rack folder is covered.
                        DirectoryInfo[] subDirs = directory.GetDirectories();
                        foreach (DirectoryInfo subDirInfo in subDirs)
                        {
                            BuildExperimentFileList(experimentFileList, subDirInfo.FullName, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the XML header of one setup file into an ExperimentFileInfo, or returns null when
        /// the file cannot be parsed or lacks required elements.
        /// </summary>
        private ExperimentFileInfo CreateExperimentFileInfo(FileInfo fileInfo)
        {
            try
            {
                string fileName = Path.GetFileName(fileInfo.FullName);
                // A preview image is looked for beside the setup with the same base name, for
                // example "Setup1.mse" pairs with "Setup1.png".
                string imageFile = Path.ChangeExtension(fileInfo.FullName, "png");
                BitmapImage imageSource = null;
                if (File.Exists(imageFile))
                {
                    try
                    {
                        imageSource = BitmapResourceTools.GetImage(imageFile);
                    }
                    catch (Exception ex)
                    {
                        // A broken preview is only traced; the entry is still created, just
                        // without an image.
                        Trace.TraceInformation("Could not create bitmap image: " + imageFile + ", " + ex.Message);
                    }
                }

                System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(fileInfo.FullName);
                // The parsed version is discarded; the call only makes a missing or non-numeric
                // Version throw, which drops the file through the catch blocks.
                int.Parse(doc.Root.Element("Experiment").Attribute("Version").Value);
                System.Xml.Linq.XElement descrElem = doc.Root.Element("Experiment").Element("Description");
                // A header without a Description element also yields null, so such files never
                // appear in the list.
                if (descrElem != null)
                {
                    // OriginalFileName is required: if it is missing, reading its Value throws a
                    // NullReferenceException and the file is skipped.
                    System.Xml.Linq.XElement fileNameElem = doc.Root.Element("Experiment").Element("OriginalFileName");
                    string description = descrElem.Value;
                    ExperimentFileInfo experimentFileInfo = new ExperimentFileInfo
                    {
                        FileName = fileName,
                        Description = description,
                        OriginalFileName = fileNameElem.Value,
                        FileDirectory = fileInfo.DirectoryName,
                        SetupBitmapImage = imageSource
                    };
                    // The file date comes from the ExperimentSetup element, not from the file
                    // system; a missing or unparsable date drops the file.
                    experimentFileInfo.FileDate = DateTime.Parse(doc.Root.Element("ExperimentSetup").Element("FileDate").Value);
                    return experimentFileInfo;
                }
            }
            catch (NullReferenceException)
            {
                // No valid header
            }
            catch (Exception)
            {
                // Incomplete or locked file can lead to exception -> ignore file
            }
            // Reached for a missing description and after any caught exception, so callers only
            // have to check for null.
            return null;
        }

        /// <summary>
        /// Importing is allowed only while no data acquisition is running.
        /// </summary>
        private bool CanImportNeuronFileExecute(object param)
        {
            return !IsDataAcquisitionRunning;
        }



        /// <summary>
        /// Resets the view zoom of the diagram view. The item in the diagram is resized as needed.
        /// </summary>
        /// <param name="e"></param>
        private void ViewZoomresetCommandExecute(object e)
        {
            // Reset and center view
            DiagramCommandManager.FitToPage.Execute(diagramView.Page, diagramView);
        }

        /// <summary>
        /// Enabled whenever an instrument control exists; whether a stimulator is present is
        /// checked only when the command runs.
        /// </summary>
        private bool StartAllStimulatorsCommandCanExecute(object e)
        {
            if (instrumentControl != null)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region public functions

        /// <summary>
        /// Turn all stimulators on or off.
        /// </summary>
        /// <param name="e"></param>
        private void StartAllStimulatorsExecute(object e)
        {
            // Toggles the stimulator according to StgState: Off starts every stimulator, On stops
            // stimulation, and any other state leaves it unchanged.
            if (instrumentControl != null)
            {
                IStimulator myStimulator = instrumentControl.GetStimulator();
                if (myStimulator != null)
                {
                    if (StgState == EnStgState.Off)
                    {
                        myStimulator.StartAllStimulators();
                    }
                    else if (StgState == EnStgState.On)
                    {
                        myStimulator.StopStimulation();
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as the main stimulator command: enabled only when an instrument control
        /// exists.
        /// </summary>
        private bool StartAllScuStimulatorsCommandCanExecute(object e)
        {
            if (instrumentControl != null)
            {
                return true;
            }
            return false;
        }

        private void StartAllScuStimulatorsExecute(object e)
        {
            if (instrumentControl != null)
            {
                // Same toggle as StartAllStimulatorsExecute, but for the stimulator from
                // GetMe2100ScuStimulator and driven by StgScuState.
                IStimulator myStimulator = instrumentControl.GetMe2100ScuStimulator();
                if (myStimulator != null)
                {
                    if (StgScuState == EnStgState.Off)
                    {
                        myStimulator.StartAllStimulators();
                    }
                    else if (StgScuState == EnStgState.On)
                    {
                        myStimulator.StopStimulation();
                    }
                }
            }
        }

        private bool StartStopDataAcquisitionCommandCanExecute(object e)
        {
            // The flag is cleared while a start or stop is executing, which keeps the command
            // disabled until that call returns.
            bool canExecute = canExecuteStartStopDataAcquisition;
            if (instrumentControl != null && canExecute)
            {
                // Hardware acquisition takes precedence: with hardware, every diagram node must be
                // connected; the replayer check is reached only without hardware.
                if (instrumentControl.HasHardwareDataAcquisition())
                {
                    return ((DiagramNodeHandler)diagramNodeHandler).CheckAreAllNodesConnected();
                }
                if (instrumentControl.HasReplayer())
                {
                    // With a replayer only, acquisition can start once the replayer has a file
                    // open.
                    return replayerHasFileOpened;
                }
                return false; // no dacq possible for this combination
            }
            return false;
        }

        /// <summary>
        /// Starts the data acquisition, with the recorder when it is switched on, or stops it; a
        /// failure is shown.
        /// </summary>
        private void CmdStartStopDataAcquisitionExecute(object e)
        {
            // The button is disabled for the whole start or stop and enabled again before any
            // error is shown.
            canExecuteStartStopDataAcquisition = false;
            Branelor.Tools.ResultTuple result;
            if (IsDataAcquisitionRunning)
            {
                result = StopDataAcquisitionFromDevices();
                // The stopped state is applied even if the stop reports failure; passing false
                // unlocks the palette and connections.
                SetDataAcquisitionStopped(false);
            }
            else
            {
                // Passes IsRecorderEnabled as the hardwareOnly argument and does not trigger a
                // recording export.
                result = StartDataAcquisitionFromDevices(IsRecorderEnabled, false);
            }

            canExecuteStartStopDataAcquisition = true;
            if (!result.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
            }
        }

        /// <summary>
        /// A mini recording of the suspend mode has finished: the acquisition stops until the
        /// suspend time is over, and the diagram stays locked.
        /// </summary>
        public Task OnEvtMiniRecordingFinishedAsync()
        {
            // Stops through the instrument control directly with true, so internal processes are
            // not stopped, the recorder state is unchanged and other program instances are not
            // notified.
            instrumentControl.StopDataAcquisition(true);
            // Passing true keeps the palette and connections disabled and skips the command
            // requery, so the user cannot edit the diagram between mini recordings.
            SetDataAcquisitionStopped(true);
            // The work is synchronous; the completed task only satisfies the asynchronous event
            // contract.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The suspend time is over: the acquisition starts the next mini recording.
        /// </summary>
        public Task OnEvtMiniRecordingStartAsync()
        {
            // Passing true as the second argument asks the instrument control to trigger the
            // recording export for this mini recording.
            Branelor.Tools.ResultTuple result = StartDataAcquisitionFromDevices(IsRecorderEnabled, true);
            if (!result.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
            }

            return Task.CompletedTask;
        }

        private void CmdEnableConnectionExecute(object e)
        {
            // Re-enables editing of diagram connections, which starting acquisition disables.
            diagramNodeHandler.EnableConnections(true);
        }

        /// <summary>
        /// The experiment setups of the rack folder, each with the time it was last saved as the
        /// time it was last used.
        /// </summary>
        private List<ExperimentFileInfo> LoadMostRecentlyUsedInternal(bool showSubDirectories)
        {
            // Reuses the full folder scan, so only setups whose header is readable can appear as
            // recently used.
            List<ExperimentFileInfo> experimentFileList = BuildExperimentFileList(showSubDirectories);
            foreach (ExperimentFileInfo experimentFileInfo in experimentFileList)
            {
                // The last-used time is the file's last write time, taken from the folder and file
                // name stored in each entry.
                experimentFileInfo.LastUsedTime = File.GetLastWriteTime(Path.Combine(experimentFileInfo.FileDirectory, experimentFileInfo.FileName));
            }

            return experimentFileList;
        }

        /// <summary>
        /// Returns true for the first instrument found with a running internal process, reporting
        /// that instrument's name and the process label it gave.
        /// </summary>
        private bool IsAnyInternalProcessRunning(out string instrumentName, out string processName)
        {
            bool startBlocked = false;
            instrumentName = "";
            string runningProcessName = "";
            foreach (Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> item in instrumentControl.GetInstruments())
            {
                IInternalProcessFlowInstrument internalProcessFlowInstrument = item.Item2 as IInternalProcessFlowInstrument;
                // runningProcessName is overwritten by every instrument queried, so when nothing
                // runs processName keeps whatever the last instrument wrote.
                if (internalProcessFlowInstrument != null && internalProcessFlowInstrument.IsInternalProcessRunning(out runningProcessName))
                {
                    // A non-empty user-defined instrument name is preferred; otherwise the display
                    // name from the extension metadata is reported.
                    if (item.Item2 as InstrumentBase is InstrumentBase myInstrument && !string.IsNullOrEmpty(myInstrument.UserDefinedInstrumentName))
                    {
                        instrumentName = myInstrument.UserDefinedInstrumentName;
                    }
                    else
                    {
                        instrumentName = item.Item1.DisplayName;
                    }
                    startBlocked = true;
                    // The search stops at the first match, so only one instrument is named even if
                    // several are busy.
                    break;
                }
            }
            processName = runningProcessName;
            return startBlocked;
        }

        private Branelor.Tools.ResultTuple StopDataAcquisitionFromDevices()
        {
            // Internal processes are stopped before acquisition itself is stopped.
            BranelorInternalProcessCheck();
            var stopResult = instrumentControl.StopDataAcquisition(false);
            // Other program instances are told acquisition has stopped even if the stop result is
            // an error.
            programInstanceHandler.NotifyDataAcquisitionRunningChanged(InstanceIndex, false);
            if (RecorderState == EnRecorderState.On)
            {
                // An active recorder falls back to Standby, so it stays enabled and waits for the
                // next acquisition.
                RecorderState = EnRecorderState.Standby;
                OnChanged(nameof(RecorderState));
            }
            return stopResult;
        }

        private void BranelorInternalProcessCheck()
        {
            string myLabel;
            foreach (Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> item in instrumentControl.GetInstruments())
            {
                IInternalProcessFlowInstrument internalProcessFlowInstrument = item.Item2 as IInternalProcessFlowInstrument;
                if (internalProcessFlowInstrument != null)
                {
                    // Only instruments that report a running process are asked to stop their
                    // internal processes.
                    if (internalProcessFlowInstrument.IsInternalProcessRunning(out myLabel))
                    {
                        internalProcessFlowInstrument.StopInternalProcesses();
                    }
                }
            }
        }

        private Branelor.Tools.ResultTuple StartDataAcquisitionFromDevices(bool hardwareOnly, bool triggerRecordingExport)
        {
            // Everything below runs only on success; a failed start leaves the counters, palette
            // and connections as they were.
            var startResult = instrumentControl.StartDataAcquisition(hardwareOnly, triggerRecordingExport);
            if (startResult.IsOK())
            {
                IsDataAcquisitionRunning = true;
                // The acquisition and recorder tick counters restart at zero, so both elapsed-time
                // displays read "0".
                timerTickCounter = 0;
                currentTick = 0;
                recorderStartTick = 0;
                TimeSinceDataAcquisitionStarted = timerTickCounter.ToString();
                TimeSinceRecorderStarted = timerTickCounter.ToString();
                UpdateTimeSinceDataAcquisitionStart(0);
                // The palette and connections are locked so the diagram cannot change while data
                // flows; SetDataAcquisitionStopped or CmdEnableConnectionExecute unlock them.
                symbolPaletteHandler.EnableEntirePalette(false);
                diagramNodeHandler.EnableConnections(false);
                programInstanceHandler.NotifyDataAcquisitionRunningChanged(InstanceIndex, true);
            }
            return startResult;
        }

        /// <summary>
        /// Resets the running, recording and suspended flags; fromRecordingFinished decides whether
        /// the diagram stays locked.
        /// </summary>
        private void SetDataAcquisitionStopped(bool fromRecordingFinished)
        {
            IsFromRecordingFinished = fromRecordingFinished;
            IsDataAcquisitionRunning = false;
            IsRecorderRecording = false;
            IsDacqSuspended = false;
            symbolPaletteHandler.EnableEntirePalette(!fromRecordingFinished);
            diagramNodeHandler.EnableConnections(!fromRecordingFinished);
            if (!fromRecordingFinished)
            {
                // Forces WPF to re-evaluate every CanExecute now, so the toolbar reflects the
                // stopped state without waiting for the next input event.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Returns true when recording should not go ahead: the data folder cannot be created, or
        /// the user chooses to cancel because free space is low.
        /// </summary>
        private bool CancelRecordingForLowDiskSpace()
        {
            if (!Directory.Exists(this.recorderDataFilePath))  // make sure the folder is present, otherwise the following calls will crash immediately and fatally
            {
                try
                {
                    Directory.CreateDirectory(this.recorderDataFilePath);
                }
                catch (Exception ex)
                {
                    StandardMessageBoxes.DisplayStandardErrorMessage("Could not create data directory: " + ex.Message);
                    // A folder that cannot be created counts as a cancel, so the recorder stays
                    // off.
                    return true;
                }
            }
            // Integer division truncates to whole gigabytes, for example 4,000,000,000 bytes gives
            // 3 and prompts, while 5,000,000,000 bytes gives 4 and does not.
            long diskFreeSpaceGigabyte = DiskFreeSpace.GetAvailableFreeBytes(this.recorderDataFilePath) / 1024 / 1024 / 1024;
            // When the quotient is negative, the method returns false and recording goes ahead
            // without a prompt.
            if (diskFreeSpaceGigabyte < 0) // No value could be read from the disk.
            {
                return false;
            }
            if (diskFreeSpaceGigabyte < 4)
            {
                // The question defaults to Yes, so confirming the dialog cancels recording.
                return StandardMessageBoxes.DisplayStandardYesNoQuestion("Only " + diskFreeSpaceGigabyte +
                      " GB left on disk. Cancel recording?", MessageBoxResult.Yes) == MessageBoxResult.Yes;
            }
            return false;
        }

        private bool CanSwitchRecorderOnOffCommandExecute(object e)
        {
            if (instrumentControl != null)
            {
                // Switching needs a recorder and valid recorder input; an error state also
                // disables it.
                bool canSwitch = instrumentControl.HasRecorder() && RecorderHasValidInput;
                if (!RecorderHasValidInput)
                {
                    // Runs every time WPF queries the command, so losing valid input also clears
                    // the enabled flag.
                    IsRecorderEnabled = false; // reset recording flag
                }
                if (canSwitch)
                {
                    return !IsRecorderError; // do not allow when Recorder has Error
                }
            }
            return false;
        }

        private void SwitchRecorderOnOffCommandExecute(object e)
        {
            Branelor.Tools.ResultTuple result = Branelor.Tools.ResultTuple.CreateOkTuple();
            // Off switches the recorder on; every other state, On or Standby, is treated as
            // switching it off.
            switch (RecorderState)
            {
                case EnRecorderState.Off:
                    {
                        // On low disk space or a failed folder creation nothing changes and
                        // RecorderState stays Off.
                        if (!CancelRecordingForLowDiskSpace())
                        {
                            instrumentControl.EnableRecorder(true);
                            IsRecorderEnabled = true;
                            if (IsDataAcquisitionRunning)
                            {
                                // During acquisition, a manual-start recorder begins recording at
                                // once and stores the current tick as its start; otherwise it
                                // waits in Standby.
                                if (recorderIsManualStart)
                                {
                                    result = instrumentControl.StartRecorderButtonPressed();
                                    recorderStartTick = currentTick;
                                    RecorderState = EnRecorderState.On;
                                    OnChanged(nameof(RecorderState));
                                }
                                else
                                {
                                    RecorderState = EnRecorderState.Standby;
                                    instrumentControl.SetRecorderTimeFromStandbyMode();
                                    OnChanged(nameof(RecorderState));
                                }
                            }
                            else
                            {
                                // Without running acquisition the recorder only becomes armed in
                                // Standby and starts with the next acquisition.
                                RecorderState = EnRecorderState.Standby;
                                OnChanged(nameof(RecorderState));
                            }
                        }
                        break;
                    }

                default:
                    {
                        string internalProcessInstrument, internalProcessName;
                        bool processIsRunning = IsAnyInternalProcessRunning(out internalProcessInstrument,  // out parameter
                                                    out internalProcessName); // out parameter
                        // A running internal process blocks switching off and leaves the recorder
                        // state unchanged; the error is shown below.
                        if (processIsRunning)
                        {
                            var msg = "Could not switch off recording.";
                            if (!string.IsNullOrEmpty(internalProcessName))
                            {
                                // The message names the instrument and process only when the
                                // process label is non-empty.
                                msg += "\n\n" + internalProcessInstrument + " instrument: " +
                                  internalProcessName;
                            }
                            result = new Branelor.Tools.ResultTuple(false, msg);
                        }
                        else
                        {
                            if (IsDataAcquisitionRunning)
                            {
                                // The recorder is told to stop only if acquisition is running; in
                                // every case it is then disabled and set to Off.
                                result = instrumentControl.StopRecorderButtonPressed();
                                recorderStartTick = 0;
                                IsRecorderRecording = false;
                            }
                            instrumentControl.EnableRecorder(false);
                            IsRecorderEnabled = false;
                            RecorderState = EnRecorderState.Off;
                            OnChanged(nameof(RecorderState));
                        }
                        break;
                    }
            }
            if (!result.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
            }
        }

        private bool RequestImportSettingCanExecute(object e)
        {
            return !IsDataAcquisitionRunning;
        }
        /// <summary>
        /// Delegates to the same handler as a load-from-file event, passing the command parameter
        /// through.
        /// </summary>
        private void RequestImportSettingExecute(object e)
        {
            HandleLoadFromFileEvent(e);
        }

        /// <summary>
        /// A theme menu entry shows as checked when its theme equals the stored current theme.
        /// </summary>
        private bool ThemeChangeCommandisChecked(DlgOptionsViewModel.ThemeInfo e)
        {
            return e.Theme == currentTheme;
        }

        /// <summary>
        /// Selecting the theme that is already active is disabled.
        /// </summary>
        private bool ChangeThemeCommandCanExecute(Theme e)
        {
            return !(CurrentTheme == e);
        }


        #endregion

        /// <summary>
        /// checks for updates
        /// </summary>
        /// <param name="e"></param>
        public async void CheckForUpdate(object e)
        {
            try
            {
                // The Beta edition uses the "BetaScreenExperimenter" settings name and every other
                // edition, or missing settings, uses "MultiChannelExperimenter".
                WebUpdateSettings wus = new WebUpdateSettings(appSettings?.ExperimenterEdition == GeneralTools.EnEdition.Beta ?
                                     "BetaScreenExperimenter" : "MultiChannelExperimenter");
                wus.DialogStyle = WebUpdateSettings.enDialogStyle.ShowNoChangedDialog;
                // The running assembly's version is handed over for comparison with the available
                // one.
                WebUpdate webUpdate = new WebUpdate(wus, Assembly.GetExecutingAssembly().GetName().Version.ToString(), true);
                // The download-finished handler is attached before the check starts, so a download
                // started from the dialog reaches it.
                webUpdate.EvtDownloadFinished += Dlg_DownloadFinished;
                await webUpdate.ShowDialogAndCheck(null);
            }
            catch (Exception ex)
            {
                // Exceptions are caught here, inside the async void method, because anything
                // escaping it could not be observed by a caller.
                MessageBox.Show("Error checking for update!\r\n\r\n" + ex.Message, "Error checking for update", MessageBoxButton.OK);
            }
        }

        #region private functions

        /// <summary>
        /// wait until initial size and position is set, then output connections once which are not hidden
        /// </summary>
        private void WaitForGuiLoadedThenOutputConnections()
        {
            // Blocks the calling thread, polling every 100 ms, until loaded becomes true.
            while (!loaded)
            {
                const int sleeptimeMs = 100;
                Thread.Sleep(sleeptimeMs);
            }

            //now that size and position is set, output connections once
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // The loop runs on the application dispatcher because it changes diagramModel;
                // BeginInvoke returns at once, so this method ends before the connections exist.
                foreach (GalteLio.InstrumentManagement.Connection connection in instrumentControl.GetConnections())
                {
                    // Hidden connections are skipped, so only visible ones get a line connector in
                    // the diagram.
                    if (!connection.IsHidden)
                    {
                        LineConnector lineConnector = CreateDiagramConnection(connection);
                        diagramModel.Connections.Add(lineConnector);
                    }
                }
            }));
        }

        #endregion
    }

}

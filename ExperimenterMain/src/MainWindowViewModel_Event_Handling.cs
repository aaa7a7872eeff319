/*
 * Event handlers of the main window view model turn instrument, recorder, replayer and device
 * events into changes of bound view properties, of the experiment diagram and of what the other
 * program instances are told. Ticks in seconds reach UpdateTimeSinceDataAcquisitionStart, which
 * formats the elapsed times, stops the recorder when free disk space drops below 1024 MB and
 * drives the suspend countdown from dacqSuspendedTo. Recorder and replayer events are attached in
 * InitializeRecorder and HandleDataReplayerInitialised. The replayer's disconnect event stores its
 * connections in tmpConnections for the later reconnect event. Loading an experiment clears the
 * diagram, adds instruments before connections and then rebuilds the setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace ExperimenterMain
{
    partial class MainWindowViewModel
    {

        #region Event handler

        /// <summary>
        /// Only events for an MEA21 256 device are handled. The number of arrays in the layout
        /// picks the visible stimulator LED panel and whether the stimulator is marked as
        /// connected. One array or an unlisted count enables it. Six arrays enable it only with an
        /// ME2 adapter in test mode, and nine arrays only with an ME3 adapter.
        /// </summary>
        private void HandleMeaLayoutChanged(GalteLio.InstrumentManagement.MeaLayoutChangedEventArgs e)
        {
            if (e.DeviceID == null || !e.DeviceID.IsMea21_256Device())
            {
                return;
            }

            // Starts as false, so a 6- or 9-array layout on a non-matching adapter reports the
            // stimulator as not connected.
            bool updateLayoutButton = false;
            if (e.Layout.GetNumberOfArrays() == 1)
            {
                StgLedsMea2100_256_6WellVisibility = Visibility.Collapsed;
                StgLedsMea2100_256_9WellVisibility = Visibility.Collapsed;
                updateLayoutButton = true;

            }
            else if ((e.Layout.GetNumberOfArrays() == 6))
            {
                StgLedsMea2100_256_6WellVisibility = Visibility.Visible;
                StgLedsMea2100_256_9WellVisibility = Visibility.Collapsed;

                //exception needed because of topview for ME2100 devices
                if (e.DeviceID.PropDeviceConfig.AdapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.EN_ADAPTER_ME2)
                {
                    // With an ME2 adapter and a 6-array layout, the stimulator counts as connected
                    // only in test mode.
                    updateLayoutButton = globalEnvironment.TestMode;
                }
            }
            else if ((e.Layout.GetNumberOfArrays() == 9))
            {
                StgLedsMea2100_256_6WellVisibility = Visibility.Collapsed;
                StgLedsMea2100_256_9WellVisibility = Visibility.Visible;

                //exception needed because of topview for ME2100 devices
                if (e.DeviceID.PropDeviceConfig.AdapterType == Branelor.DeviceTools.DeviceID.EnAdapterType.EN_ADAPTER_ME3)
                {
                    updateLayoutButton = true;
                }
            }
            else
            {
                // Any array count other than 1, 6 or 9 hides both well LED panels but still
                // enables the stimulator.
                StgLedsMea2100_256_6WellVisibility = Visibility.Collapsed;
                StgLedsMea2100_256_9WellVisibility = Visibility.Collapsed;

                updateLayoutButton = true;
            }

            DoMeaLayoutChanged(e.DeviceID, updateLayoutButton);
        }

        /// <summary>
        /// Applies the connection flag in three places: the palette's stimulator item (found by the
        /// device's name string), the MEA21 family connection state in the diagram and the
        /// stimulator's stimulation tool. The first two are skipped when no palette item matches,
        /// and the last is skipped when there is no stimulator.
        /// </summary>
        private void DoMeaLayoutChanged(Branelor.DeviceTools.DeviceID deviceID, bool updateLayoutButton)
        {
            var deviceName = deviceID.ToNameConformingString();
            var item = symbolPaletteHandler.FindMea21StimulatorInPalette(deviceName, "Stimulator");

			if (item != null)
            {
           
                item.IsEnabled = updateLayoutButton;
				
				((DiagramNodeHandler)diagramNodeHandler).UpdateDacqAndHsConnectionStateMea21DeviceFamily(deviceID, updateLayoutButton);
			}
                       

			var ledHandler = instrumentControl.GetStimulator();
            if (ledHandler != null)
            {
                ledHandler.SetStimulationToolStimulatorConnected(updateLayoutButton);
            }
        }

        /// <summary>
        /// Headstage indexes 0 to 3 map to the four subtraction LED properties; any other index is
        /// ignored.
        /// </summary>
        private void HandleMe2100ReferenceElectrodeSubtractionStatus(GalteLio.InstrumentManagement.Me2100ReferenceElectrodeSubtractionStatusEventArgs e)
        {
            switch (e.HsIndex)
            {
                case 0:
                    LedMe2100SubtractionOn1 = e.Status;
                    break;
                case 1:
                    LedMe2100SubtractionOn2 = e.Status;
                    break;
                case 2:
                    LedMe2100SubtractionOn3 = e.Status;
                    break;
                case 3:
                    LedMe2100SubtractionOn4 = e.Status;
                    break;
            }
        }

        /// <summary>
        /// The diagram shows a headstage connection when at least one headstage is reported
        /// connected.
        /// </summary>
        private void HandleConnectedHeadstagesChanged(GalteLio.InstrumentManagement.ConnectedHeadstageChangedEventArgs e)
        {
           ((DiagramNodeHandler)diagramNodeHandler).UpdateDacqAndHsConnectionStateAfterAssistantSetup(e.DeviceID, true, e.NumberOfConnectedHeadstages > 0);
        }

        private void HandleStimulationToolChannelExpressionValid(List<GalteLio.Parameter.BitInfo> selectedChannels)
        {
            instrumentControl.SetDigitalOutSelectionToStimulatorIfNecessary(selectedChannels);
        }

        /// <summary>
        /// Each new data acquisition gets a new video sync object. Any previous one is disposed
        /// first, so remoteVideoSync holds only one. The new object is set up from the stored known
        /// and last-used server hostnames and this instance's index, then handed to the
        /// acquisition.
        /// </summary>
        private void HandleDataAcquisitionCreated(AlnoTra.SysaLio.DataAcquisition dataAcquisition)
        {
            remoteVideoSync?.Dispose();

            remoteVideoSync = new GalteLio.IPC.VideoSync.RemoteVideoSync();
            remoteVideoSync.Initialize(instrumentControl, appSettings.KnownVideoSyncServerHostnames, appSettings.LastVideoSyncServerHostname, globalEnvironment.InstanceIndex);
            dataAcquisition.SetRemoteVideoSync(remoteVideoSync);
        }

        /// <summary>
        /// Copies the known and last-used video sync hostnames into the settings and writes them to
        /// the ini file before disposing, so the next HandleDataAcquisitionCreated starts from
        /// them. Does nothing when no video sync was created.
        /// </summary>
        public void DisposeRemoteVideoHandler()
        {
            if (remoteVideoSync != null)
            {
                appSettings.KnownVideoSyncServerHostnames = remoteVideoSync.KnownHostnames.ToList();
                appSettings.LastVideoSyncServerHostname = remoteVideoSync.ServerHostName;
                appSettings.SaveKnownVideoHostsToIni();

                remoteVideoSync.Dispose();
            }
        }

        private void HandleW2100AudioSettingsChanged(AlnoTra.SysaLio.W2100AudioSettingsChangedEventArgs e)
        {
           programInstanceHandler.NotifyW2100AudioSettingsChanged(InstanceIndex);
        }

        /// <summary>
        /// Tells the other program instances the new rate and passes the acquisition tick on to the
        /// stimulator.
        /// </summary>
        private void HandleSampleRateChanged(GalteLio.InstrumentManagement.SampleRateChangedEventArgs e)
        {
            programInstanceHandler.NotifySampleRateChanged(InstanceIndex, e.NewSampleRate);
            instrumentControl.SetDataAcquisitionTickToStimulatorIfNecessary(e.Tick);
        }

        private void HandleDataAquisitionStatusChanged(GalteLio.InstrumentManagement.DaqStatusChangedEventArgs e)
        {
            // Only three statuses are handled; any other status is ignored.
            switch (e.Status)
            {
                case GalteLio.InstrumentManagement.EnDaqStatus.SuspendStarted:
                    // The suspend end is stored as a tick in seconds. With currentTick 100 and an
                    // expected 30 s, dacqSuspendedTo becomes 130, and each later tick shows 130
                    // minus that tick as the countdown.
                    dacqSuspendedTo = currentTick + e.ExpectedDurationInSeconds;
                    UpdateSuspendCountDownTimer(e.ExpectedDurationInSeconds);
                    SetDacqSuspended(true);
                    break;
                case GalteLio.InstrumentManagement.EnDaqStatus.SuspendStopped:
                    SetDacqSuspended(false);
                    break;
                case GalteLio.InstrumentManagement.EnDaqStatus.ConnectionInterruption:
                    // A connection loss may be raised off the UI thread. The handler stops
                    // acquisition and shows a message box, so it runs directly on the dispatcher
                    // thread and is otherwise marshalled there and waited for.
                    if (Application.Current.Dispatcher.CheckAccess())
                    {
                        HandleUsbDataConnectionLost(false);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke( UsbConnectionLost );
                    }
                    break;

            }
        }

        /// <summary>
        /// Does what HandleConnectedHeadstagesChanged does, and also tells the other program
        /// instances about the changed headstage selection when the event asks for it.
        /// </summary>
        private void HandleConnectedHeadstageChanged(GalteLio.InstrumentManagement.ConnectedHeadstageChangedEventArgs e)
        {
            ((DiagramNodeHandler)diagramNodeHandler).UpdateDacqAndHsConnectionStateAfterAssistantSetup(e.DeviceID, true, e.NumberOfConnectedHeadstages > 0);
            if (e.NotifyOtherInstances)
            {
                programInstanceHandler.NotifyW2100HeadstageSelectedChanged(InstanceIndex);
            }
        }

        /// <summary>
        /// Receives elapsed seconds, also from the replayer's EvtDataSegmentTick. For example, tick
        /// 3725 gives 3725/3600 = 1 hour, (3725/60) % 60 = 2 minutes and 3725 % 60 = 5 seconds,
        /// shown as 01:02:05. Hours are not wrapped.
        /// </summary>
        private void UpdateTimeSinceDataAcquisitionStart(long tick)
        {
            int dacqHours = (int)(tick / 3600);
            int dacqMinutes = (int)(tick / 60) % 60;
            int dacqSeconds = (int)(tick % 60);
            TimeSinceDataAcquisitionStarted = $"{ dacqHours:D2}:{ dacqMinutes:D2}:{ dacqSeconds:D2}";
            // currentTick is read by HandleRecorderIsRecording for the recording start and by the
            // suspend handler for the end tick.
            currentTick = tick;

            if (IsRecorderRecording)
            {
                // Recorder time counts from recorderStartTick. For example, a start at 100 and
                // tick 225 show 00:02:05.
                int hours = (int)((tick - recorderStartTick) / 3600);
                int minutes = (int)((tick - recorderStartTick) / 60) % 60;
                int seconds = (int)((tick - recorderStartTick) % 60);

                TimeSinceRecorderStarted = $"{ hours:D2}:{ minutes:D2}:{ seconds:D2}";
                // Free space is read on every tick while recording; below 1024 MB (1 GiB) the
                // recorder is stopped and an error is shown. A value that cannot be read (negative)
                // shows no figure (0) and stops nothing.
                long freeBytesAvailable = Branelor.Tools.DiskFreeSpace.GetAvailableFreeBytes(recorderDataFilePath);
                // Integer division drops partial megabytes. For example, 1,073,741,823 bytes give
                // 1023 MB, which already stops the recorder.
                freeMegaBytesAvailable = Math.Max(0, freeBytesAvailable / (1024 * 1024));

                if (freeBytesAvailable >= 0 && freeMegaBytesAvailable < 1024)
                {
                    SwitchRecorderOnOffCommandExecute(null);
                    RecorderErrorMessage = "Recorder stopped due to low disk space";
                    IsRecorderError = true;
                }

                // The free disk space display is refreshed on every recording tick, whether or not
                // the recorder was stopped.
                OnChanged("FreeDiskSpace");
                OnChanged("FreeDiskSpaceColor");
            }

            if (IsDacqSuspended)
            {
                // dacqSuspendedTo minus tick goes negative once the expected time has passed; the
                // countdown then shows 00:00:00.
                UpdateSuspendCountDownTimer(dacqSuspendedTo - tick);
            }

        }

        /// <summary>
        /// Subscribes to the recorder's events first. It then initialises the recorder with the
        /// data path, this assembly's version string, the configuration file path, the number of
        /// segments to accumulate and whether the experiment timer is manual, and returns the
        /// recorder's result.
        /// </summary>
        private Branelor.Tools.ResultTuple InitializeRecorder(AlnoTra.BranelorRecorder.Recorder recorder)
        {
            recorder.EvtRecorderIsRecording += HandleRecorderIsRecording;
            recorder.EvtRecorderInputChanged += HandleRecorderInputChanged;
            recorder.EvtRecorderTriggerConfigChanged += HandleRecorderTriggerConfigChanged;
            recorder.EvtRecorderError += HandleRecorderError;
            recorder.EvtVideoSyncConnectionError += HandleVideoSyncError;

            return recorder.Initialize(recorderDataFilePath, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), ApplicationSettings.ConfigurationFilePath, appSettings.NumberOfSegmentsToAccumulate, instrumentControl.IsExperimentTimerManual);

        }

        private void HandleVideoSyncError(EventArgs e)
        {
            PopupOpen = true;
            autoCloseTimer.Start();
        }


        private void HandleRecorderTriggerConfigChanged(CommonInstruments.CommonRecorder.RecorderTriggerConfigChangedEventArgs e)
        {
            recorderIsManualStart = e.IsManualStartTrigger;
        }

        /// <summary>
        /// Recording is switched off in the view model and in the instrument control before the
        /// message is shown. The message is set on the UI thread, directly or through a blocking
        /// Invoke when the event arrives from another thread.
        /// </summary>
        private void HandleRecorderError(CommonInstruments.CommonRecorder.RecorderErrorEventArgs e)
        {
            var recorderError = e;

            IsRecorderRecording = false;

            instrumentControl.EnableRecorder(false);
            IsRecorderEnabled = false;

            if (Application.Current.Dispatcher.CheckAccess())
            {
                SetRecorderErrorMessage(recorderError.Message);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() => SetRecorderErrorMessage(recorderError.Message));
            }
        }

        private void SetRecorderErrorMessage(string message)
        {
            RecorderErrorMessage = "Recorder Error: " + message;
            IsRecorderError = true;
        }

        private void SetDacqSuspended(bool suspended)
        {
            IsDacqSuspended = suspended;
        }

        /// <summary>
        /// Formats the remaining seconds as hh:mm:ss: 90 gives 00:01:30 and 90000 gives 25:00:00.
        /// Negative input shows zero.
        /// </summary>
        private void UpdateSuspendCountDownTimer(long remainingSeconds)
        {
            if (remainingSeconds < 0)
            {
                CountDownDacqSuspended = "00:00:00";
                return;
            }

            int hours = (int)(remainingSeconds / 3600);
            int minutes = (int)(remainingSeconds / 60) % 60;
            int seconds = (int)(remainingSeconds % 60);

            CountDownDacqSuspended = $"{ hours:D2}:{ minutes:D2}:{ seconds:D2}";
        }

        private void HandleRecorderInputChanged(CommonInstruments.CommonRecorder.RecorderInputChangedEventArgs e)
        {
            RecorderHasValidInput = e.HasValidInput;
        }

        /// <summary>
        /// Maps the enabled and recording flags to On, Standby or Off. recorderStartTick is taken
        /// from currentTick only on the change from not recording to recording, so repeated
        /// recording events keep the first start. That check reads the field before
        /// IsRecorderRecording is updated below, so the order of these steps matters.
        /// </summary>
        private void HandleRecorderIsRecording(CommonInstruments.CommonRecorder.RecorderIsRecordingEventArgs e)
        {
            if (e.IsEnabled)
            {
                if (e.IsRecording)
                {
                    if (!isRecorderRecording)
                    {
                        recorderStartTick = currentTick;

                        RecorderState = EnRecorderState.On;
                    }
                }
                else
                {
                    RecorderState = EnRecorderState.Standby;
                }
            }
            else
            {
                RecorderState = EnRecorderState.Off;
            }

            IsRecorderRecording = e.IsRecording;
            remoteVideoSync?.SendRecordingStarted(e.FileGuid.GetValueOrDefault(), InstanceIndex);

            OnChanged("RecorderState");

        }

        /// <summary>
        /// Attaches the replayer events, routing EvtDataSegmentTick to the same tick handler that
        /// acquisition uses. It then initialises the replayer with its data file path and the
        /// configuration file path and returns the result.
        /// </summary>
        private Branelor.Tools.ResultTuple HandleDataReplayerInitialised(AlnoTra.NorteTec.Replayer replayer)
        {
            replayer.EvtReplayerStopped += HandleReplayerStopped;
            replayer.EvtReplayerFileOpened += OnReplayerFileOpened;
            replayer.EvtReconnectInstrumentsToReplayer += HandleReconnectInstrumentsToReplayer;
            replayer.EvtDisconnectInstrumentsFromReplayer += HandleDisconnectInstrumentsFromReplayer;
            replayer.EvtDataSegmentTick += UpdateTimeSinceDataAcquisitionStart;

            return replayer.Initialize(replayerDataFilePath, ApplicationSettings.ConfigurationFilePath);

        }

        /// <summary>
        /// The replayer has reached the end of its file: the acquisition is shown as stopped.
        /// </summary>
        private void HandleReplayerStopped(EventArgs e)
        {
            // Queued on the UI dispatcher without waiting. The stop happens only if acquisition is
            // still running when the queued action runs, so a stop already made elsewhere is not
            // repeated.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsDataAcquisitionRunning)
                {
                    StopDataAcquisitionFromDevices();
                    SetDataAcquisitionStopped(false);
                }
            }));
        }

        /// <summary>
        /// The replayer's connections are saved in tmpConnections and their diagram lines are
        /// removed. HandleReconnectInstrumentsToReplayer later walks the same list.
        /// </summary>
        private void HandleDisconnectInstrumentsFromReplayer(EventArgs e)
        {
            tmpConnections = instrumentControl.GetReplayerConnections();   //When the replayer is closed or another file is opend, the connections were lost, therefore we clear the needed connections

            foreach(var connection in tmpConnections)
            {
                var lineConnector = GetDiagramConnection(connection);
                diagramModel.Connections.Remove(lineConnector);
            }
        }
        private void HandleReconnectInstrumentsToReplayer(EventArgs e) //when the replayer is closed or another file is opend, we try to reconnect the instruments to the restored replayer
        {

            foreach(var connection in tmpConnections)
            {
                var @out = connection.OutPortID.ParentInstrument;
                var @in = connection.InPortID.ParentInstrument;

                var streamType = connection.OutPortID.StreamType;
                var streamSpecType = connection.OutPortID.StreamSpecificType;

                // A connection whose stream type has no data out port on the current replayer is
                // left out.
                if (instrumentControl.GetReplayer().Ports.GetDataOutPort(streamType) == null)
                {
                    continue;
                }

                instrumentControl.ConnectDataProcessingInstruments(@out, streamType, streamSpecType, @in, null, out var success);
                if (success) { continue; }

                var lineConnector = CreateDiagramConnection(connection);
                diagramModel.Connections.Add(lineConnector);
            }
        }

        /// <summary>
        /// Returns the first diagram line whose head node holds the connection's out instrument and
        /// whose tail node holds its in instrument, compared by reference. Returns null when none
        /// matches. Ports and stream types are not compared.
        /// </summary>
        private Syncfusion.Windows.Diagram.LineConnector GetDiagramConnection(GalteLio.InstrumentManagement.Connection con)
        {
            foreach (var line in diagramModel.Connections)
            {
                var @out = ((InstrumentNodeContent)((Syncfusion.Windows.Diagram.Node)line.HeadNode).Content).Instrument;
                var @in = ((InstrumentNodeContent)((Syncfusion.Windows.Diagram.Node)line.TailNode).Content).Instrument;

                if (@out == con.OutPortID.ParentInstrument &&
                    @in == con.InPortID.ParentInstrument)
                {
                     return line;
                }
            }
            return null;
        }

        private void UpdateRecorderDroppedFrames(int droppedFrames)
        {
            numberOfUsbDataLosses++;
            OnChanged("NumberOfUsbDataLosses");
        }

        /// <summary>
        /// A device error stops a running acquisition without the connection-lost message and shows
        /// the device's own message instead.
        /// </summary>
        private void HandleDeviceErrorEvent(Branelor.DeviceTools.DeviceErrorArgs e)
        {
            ShowUsbDataConnectionLost();
            WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage(e.Message);
        }

        /// <summary>
        /// Updates the palette and clears the MEA21 family connection state for the removed device.
        /// For ME2100 devices, all four subtraction LEDs are made visible and one combined change
        /// notification is raised.
        /// </summary>
        private void HandleDataAquisitionRemoval(Branelor.DeviceTools.DeviceID deviceID, bool connected)
        {
            symbolPaletteHandler.HandleDataAcquisitionNodeRemoval(deviceID, connected);

			((DiagramNodeHandler)diagramNodeHandler).UpdateDacqAndHsConnectionStateMea21DeviceFamily(deviceID, false);

            //For ME2100 Subtraction HS Leds have to be set visible
            if (deviceID.IsMe2100Device())
            {
                SubtractionLeds1Me2100Visibility = Visibility.Visible;
                SubtractionLeds2Me2100Visibility = Visibility.Visible;
                SubtractionLeds3Me2100Visibility = Visibility.Visible;
                SubtractionLeds4Me2100Visibility = Visibility.Visible;
                OnChanged("SubtractionLedsMe2100Visibility");
            }
        }

        /// <summary>
        /// Parameterless wrapper so the loss handler can be passed to Dispatcher.Invoke as a method
        /// group.
        /// </summary>
        private void UsbConnectionLost()
        {
            HandleUsbDataConnectionLost(false);
        }

        /// <summary>
        /// The device stopped sending: the acquisition is stopped and the user is told.
        /// </summary>
        private void HandleUsbDataConnectionLost(bool fromRecordingFinished)
        {
            // Both callers in this file pass false, which reaches SetDataAcquisitionStopped.
            ShowUsbDataConnectionLost(fromRecordingFinished);
            WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage("The data connection to the device was lost.");
        }

        /// <summary>
        /// Shows the acquisition as stopped after the device's data connection was lost.
        /// </summary>
        private void ShowUsbDataConnectionLost(bool fromRecordingFinished = false)
        {
            // When acquisition is not running, the stop is skipped, so repeated loss events stop
            // it only once.
            if (IsDataAcquisitionRunning)
            {
                StopDataAcquisitionFromDevices();
                SetDataAcquisitionStopped(fromRecordingFinished);
            }
        }

        /// <summary>
        /// Removes the instrument and its node from the diagram.
        /// </summary>
        private void RemoveInstrumentNode(InstrumentNodeContent content)
        {
            // The instrument is removed before its node, which is looked up by the content's
            // instrument identifier.
            RemoveInstrument(content);
            diagramModel.Nodes.Remove(diagramNodeHandler.GetNodeForInstrument(content.InstrumentIdentifier));
        }

        public void RefreshAvailableDevices()
        {
            OnChanged("IsUsbDevice");
        }

        /// <summary>
        /// The data acquisition device of a loaded experiment setup is now used by this instance:
        /// the other program instances are told that it is no longer enabled for them, as
        /// RemoveInstrument tells them that it is enabled again.
        /// </summary>
        private void SetEnabledOfLoadedInstruments()
        {
            // Each entry's first item carries the category string and its second the instrument.
            // Only data acquisition instruments that are devices with a device ID are reported.
            foreach (var instrument in instrumentControl.GetInstruments())
            {
                if (instrument.Item1.DeviceCategory == NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations.GetDeviceCategoryString(NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations.DeviceCategory.DataAcquisition)
                    && instrument.Item2 is GalteLio.InstrumentManagement.IDevice device && device.GetDeviceID() != null)
                {
                    programInstanceHandler.NotifyDeviceEnabledChange(InstanceIndex, device.GetDeviceID(), false);
                }
            }
        }

        /// <summary>
        /// Data acquisition, stimulator and replayer nodes are kept. Every other instrument is
        /// removed with its node before the handler clears the diagram.
        /// </summary>
        private void ClearExperimentDiagram()
        {
            foreach (CommonGui.InstrumentNodeContentBase content in diagramNodeHandler.GetInstrumentContents())
            {
                if (content.DeviceCategory == NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations.DeviceCategory.DataAcquisition
                    || content.DeviceCategory == NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations.DeviceCategory.Stimulator
                    || content.DeviceCategory == NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations.DeviceCategory.Replayer)
                {
                    continue;
                }

                RemoveInstrumentNode((InstrumentNodeContent)content);
            }

            diagramNodeHandler.ClearDiagram();
        }

        private void HandleLoadFromFileEvent(object parameter)
        {
            ValueTuple<string, string> fileNameFromDialog = DlgLoadExperimentNameShow();
            // An empty file name from the dialog returns before anything is cleared.
            if (fileNameFromDialog.Item1 == string.Empty)
                return;

            try
            {
                ClearExperimentDiagram();
                Mouse.OverrideCursor = Cursors.Wait;
                LoadingExperimentVisible = true;

                // Background priority runs the load after pending rendering, so the wait cursor
                // and loading indicator are drawn first. If clearing or queuing throws, both are
                // reset.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>  LoadExperimentWithDesiredFile(fileNameFromDialog)), System.Windows.Threading.DispatcherPriority.Background);
            }
            catch
            {
                Mouse.OverrideCursor = null;
                LoadingExperimentVisible = false;
            }
        }

        /// <summary>
        /// Reports a load failure and stops. Otherwise it warns about an old version when enabled
        /// and lists failed instruments. It then adds the instruments, tells other instances that
        /// the data acquisition is in use, adds the connections, applies the diagram settings and
        /// calls LoadExperiment.
        /// </summary>
        public void LoadExperimentWithDesiredFile(ValueTuple<string, string> fileNameFromDialog)
        {
            ClearExperimentDiagram();

            var loadedExperimentSetup = experimentSetupPersistence.LoadFromXmlFile(fileNameFromDialog.Item1,
                ApplicationSettings.ConfigurationFilePath, appSettings.PathToCustomLayoutFiles);

            if (loadedExperimentSetup.LoadFailed)
            {
                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage("Loading of Experiment Setup failed: " +
                                                                          loadedExperimentSetup.FailReason);
                return;
            }

            if (appSettings.WarnForOldExperimentSetup && loadedExperimentSetup.VersionTestResult != null &&
                !loadedExperimentSetup.VersionTestResult.IsOK())
            {
                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage(
                    loadedExperimentSetup.VersionTestResult.Message);
            }

            if (loadedExperimentSetup.HasFailedInstruments())
            {
                string message = "The following instruments failed to load: \n";
                foreach (var failedInstrument in loadedExperimentSetup.FailedInstruments)
                {
                    // Each failed instrument adds its display name line when its XML portion was
                    // found, followed by the failure text in Item1.
                    if (failedInstrument.Item2 != null) //if item2 is null no valid xml portion could be found during serialization
                    {
                        message += failedInstrument.Item2.DisplayName;
                        message += ":";
                        message += "\n";
                    }

                    message += failedInstrument.Item1;
                }

                WpfTools.StandardMessageBoxes.DisplayStandardErrorMessage(message);
            }

            foreach (var loadedInstrument in loadedExperimentSetup.LoadedInstruments)
            {
                // Data acquisitions and both stimulator types are added with their device ID; any
                // other instrument gets null.
                if (loadedInstrument.Item2 is AlnoTra.SysaLio.DataAcquisition dac)
                {
                    instrumentControl.AddInstrument(loadedInstrument, true, dac.GetDeviceID());
                }
                else if (loadedInstrument.Item2 is AlnoTra.PellaRa.Stimulator stim)
                {
                    instrumentControl.AddInstrument(loadedInstrument, true, stim.GetDeviceID());
                }
                else if (loadedInstrument.Item2 is AlnoTra.FenriDex.ME2100ScuStimulator mstim)
                {
                    instrumentControl.AddInstrument(loadedInstrument, true, mstim.GetDeviceID());
                }
                else
                {
                    instrumentControl.AddInstrument(loadedInstrument, true, null);
                }
            }
            // Runs after all instruments are added, since it reads them back from the instrument
            // control.
            SetEnabledOfLoadedInstruments();

            foreach (var loadedConnection in loadedExperimentSetup.LoadedConnections)
            {
                var isFaultyConnection = false;

                // A connection is dropped when either end's ID matches a failed instrument.
                foreach (var failedInstrument in loadedExperimentSetup.FailedInstruments) //check if the connection could be made from the available instruments. If not, abort
                {
                    if (failedInstrument.Item3.ID.Equals(loadedConnection.InInstrument)
                        || failedInstrument.Item3.ID.Equals(loadedConnection.OutInstrument))
                    {
                        isFaultyConnection = true;
                    }
                }

                if (!isFaultyConnection)
                {
                    NorneMex.Core.Ports.PortID inPort = loadedConnection.InPortID;
                    NorneMex.Core.Ports.PortID outPort = loadedConnection.OutPortID;

                    // Serialized port IDs are rebuilt to point at the loaded instrument objects
                    // with the same ID, keeping stream type, specific type and port type. Without
                    // a match the serialized port is used as is.
                    foreach (var loadedInstrument in loadedExperimentSetup.LoadedInstruments)
                    {
                        if (loadedInstrument.Item2.ID.Equals(loadedConnection.InInstrument))
                        {
                            inPort = new NorneMex.Core.Ports.PortID(loadedInstrument.Item2, loadedConnection.InPortID.StreamType,  loadedConnection.InPortID.StreamSpecificType, loadedConnection.InPortID.PortType);
                        }
                        else if (loadedInstrument.Item2.ID.Equals(loadedConnection.OutInstrument))
                        {
                            outPort = new NorneMex.Core.Ports.PortID(loadedInstrument.Item2, loadedConnection.OutPortID.StreamType, loadedConnection.OutPortID.StreamSpecificType,  loadedConnection.OutPortID.PortType);
                        }
                    }

                    loadedConnection.InitializeFromSerialization(loadedConnection.OutInstrument, outPort, loadedConnection.InInstrument, inPort, loadedConnection.IsHidden);
                    instrumentControl.AddConnection(loadedConnection);
                }
            }

            diagramNodeHandler.ExperimentDiagramSettings = loadedExperimentSetup.ExperimentDiagramSettings;

            var loadSetupTestResults =
                LoadExperiment(false);
            // A failed LoadExperiment test only shows a warning; the rest of the load continues.
            if (!loadSetupTestResults.IsOK())
            {
                WpfTools.StandardMessageBoxes.DisplayStandardWarningMessage(loadSetupTestResults.Message);
            }

            // The title shows the file name without folder or extension, so a path ending in
            // setup.xml shows setup.
            SetTitle(Path.GetFileName(Path.GetFileNameWithoutExtension(fileNameFromDialog.Item1)),
                fileNameFromDialog.Item2);

            if (appSettings.RestoreDockingManager)
            {
                // Any failure while restoring the docking layout is ignored, leaving the loaded
                // setup in place.
                try
                {
                    base.LoadDockingManager(fileNameFromDialog.Item1, globalEnvironment.TestMode);
                }
                catch (Exception)
                {
                }
            }

            //The ME2100 USB Wakeup Pattern is not PIPE Wrappered. If "Wake-Up-Via-USB" is selected as Experimenter Mode and the experiment settings are loaded partially, the USB Wakeup pattern is not set properly in Experimenter (Only in LP (MCProbe 2100) mode)
            var hardwareDac = instrumentControl.GetHardwareDataAcquisition();
            // The experiment timer is switched to the data source only for an LP MEA2100 device in
            // SCU multi-instance mode whose ME2100 settings exist and have suspend mode enabled.
            var devAsIDev = hardwareDac as GalteLio.InstrumentManagement.IDevice;

            if (devAsIDev != null)
            {
                var devID = devAsIDev.GetDeviceID();
                if (devID != null && devID.IsMea2100LpDevice())
                {
                    if (devID.IsScuMultiInstance())
                        if (devID.Me2100Settings != null)
                            if (devID.Me2100Settings.SuspendModeEnabled)
                            {
                                instrumentControl.SetExperimentTimer(true, GalteLio.InstrumentManagement.EnExperimentTimer.DataSource);
                            }
                }
            }
        }
        #endregion
    }
}

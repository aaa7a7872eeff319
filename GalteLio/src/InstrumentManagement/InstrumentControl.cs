using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
using Branelor.DeviceTools;
using GalteLio.Parameter;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Branelor.Tools;
using GalteLio.Persistance;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Controls the instruments in the framework and handles connections between instruments
    /// </summary>
    public class InstrumentControl
    {
        // Suspend Mode Version
        private System.Timers.Timer suspendTimer;

        private long suspendTimerTimestamp;

        public event Action EvtMiniRecordingFinished;

        public event Action EvtMiniRecordingStart;

        private static readonly string NameWithDeviceIDSeparator = "___";

        /// <summary>
        /// Initializes a new InstrumentControl
        /// </summary>
        public InstrumentControl()
        {
            instruments = new Instruments();
            connections = new Connections();
            IsDataAcquisitionStarted = false;
            experimentTimer = EnExperimentTimer.Manual;
        }

        /// <summary>
        /// Gets a combination of the instruments unique name and the instruments device ID, that will be
        /// shown in the detail view export.
        /// </summary>
        /// <param name="deviceID">the device ID</param>
        /// <param name="uniqueName">the instrument's unique name</param>
        /// <param name="headstageSerialNumber">the headstage serial, used for the channel divisor</param>
        /// <returns>the unique name with device ID</returns>
        public static string GetInstrumentNameWithDeviceID(DeviceID deviceID, string uniqueName,
            string headstageSerialNumber = null)
        {
            // Example: the name "Rec" with a device ID gives "Rec___" followed by the device's
            // name string. A null device ID leaves the name unchanged.
            var name = uniqueName;
            if (deviceID != null)
            {
                name += NameWithDeviceIDSeparator;
                name += deviceID.ToNameConformingString(headstageSerialNumber);
            }
            return name;
        }

        /// <summary>
        /// Gets the unique name with prefix
        /// </summary>
        /// <param name="nameWithDeviceID">name with device ID</param>
        /// <param name="prefix">the prefix</param>
        /// <returns>cleaned up unique name without the prefix</returns>
        public static string GetRawNameWithDeviceID(string nameWithDeviceID, string prefix)
        {
            // Only the first occurrence of prefix plus separator is meant, but Replace removes
            // every occurrence anywhere in the string.
            if (!nameWithDeviceID.StartsWith(prefix))
            {
                return nameWithDeviceID;
            }
            return nameWithDeviceID.Replace(prefix + NameWithDeviceIDSeparator, string.Empty);
        }

        /// <summary>
        /// Removes the device ID and the separator from the unique Name and returns the prefix.
        /// </summary>
        /// <param name="nameWithDeviceID"></param>
        /// <returns>the prefix that was derived</returns>
        public static string GetPrefixFromNameWithDeviceID(string nameWithDeviceID)
        {
            // Returns everything before the first "___". A name without the separator is returned
            // whole.
            if (nameWithDeviceID.Contains(NameWithDeviceIDSeparator))
            {
                return nameWithDeviceID.Substring(0, nameWithDeviceID.IndexOf(NameWithDeviceIDSeparator));
            }
            return nameWithDeviceID;
        }

        /// <summary>
        /// Gets a value indicating if data acquisition has been started.
        /// </summary>
        public bool IsDataAcquisitionStarted { get; set; }

        /// <summary>
        /// Gets a value indicating if the recorder has been started.
        /// </summary>
        public bool IsRecorderStarted { get; set; }

        /// <summary>
        /// Gets a value indicating whether the current value of the experiment timer setting is Manual.
        ///
        /// </summary>
        public bool IsExperimentTimerManual
        {
            get
            {
                return this.experimentTimer == EnExperimentTimer.Manual;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the suspend timer is inactive.
        /// </summary>
        public bool IsNotSuspended
        {
            get
            {
                // With no timer ever created, the control counts as not suspended. Once a timer
                // exists, only its Enabled flag decides.
                return suspendTimer == null ? true : !suspendTimer.Enabled;
            }
        }

        /// <summary>
        /// Adds an instrument.
        /// </summary>
        /// <param name="instrument">The instrument</param>
        /// <param name="fromSerialize">Indicates if the instrument was loaded from serialize (experiment file)</param>
        public ResultTuple AddInstrument(Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> instrument, bool fromSerialize, DeviceID devID)
        {
            // Order matters here. The ID must be assigned before the settings check, and the
            // instrument is added to the list before any connections are made, because the connect
            // helpers look instruments up through the list.
            var result = ResultTuple.CreateOkTuple();

            // Instruments loaded from an experiment file keep their serialized ID and name. Only
            // new instruments get the next free instance number and the display name as their
            // default name.
            if (!fromSerialize)
            {
                instrument.Item2.SetID(instrument.Item1, InstanceManager.NextInstance(instrument.Item1.Guid));
            }

            if (instrument.Item2.Settings == null)
            {
                return ResultTuple.CreateFailTuple("Instrument Settings object is not initialized");
            }

            if (!fromSerialize)
            {
                instrument.Item2.Settings.UserDefinedName = instrument.Item1.DisplayName;
            }

            instruments.Add(instrument);
            // The data acquisition is cast to the layout, hardware and experiment timer interfaces
            // without any checks. Any acquisition added here must implement all three.
            if (Instruments.IsDataAcquisition(instrument)) // its a data acquisition -> add event handlers
            {
                ICapableOfLayoutChange daq = instrument.Item2 as ICapableOfLayoutChange;
                daq.EvtMeaLayoutChanged += Daq_EvtMeaLayoutChanged;
                daq.EvtMeaArrayChanged += Daq_EvtMeaArrayChanged;

                IHardwareDataAcquisition iDaq = instrument.Item2 as IHardwareDataAcquisition;
                iDaq.EvtStatusChanged += Daq_EvtStatusChanged;

                iDaq.EvtMiniRecordingFinished += EventsMiniRecordingFinished;
                iDaq.EvtMiniSuspend += EventsMiniSuspend;

                // Add event handler for recorder filename creation
                IExperimentTimer expTimer = instrument.Item2 as IExperimentTimer;
                expTimer.EvtTimerActivated += ExpTimer_EvtTimerActivated;
                // The daq's own experiment timer is allowed unless a dedicated timer instrument
                // drives the experiment.
                expTimer.AllowTimer(experimentTimer != EnExperimentTimer.DedicatedTimer);

                if (devID.IsW2100Device())
                {
                    (instrument.Item2 as IDaqW2100Stimulator).EvtW2100HeadstageChanged += DaqW2100_EvtW2100HeadstageChanged;
                    if (HasRecorder())
                    {
                        var recorderInstrument = instruments.GetRecorderInstrument();
                        // Hidden clock and trigger links are wired automatically only when the
                        // instrument is added new. For loaded experiments these links come from
                        // the serialized connections instead.
                        if (!fromSerialize)
                        {
                            ConnectDataProcessingInstruments(instrument.Item2, EnStreamType.TimedTrigger, EnStreamSpecificType.StatusMea2100Clock,
                                recorderInstrument, devID, out _);
                            ConnectDataProcessingInstruments(instrument.Item2, EnStreamType.Trigger, EnStreamSpecificType.TriggerTimedW2100, recorderInstrument, devID, out _);
                        }
                    }
                }
                else if (devID.IsPeltavikDevice() && HasRecorder())
                {
                    var recorderInstrument = instruments.GetRecorderInstrument();
                    if (!fromSerialize)
                    {
                        ConnectDataProcessingInstruments(instrument.Item2, EnStreamType.TimedTrigger, EnStreamSpecificType.TriggerTimedPeltaVikUsbAnalogRaw,
                            recorderInstrument, devID, out _);
                    }
                }
            }
            if (Instruments.IsMea2100Stimulator(instrument))
            {
                var daq = instruments.GetHardwareDataAcquisition() as IMultichannelSuiteInstrument;
                // The clock link is made only for these device kinds. For other devices the
                // stimulator stays unconnected and gets no status handler.
                if (devID.IsMea21Device() || devID.IsMea21LiteDevice() || devID.IsMea21_256Device() || devID.IsScuDevice())
                {
                    ConnectDataProcessingInstruments(daq, EnStreamType.TimedTrigger, EnStreamSpecificType.StatusMea2100ClockAnaOnly, instrument.Item2, null, out _);
                    ((IMea2100Stimulator)instrument.Item2).EvtStatusChanged += MeaLayoutConfigurationDialog_EvtStatusChanged_W2100;
                }
            }

            if (Instruments.IsME2100ScuStimulator(instrument))
            {
                var mea2100Daq = instruments.GetHardwareDataAcquisition() as IMultichannelSuiteInstrument;
                ConnectDataProcessingInstruments(mea2100Daq, EnStreamType.TimedTrigger, EnStreamSpecificType.StatusMea2100ClockDigOnly, instrument.Item2, null, out _);
            }

            if (Instruments.IsW2100Stimulator(instrument))
            {
                ConnectDataProcessingInstruments(instruments.GetHardwareDataAcquisition() as IMultichannelSuiteInstrument, EnStreamType.TimedTrigger,
                            EnStreamSpecificType.StatusMea2100ClockAnaOnly, instrument.Item2, null, out _);
                var w2100Stimulator = instruments.GetW2100Stimulator() as IW2100Stimulator;
                if (w2100Stimulator != null)
                {
                    w2100Stimulator.EvtBeforeStimulusDownload += ControlUnit_EvtBeforeStimulusDownload;
                    w2100Stimulator.EvtAfterStimulusDownload += ControlUnit_EvtAfterStimulusDownload;
                }
            }

            // When the recorder is added after the acquisition, the hidden links run from the daq
            // to the recorder. This mirrors the case where the acquisition is added after the
            // recorder.
            if (instrument.Item2 is IRecorder recorder)
            {
                recorder.EvtFileName += RecorderInstrument_EvtFileName;

                if (HasHardwareDataAcquisition())
                {
                    if ((GetDataAcquisition() as IDevice).GetDeviceID().IsW2100Device())
                    {
                        // When loading, this returns early because the links come from the file.
                        // Nothing follows in the method, so the result is the same as falling
                        // through.
                        if (fromSerialize)
                            return result;
                        ConnectDataProcessingInstruments(instruments.GetHardwareDataAcquisition() as IMultichannelSuiteInstrument, EnStreamType.TimedTrigger, EnStreamSpecificType.StatusMea2100Clock,
                            instrument.Item2, null, out _);
                        ConnectDataProcessingInstruments(instruments.GetHardwareDataAcquisition() as IMultichannelSuiteInstrument, EnStreamType.Trigger,
                            EnStreamSpecificType.TriggerTimedW2100, instrument.Item2, null, out _);
                    }
                    else if ((GetDataAcquisition() as IDevice).GetDeviceID().IsPeltavikDevice())
                    {
                        if (fromSerialize)
                            return result;
                        ConnectDataProcessingInstruments(instruments.GetHardwareDataAcquisition() as IMultichannelSuiteInstrument, EnStreamType.TimedTrigger,
                                    EnStreamSpecificType.TriggerTimedPeltaVikUsbAnalogRaw, instrument.Item2, null, out _);
                    }
                }
            }

            return result;
        }

        private void ControlUnit_EvtAfterStimulusDownload(StimulusDownloadEventArgs obj)
        {
            (GetDataAcquisition() as IDaqW2100Stimulator).HandleAfterStimulusDownload(obj.FromSleepMode);
        }

        private void ControlUnit_EvtBeforeStimulusDownload(StimulusDownloadEventArgs obj)
        {
            (GetDataAcquisition() as IDaqW2100Stimulator).HandleBeforeStimulusDownload(obj.FromSleepMode);
        }

        /// <summary>
        /// Passes on the stimulator running state so the acquisition knows whether stimulation is
        /// active.
        /// </summary>
        private void MeaLayoutConfigurationDialog_EvtStatusChanged_W2100(StgStatusChangedEventArgs obj)
        {
            (instruments.GetHardwareDataAcquisition() as IHardwareDataAcquisition).SetIsStimulatorRunning(obj.AtLeastOneStimulatorIsRunning);
        }

        /// <summary>
        /// Checks whether all data processing instruments have finished in analyzer mode.
        /// </summary>
        /// <returns>True if all have finished</returns>
        public bool InstrumentsFinishedInAnalyzerMode()
        {
            // If there are no data processing instruments, this counts as finished.
            var dataProcessingInstruments = instruments.GetDataProcessingInstruments();
            return dataProcessingInstruments.LongCount(e => e.InstrumentFinishedInAnalyzerMode()) == dataProcessingInstruments.Count;
        }

        /// <summary>
        /// Gets the hardware data acquisition instrument.
        /// </summary>
        /// <returns>The instrument or null, if there is none</returns>
        public IMultichannelSuiteInstrument GetHardwareDataAcquisition()
        {
            return instruments.GetHardwareDataAcquisition() as IMultichannelSuiteInstrument;
        }

        private void Daq_EvtMeaArrayChanged(MeaArrayChangedEventArgs e)
        {
            if (instruments.GetMea2100Stimulator() is IMeaSelect mea)
            {
                // In the single-instance case the array index is passed twice, once as the array
                // and once as the connector argument.
                if (e.IsMe2100MultiInstance)
                    mea.SetSelectedMeaLayout(e.Layout, e.ArrayIndex, e.ConnectorIndex);
                else
                    mea.SetSelectedMeaArray(e.Layout, e.ArrayIndex, e.ArrayIndex);

            }
        }

        private void Daq_EvtMeaLayoutChanged(MeaLayoutChangedEventArgs e)
        {
            // We also must give the information to the Mea21StimulatorControl instance
            if (instruments.GetMea2100Stimulator() is IMeaSelect mea)
            {
                // An SCU multi-instance device takes its connector index from its device ID. Every
                // other device uses the selected array index as the connector.
                if (e.DeviceID.IsScuMultiInstance())
                {
                    int connectorIndex = e.DeviceID.GetScuMultiInstanceHeadstageConnectorIndex();
                    mea.SetSelectedMeaLayout(e.Layout, e.SelectedArrayIndex, connectorIndex);
                }
                else
                {
                    mea.SetSelectedMeaLayout(e.Layout, e.SelectedArrayIndex, e.SelectedArrayIndex);
                }
            }
        }

        /// <summary>
        /// This method does the necessary actions that need to be done when the HardwareDataAcquisition has changed
        /// its status.
        /// </summary>
        /// <param name="e"></param>
        private void Daq_EvtStatusChanged(DaqStatusChangedEventArgs e)
        {
            // Data processing is suspended while the device prepares its process and resumed once
            // it reports the resumed state.
            if (e.Status == EnDaqStatus.PreparingProcess)
            {
                foreach (IDataProcessingInstrument instrument in instruments.GetDataProcessingInstruments())
                {
                    instrument.SuspendDataProcessing();
                }
            }

            if (e.Status == EnDaqStatus.ResumingProcess)
            {
                (instruments.GetW2100Stimulator() as IW2100Stimulator)?.StartUpAfterSleepMode(e.Status);
            }

            if (e.Status == EnDaqStatus.ResumedState)
            {
                foreach (IDataProcessingInstrument instrument in instruments.GetDataProcessingInstruments())
                {
                    // The daq timestamp is multiplied by 1000 before it is passed on. This assumes
                    // the instruments expect a unit 1000 times finer than the one in the event.
                    instrument.ResumeDataProcessing(e.TimeStamp * 1000);
                }
            }
        }

        /// <summary>
        /// This method does the necessary actions when the experiment timer setting has been changed
        /// from the daq.
        /// </summary>
        /// <param name="e"></param>
        private void ExpTimer_EvtTimerActivated(ExperimentTimerChangedEventArgs e)
        {
            // A deactivated daq timer falls back to Manual. SetExperimentTimer is called with
            // false, so an unchanged value is a no-op.
            if (e.Activated)
            {
                this.SetExperimentTimer(false, e.ExperimentTimer);
            }
            else
            {
                this.SetExperimentTimer(false, EnExperimentTimer.Manual);
            }
        }

        private void RecorderInstrument_EvtFileName(string fileNameBase)
        {
            foreach (Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> exportTuple in instruments.InstrumentList)
            {
                if (exportTuple.Item2 is IDataExportInstrument exportInstrument)
                {
                    exportInstrument.SetExportFileNameBase(fileNameBase);
                }
            }
        }

        /// <summary>
        /// Sets the dataAcquisitionTick for the stimulator, if its a MEA2100.
        /// In the MEA2100 environment, the dataAcquisitionTick is used to calculate the digital header.
        /// </summary>
        /// <param name="dataAcquisitionTick">dataAcquisitionTick</param>
        public void SetDataAcquisitionTickToStimulatorIfNecessary(long dataAcquisitionTick)
        {
            (instruments.GetMea2100Stimulator() as IMea2100Stimulator)?.SetDataAcquisitionTick(dataAcquisitionTick);
            (instruments.GetME2100ScuStimulator() as IMea2100Stimulator)?.SetDataAcquisitionTick(dataAcquisitionTick);
            (instruments.GetW2100Stimulator() as IW2100Stimulator)?.SetDataAcquisitionTick(dataAcquisitionTick);
        }

        public void SetDigitalOutSelectionToStimulatorIfNecessary(List<BitInfo> bitInfos)
        {
            if (instruments.GetMea2100Stimulator() is IMea2100Stimulator mea21)
            {
                mea21.SetDigitalOutBitToStimulusID(bitInfos);
            }
            if (instruments.GetW2100Stimulator() is IW2100Stimulator w2100)
            {
                w2100.SetDigitalOutBitToStimulusID(bitInfos);
            }
        }

        private void DaqW2100_EvtW2100HeadstageChanged(W2100HeadstageChangedEventArgs e)
        {
            if (instruments.GetW2100Stimulator() is IW2100Stimulator w2100Stimulator)
            {
                w2100Stimulator.SetW2100StgInfos(e.W2100StgInfo);
            }
        }

        /// <summary>
        /// Removes an instrument and all connections from the control and unloads assemblies if the instance has changed.
        /// </summary>
        /// <param name="instrument">The instrument</param>
        public void RemoveInstrument(IMultichannelSuiteInstrument instrument)
        {
            // The connection lists are fetched before any disconnect. DisconnectInstruments looks
            // up both instruments, so connections must be removed while the instrument is still in
            // the list.
            var connectionsOfInstrument = connections.GetAllForInstrument(instrument.ID);
            var syncConnectionsOfInstrument = connections.GetAllSyncConnectionsForInstrument(instrument.ID);

            // Disconnect connections
            foreach (Connection connection in connectionsOfInstrument)
            {
                DisconnectInstruments(connection);
            }

            foreach (SyncConnection syncConnection in syncConnectionsOfInstrument)
            {
                DisconnectInstruments(syncConnection);
            }

            (instrument as IDevice)?.HandleRemove();
            instrument.OnRemove();
            // The instance number is freed, so the next added instrument of this type can reuse
            // it.
            InstanceManager.RemoveInstance(instrument.ID.Guid, instrument.ID.Instance);
            instruments.RemoveInstrument(instrument);
            instrument.SetUserDefinedName(string.Empty);
            // Removing the data acquisition while it drives the timer forces the timer back to
            // Manual. The true argument makes this reapply the state even if Manual is already
            // set.
            if (instrument is IHardwareDataAcquisition && experimentTimer == EnExperimentTimer.DataSource)
            {
                //// some weirdness: if the data acquisition is removed the end of record sweept corresponding to eh timing
                //// got permanently lost when loading a new experment. to overcome this, the timer is manually reset here.
                this.SetExperimentTimer(true, EnExperimentTimer.Manual);
            }
        }

        /// <summary>
        /// Adds an existing serialized connection.
        /// </summary>
        /// <param name="conn">The connection to add</param>
        public void AddConnection(Connection conn)
        {
            connections.AddExistingConnection(conn);
        }

        /// <summary>
        /// Adds an existing serialized connection for sync ports.
        /// </summary>
        /// <param name="conn">The connection to add</param>
        public void AddSyncConnection(SyncConnection conn)
        {
            this.connections.AddExistingSyncConnection(conn);
        }

        /// <summary>
        /// Starts the data acquisition.
        /// </summary>
        /// <param name="withRecorder">Indicates if the data acquisition was started with recorder (Recording) or not (DAQ)</param>
        /// <param name="fromRecordingFinished">Indicates if this function was called from the EvtRecordingFinished event or for Graphical User Interface Start data acquisition</param>
        /// <returns>true or Message in case of false</returns>
        public ResultTuple StartDataAcquisition(bool withRecorder, bool fromRecordingFinished)
        {
            if (withRecorder)
            {
                EnableRecorder(true);
            }

            // Every data processing instrument is started before the data source itself. The first
            // failing instrument aborts the start and its result is returned, which leaves the
            // source unstarted. Instruments that were already started are not stopped.
            foreach (var dap in instruments.GetDataProcessingInstruments())
            {
                if (dap is IRecorder recorder)
                {
                    // The recorder receives a snapshot of the whole experiment: instruments,
                    // connections and sync connections. This happens before it starts, so the
                    // snapshot matches the setup at start time.
                    var experimentXmlData = new SerializationXmlData(GetConnectionsVersion(), GetInstrumentXmlElements(),
                        GetConnectionXmlElements(), GetSyncConnectionXmlElements());
                    recorder.SetExperimentXmlString(PersistanceTools.CreateExperimentXmlElementString(string.Empty, "Recorder generated", experimentXmlData));
                    recorder.SetInstrumentXmlElements(GetInstrumentXmlElements());
                    recorder.SetInstrumentSettingsHtml(GetInstrumentSettingsHtmlForDevice());
                    var dataAcquisition = instruments.GetDataAcquisition();
                    if (dataAcquisition is IDevice tmpDevice)
                    {
                        recorder.SetDataAcquisitionInfo(tmpDevice.GetDeviceID().DeviceName, tmpDevice.GetDeviceID(), null);
                    }
                    else if (dataAcquisition is IReplayer)
                    {
                        recorder.SetDataAcquisitionInfo("Replayer", null, null);
                    }

                    // Only the recorder is told whether this start is a recording. Every other
                    // instrument is always started as if recording.
                    var tmpResultTuple = dap.StartDataProcessing(withRecorder, null);
                    if (tmpResultTuple.IsOK())
                    {
                        continue;
                    }

                    return tmpResultTuple;
                }
                else
                {
                    var tmpResultTuple = dap.StartDataProcessing(true, null);
                    if (tmpResultTuple.IsOK())
                    {
                        continue;
                    }

                    return tmpResultTuple;
                }
            }

            var hardwareDataAcquisition = instruments.GetHardwareDataAcquisition() as IHardwareDataAcquisition;
            hardwareDataAcquisition?.DisplaySuspendLabel(false);

            // The suspend timer is created only for hardware devices whose ME2100 settings enable
            // suspend mode. In every other case suspendTimer keeps its previous value, which may
            // be null.
            bool suspendModeEnabled = false;
            if (hardwareDataAcquisition is IDevice hardwareDevice)
            {
                var deviceID = hardwareDevice.GetDeviceID();
                if (deviceID != null)
                {
                    if (deviceID.Me2100Settings?.SuspendModeEnabled == true)
                    {
                        suspendModeEnabled = true;
                        // The timer starts disabled. It is enabled only when the acquisition
                        // raises EvtMiniSuspend. A new timer is created on every start with
                        // suspend mode enabled.
                        suspendTimer = new System.Timers.Timer
                        {
                            Enabled = false,
                            AutoReset = true,
                            Interval = 100,
                        };
                        suspendTimer.Elapsed += SuspendTimer_Elapsed;
                        suspendTimerTimestamp = 0;
                        // The values are in milliseconds so they can be compared with the timer
                        // count. sleepUntilTime is warmupTime seconds before the end. Example: a
                        // duration of 60 s gives sleepUntilTime 50000 and warmupUntilTime 60000.
                        // If the duration is less than warmupTime, sleepUntilTime is negative and
                        // is never matched.
                        sleepUntilTime = (deviceID.Me2100Settings.SuspendModeSleepDuration - warmupTime) * 1000L;
                        warmupUntilTime = deviceID.Me2100Settings.SuspendModeSleepDuration * 1000L;
                    }
                }
            }

            // User input on the MEA2100 and SCU stimulators is locked while recording or while
            // suspend mode can restart acquisition on its own. StopDataAcquisition releases the
            // lock again.
            if (recorderEnabled | suspendModeEnabled)
            {
                if (instruments.GetMea2100Stimulator() is IMea2100Stimulator tmpStimulator)
                {
                    tmpStimulator.EnableUserInput(false);
                }
                if (instruments.GetME2100ScuStimulator() is IMea2100Stimulator tmpME2100ScuStimulator)
                {
                    tmpME2100ScuStimulator.EnableUserInput(false);
                }
            }

            // If no data source is present, the instruments started above stay started and a
            // failure is returned.
            var tmpDataAcquisition = instruments.GetDataAcquisition();
            if (tmpDataAcquisition == null)
            {
                return ResultTuple.CreateFailTuple("no data source");
            }
            else
            {
                return tmpDataAcquisition.StartDataAcquisition();
            }
        }

        /// <summary>
        /// Stops the data acquisition and all instruments.
        /// </summary>
        /// <param name="fromRecordingFinished">
        /// Indicates if this function was called from the EvtRecordingFinished event or for Graphical User Interface stop data acquisition/test
        /// </param>
        /// <returns>true or Message in case of false</returns>
        public ResultTuple StopDataAcquisition(bool fromRecordingFinished)
        {
            // The timer is disposed only on a stop from the user interface. A stop raised by
            // EvtRecordingFinished keeps the suspend countdown alive, so acquisition can restart
            // after the sleep period.
            if (!fromRecordingFinished && suspendTimer != null)
            {
                suspendTimer.Enabled = false;
                suspendTimer.Dispose();
            }

            // The data acquisition is stopped before the processing instruments, so no new data
            // reaches instruments that are being stopped.
            instruments.GetDataAcquisition()?.StopDataAcquisition();
            StopAllInstruments(fromRecordingFinished);

            // User input is re-enabled on a user interface stop, or on a recording-finished stop
            // while the recorder is enabled.
            if (recorderEnabled || !fromRecordingFinished)
            {
                (instruments.GetMea2100Stimulator() as IMea2100Stimulator)?.EnableUserInput(true);
                (instruments.GetME2100ScuStimulator() as IMea2100Stimulator)?.EnableUserInput(true);
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Stop all instruments.
        /// </summary>
        /// <param name="fromRecordingFinished"></param>
        public void StopAllInstruments(bool fromRecordingFinished)
        {
            // first all instruments
            foreach (var dpInstrument in instruments.GetDataProcessingInstruments())
            {
                dpInstrument.StopDataProcessing(fromRecordingFinished);
            }

            // Stop the stimulus player only if the recorder is stopped.
            if (fromRecordingFinished)
            {
                var stimulator = GetStimulator();
                stimulator?.StopStimulation();
            }
        }

        /// <summary>
        /// This function is called, when the experiment timer is changed either in a menu, or through serialization.
        /// The trigger instruments then are notified of the change.
        /// </summary>
        /// <param name="fromLoadExperimentSetup">Indicates if the function was called in Experiment loading process.</param>
        /// <param name="expTimer">The experiment timer value</param>
        public void SetExperimentTimer(bool fromLoadExperimentSetup, EnExperimentTimer expTimer)
        {
            // An unchanged value is ignored, except during experiment loading. There the state is
            // always reapplied, because recorder and daq may have been created with other
            // defaults.
            if (!fromLoadExperimentSetup && this.experimentTimer == expTimer)
            {
                return;
            }

            this.experimentTimer = expTimer;
            var recorderInstrument = instruments.GetRecorder() as IRecorder;
            var daq = instruments.GetHardwareDataAcquisition();
            switch (expTimer)
            {
                case EnExperimentTimer.DataSource:
                case EnExperimentTimer.Combined:
                    recorderInstrument?.EnableStartStopTrigger(false);
                    break;
                case EnExperimentTimer.Manual:
                    recorderInstrument?.EnableStartStopTrigger(true);
                    if (daq != null && daq is IExperimentTimer)
                    {
                        (daq as IExperimentTimer).AllowTimer(true);
                    }
                    break;
                case EnExperimentTimer.DedicatedTimer:
                    if (daq != null)
                    {
                        if (daq is IExperimentTimer)
                        {
                            (daq as IExperimentTimer).AllowTimer(false);
                        }

                    }
                    if (recorderInstrument != null)
                    {
                        recorderInstrument.EnableStartStopTrigger(false);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts the data analysis.
        /// </summary>
        /// <returns>true or Message in case of false</returns>
        public ResultTuple StartDataAnalysis()
        {
            foreach (var dap in instruments.GetDataProcessingInstruments())
            {
                if (!(dap is IRecorder recorderInstrument))
                {
                    continue;
                }

                EnableRecorder(true);
                var experimentXmlData = new SerializationXmlData(GetConnectionsVersion(), GetInstrumentXmlElements(),
                    GetConnectionXmlElements(), GetSyncConnectionXmlElements());
                recorderInstrument.SetExperimentXmlString(PersistanceTools.CreateExperimentXmlElementString(string.Empty, "Offline Recorder generated", experimentXmlData));
                recorderInstrument.SetInstrumentXmlElements(GetInstrumentXmlElements());
                recorderInstrument.SetInstrumentSettingsHtml(GetInstrumentSettingsHtmlForDevice());
                var dataAcquisition = instruments.GetDataAcquisition();
                if (dataAcquisition is IOfflineExplorer explorer)
                {
                    recorderInstrument.SetDataAcquisitionInfo(
                        explorer.GetOriginalDeviceID().DeviceName,
                        explorer.GetOriginalDeviceID(),
                        explorer.ReRecordingInfos);
                    recorderInstrument.SetOriginalFileName(explorer.GetOriginalFileName());
                }
                else if (dataAcquisition is IReplayer)
                {
                    recorderInstrument.SetDataAcquisitionInfo("Replayer", null, null);
                }
            }

            var tmpDataAcquisition = instruments.GetDataAcquisition();
            if (tmpDataAcquisition != null)
            {
                var result = tmpDataAcquisition.StartDataAcquisition();
                this.IsDataAcquisitionStarted = result.IsOK();
                return result;
            }
            return ResultTuple.CreateFailTuple("no data source");
        }

        /// <summary>
        /// Returns if an instrument for data acquisition has been added to the instance.
        /// </summary>
        /// <returns>True if it has, false if not</returns>
        public bool HasDataAcquisitionOrReplayer()
        {
            return instruments.GetDataAcquisition() != null;
        }

        /// <summary>
        /// Returns if a hardware instrument for data acquisition has been added to the instance.
        /// </summary>
        /// <returns>True if it has, false if not</returns>
        public bool HasHardwareDataAcquisition()
        {
            return instruments.GetHardwareDataAcquisition() != null;
        }

        /// <summary>
        /// Returns if an Explorer instrument has been added to the instance.
        /// </summary>
        /// <returns>True if it has, false if not</returns>
        public bool HasExplorer()
        {
            return instruments.GetExplorer() != null;
        }

        /// <summary>
        /// Returns the explorer if an Explorer instrument has been added to the instance.
        /// </summary>
        /// <returns>the explorer, or null</returns>
        public IOfflineExplorer GetExplorer()
        {
            return instruments.GetExplorer();
        }

        /// <summary>
        /// If a MEA2100 or W2100 stimulator has been added to the instance, returns the stimulator instance.
        /// </summary>
        /// <returns>Stimulator</returns>
        public IStimulator GetStimulator()
        {
            var stimulator = instruments.GetMea2100Stimulator();
            if (stimulator != null)
            {
                return stimulator as IStimulator;
            }

            stimulator = instruments.GetW2100Stimulator();
            if (stimulator != null)
            {
                return stimulator as IStimulator;
            }

            return null;
        }

        /// <summary>
        /// If me2100SCU stimulator has been added to the instance then returns the stimulator instance.
        /// </summary>
        /// <returns>Stimulator</returns>
        public IStimulator GetMe2100ScuStimulator()
        {
            var stimulator = instruments.GetME2100ScuStimulator();
            if (stimulator != null)
            {
                return stimulator as IStimulator;
            }

            return null;
        }

        /// <summary>
        /// Returns if a MEA2100-SCU stimulator instrument has been added to the instance.
        /// </summary>
        /// <returns>True if it has, false if not</returns>
        public bool HasMe2100ScuStimulator()
        {
            return this.GetMe2100ScuStimulator() != null;
        }

        /// <summary>
        /// Returns if a Replayer instrument has been added to the instance.
        /// </summary>
        /// <returns>True if it has, false if not</returns>
        public bool HasReplayer()
        {
            return instruments.GetReplayer() != null;
        }

        /// <summary>
        /// Toggles the recorder instrument on or off.
        /// </summary>
        /// <param name="enabled"></param>
        public void EnableRecorder(bool enabled)
        {
            var recorderInstrument = instruments.GetRecorder() as IRecorder;
            if (recorderInstrument != null)
            {
                // The flag is set only when a recorder exists. Without one, recorderEnabled keeps
                // its previous value.
                recorderEnabled = enabled;
                recorderInstrument.EnableRecorder(enabled);
            }
        }

        public ResultTuple StartRecorderButtonPressed()
        {
            // Stimulator input is locked for the recording and unlocked again in
            // StopRecorderButtonPressed.
            ToggleInstrumentReadOnly(false);
            var resultTuple = ResultTuple.CreateOkTuple();
            var recorderInstrument = instruments.GetRecorder() as IRecorder;
            if (recorderInstrument != null)
            {
                resultTuple = recorderInstrument.HandleStart(true);
            }
            return resultTuple;
        }

        private void ToggleInstrumentReadOnly(bool enable)
        {
            if (instruments.GetMea2100Stimulator() is IMea2100Stimulator mea)
            {
                mea.EnableUserInput(enable);
            }
        }

        public ResultTuple StopRecorderButtonPressed()
        {
            var recorderInstrument = instruments.GetRecorder() as IRecorder;
            recorderInstrument?.HandleStop(true);
            ToggleInstrumentReadOnly(true);
            return ResultTuple.CreateOkTuple();
        }

        public void SetRecorderTimeFromStandbyMode()
        {
            var recorderInstrument = instruments.GetRecorder() as IRecorder;
            recorderInstrument?.SetRecorderTimeFromStandyMode();
        }

        /// <summary>
        /// Returns if a Recorder instrument has been added to the instance.
        /// </summary>
        /// <returns>True if it has, false if not</returns>
        public bool HasRecorder()
        {
            return instruments.GetRecorder() != null;
        }

        public void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            instruments.InstrumentList.ForEach(item => item.Item2.ThemeChanged(oldTheme, newTheme));
        }

        #region Get (List)

        /// <summary>
        /// Gets a list of all instruments as a list of tuples.
        /// </summary>
        /// <returns>Returns a list of tuples with Extension Metadata and the instrument</returns>
        public List<Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument>> GetInstruments()
        {
            return instruments.InstrumentList;
        }

        /// <summary>
        /// Gets all connections.
        /// </summary>
        /// <returns>List of connections</returns>
        public List<Connection> GetConnections()
        {
            return connections.ConnectionList;
        }

        /// <summary>
        /// Gets all sync connections.
        /// </summary>
        /// <returns>List of connections</returns>
        public List<SyncConnection> GetSyncConnections()
        {
            return connections.SyncConnectionList;
        }

        #endregion Get (List) 

        #region Connection

        /// <summary>
        /// Connects the two instruments with their trigger ports.
        /// </summary>
        /// <param name="outInstrument">Instrument that is connected as outport</param>
        /// <param name="streamType">Stream type of the instrument to be connected on the output port</param>
        /// <param name="inInstrument">Instrument that is connected as inport</param>
        /// <returns>true or Message in case of false</returns>
        public ResultTuple ConnectTriggerInstruments(IMultichannelSuiteInstrument outInstrument, EnStreamType streamType, IMultichannelSuiteInstrument inInstrument, out bool connectionIsHidden)
        {
            var outPort = outInstrument.Ports.GetDataOutPort(streamType);
            var inPort = inInstrument.Ports.GetTriggerInPort();
            connectionIsHidden = false;
            return CreateTriggerConnection(outInstrument, outPort, inInstrument, inPort, null, connectionIsHidden);
        }

        public ResultTuple ConnectDataProcessingInstruments(IMultichannelSuiteInstrument outInstrument, EnStreamType streamType, EnStreamSpecificType streamSpecificType, IMultichannelSuiteInstrument inInstrument, DeviceID devID, out bool connectionIsHidden)
        {
            var tmpInInstrument = inInstrument;
            var tmpStreamType = streamType;
            var tmpOutInstrument = outInstrument;
            var tmpStreamSpecificType = streamSpecificType;
            DataOutPort outPort;
            DataInPort inPort;
            // Raw data explorers provide several streams. The out port follows the stream the user
            // selected, and for PeltaVik analog trigger requests it follows the selected trigger
            // stream instead.
            if (tmpOutInstrument.ID.UniqueName == "RawDataExplorer")
            {
                var rawDataInstrument = tmpOutInstrument as IOfflineExplorer;
                var streamIndex = rawDataInstrument.GetSelectedStreamType();
                if (tmpStreamType == EnStreamType.TimedTriggerRaw && tmpStreamSpecificType == EnStreamSpecificType.TriggerTimedPeltaVikUsbAnalog)
                {
                    streamIndex = rawDataInstrument.GetSelectedTriggerStreamType();
                }

                outPort = tmpOutInstrument.Ports.GetDataOutPort(streamIndex.Item1, streamIndex.Item2);
                if (outPort == null)
                {
                    (outPort, inPort) = ConnectDefault(ref tmpStreamType, ref tmpStreamSpecificType, tmpOutInstrument, tmpInInstrument);
                }
                else
                {
                    inPort = tmpInInstrument.Ports.GetDataInPort(tmpStreamType, tmpStreamSpecificType);
                    if (inPort == null)
                    {
                        inPort = ConnectWithLowerSpecific(ref tmpInInstrument, ref tmpStreamType, ref tmpStreamSpecificType);
                    }
                    // The in port takes over the specific type of the selected explorer stream so
                    // that both ends agree. This assumes an in port was found.
                    inPort.ID.OverWriteStreamSpecificType(streamIndex.Item2);
                }
            }
            else
            {
                (outPort, inPort) = ConnectDefault(ref tmpStreamType, ref tmpStreamSpecificType, tmpOutInstrument, tmpInInstrument);
            }

            // BEWARE OF CHANGES!!!! 
            // This uses old EnStreamType in _W2100StimulusPlayer binaries (Framework version 1.4.0),
            // means, e.g. TimedStatus is not defined in 1.4.0 or older for W2100
            // therefore these lines need to keep as they are. 
            if (inPort == null && tmpStreamType == EnStreamType.Status && tmpStreamSpecificType == EnStreamSpecificType.StatusDig)
            {
                inPort = ConnectWithLowerSpecific(ref tmpInInstrument, ref tmpStreamType, ref tmpStreamSpecificType);
                if (inPort == null)
                {
                    inPort = ConnectWithLowerSpecific(ref tmpInInstrument, ref tmpStreamType, ref tmpStreamSpecificType);
                }
                inPort.ID.OverWriteStreamSpecificType(tmpStreamSpecificType);
            }
            else if (inPort == null && tmpStreamType == EnStreamType.Status && tmpStreamSpecificType == EnStreamSpecificType.StatusANCTimed)
            {
                inPort = tmpInInstrument.Ports.GetDataInPort(tmpStreamType, EnStreamSpecificType.StatusDig);
                if (inPort == null)
                {
                    inPort = ConnectWithLowerSpecific(ref tmpInInstrument, ref tmpStreamType, ref tmpStreamSpecificType);
                }
                inPort.ID.OverWriteStreamSpecificType(tmpStreamSpecificType);
            }
            // OverWrite StreamType:
            else if (inPort == null && tmpStreamType == EnStreamType.Status && tmpStreamSpecificType == EnStreamSpecificType.StatusDefault)
            {
                inPort = ConnectWithLowerSpecific(ref tmpInInstrument, ref tmpStreamType, ref tmpStreamSpecificType);
                inPort.ID.OverWriteStreamSpecificType(tmpStreamSpecificType);
            }

            // Fallbacks for status out ports. StatusDig and StatusANCTimed are each tried as the
            // other.
            if (outPort == null && tmpStreamType == EnStreamType.Status && tmpStreamSpecificType == EnStreamSpecificType.StatusDig)
            {
                outPort = tmpOutInstrument.Ports.GetDataOutPort(tmpStreamType, EnStreamSpecificType.StatusANCTimed);
            }
            else if (outPort == null && tmpStreamType == EnStreamType.Status && tmpStreamSpecificType == EnStreamSpecificType.StatusANCTimed)
            {
                outPort = tmpOutInstrument.Ports.GetDataOutPort(tmpStreamType, EnStreamSpecificType.StatusDig);
            }
            else if (outPort == null && tmpStreamType == EnStreamType.Status)
            {
                if (tmpStreamSpecificType == EnStreamSpecificType.StatusDig)
                {
                    outPort = tmpOutInstrument.Ports.GetDataOutPort(tmpStreamType, EnStreamSpecificType.StatusANCTimed);
                }
            }

            // DataAcquisition may output normal Trigger without any hidden lines (used for analog channels) but connection
            // will be hidden, so that only the other stream types are shown (timed trigger, for analog and digital channels)
            connectionIsHidden = (tmpStreamType == EnStreamType.Trigger && tmpStreamSpecificType == EnStreamSpecificType.TriggerTimedW2100) ||
                (tmpStreamType == EnStreamType.TimedTrigger && (tmpStreamSpecificType == EnStreamSpecificType.StatusMea2100Clock
                || tmpStreamSpecificType == EnStreamSpecificType.StatusMea2100ClockDigOnly
                || tmpStreamSpecificType == EnStreamSpecificType.StatusMea2100ClockAnaOnly)
                || tmpStreamSpecificType == EnStreamSpecificType.TriggerTimedPeltaVikUsbAnalogRaw);
            // A hidden link joins the in port the in instrument holds with the out port of the same
            // stream (a stimulator takes the acquisition's sideband); where neither holds one, it fails.
            if (connectionIsHidden && inPort == null)
            {
                inPort = tmpInInstrument.Ports.GetDataInPorts().FirstOrDefault(p => tmpOutInstrument.Ports.GetDataOutPort(p.ID.StreamType, p.ID.StreamSpecificType) != null);
                outPort = inPort == null ? null : tmpOutInstrument.Ports.GetDataOutPort(inPort.ID.StreamType, inPort.ID.StreamSpecificType);
                if (inPort == null)
                {
                    return ResultTuple.CreateFailTuple("Direction of connection not allowed");
                }
            }

            return CreateTriggerConnection(tmpOutInstrument, outPort, tmpInInstrument, inPort, devID, connectionIsHidden);
        }

        /// <summary>
        /// Prefers an in port already marked StatusANCTimed. Otherwise the generic in port for the
        /// stream type is retagged as StatusANCTimed and fetched again under that type.
        /// </summary>
        private DataInPort ConnectWithLowerSpecific(ref IMultichannelSuiteInstrument inInstrument, ref EnStreamType streamType, ref EnStreamSpecificType streamSpecificType)
        {
            var tmpPort = inInstrument.Ports.GetDataInPort(streamType, EnStreamSpecificType.StatusANCTimed);
            if (tmpPort == null)
            {
                tmpPort = inInstrument.Ports.GetDataInPort(streamType);
                tmpPort.ID.OverWriteStreamSpecificType(EnStreamSpecificType.StatusANCTimed);
                tmpPort = inInstrument.Ports.GetDataInPort(streamType, EnStreamSpecificType.StatusANCTimed);
            }
            return tmpPort;
        }

        private (DataOutPort outPort, DataInPort inPort) ConnectDefault(ref EnStreamType streamType, ref EnStreamSpecificType streamSpecificType, IMultichannelSuiteInstrument outInstrument, IMultichannelSuiteInstrument inInstrument)
        {
            return (outInstrument.Ports.GetDataOutPort(streamType, streamSpecificType), inInstrument.Ports.GetDataInPort(streamType, streamSpecificType));
        }

        /// <summary>
        /// Connects the two instruments with their sync ports.
        /// </summary>
        /// <param name="outInstrument">Instrument that is connected as outport</param>
        /// <param name="syncPortType">sync port type to be connected. used to get the right output port from the device instrument</param>
        /// <param name="inInstrument">Instrument that is connected as inport</param>
        /// <returns>true or Message in case of false</returns>
        public ResultTuple ConnectSyncInstruments(IMultichannelSuiteInstrument outInstrument, SyncPort.EnSyncPortType syncPortType, IMultichannelSuiteInstrument inInstrument,
            out bool connectionIsHidden)
        {
            var outPort = outInstrument.SyncPorts.GetSyncOutPort();
            var inPort = inInstrument.SyncPorts.GetSyncInPort();

            connectionIsHidden = false;
            if (outPort == null || inPort == null)
            {
                return ResultTuple.CreateFailTuple("Direction of connection not allowed");
            }

            return CreateSyncConnection(outInstrument, outPort, inInstrument, inPort, connectionIsHidden);
        }

        /// <summary>
        /// Creates a connection between a sync out port and a sync in port.
        /// </summary>
        /// <param name="outInstrument"></param>
        /// <param name="outPort"></param>
        /// <param name="inInstrument"></param>
        /// <param name="inPort"></param>
        /// <param name="connectionHidden"></param>
        private ResultTuple CreateSyncConnection(IMultichannelSuiteInstrument outInstrument, SyncPort outPort,
            IMultichannelSuiteInstrument inInstrument, SyncPort inPort, bool connectionHidden)
        {
            var connectionResult = inPort.CanConnectToSyncOutPort(outPort);
            if (!connectionResult.IsOK())
            {
                return connectionResult;
            }

            connections.AddSyncPortConnection(outInstrument, outPort, inInstrument, inPort, connectionHidden);
            inPort.HandleConnectToOutPort(inInstrument, outPort, false);

            return connectionResult;
        }

        /// <summary>
        /// Creates a connection between a data out port and an input port.
        /// </summary>
        /// <param name="outInstrument"></param>
        /// <param name="outPort"></param>
        /// <param name="inInstrument"></param>
        /// <param name="inPort"></param>
        /// <param name="devID"></param>
        /// <param name="connectionHidden"></param>
        private ResultTuple CreateTriggerConnection(IMultichannelSuiteInstrument outInstrument, DataOutPort outPort, IMultichannelSuiteInstrument inInstrument, InputPort inPort, DeviceID devID,
            bool connectionHidden)
        {
            // The loop check comes first, so a cycle is rejected before the ports are asked
            // anything.
            if (connections.LoopDetected(outInstrument, inInstrument))
            {
                return ResultTuple.CreateFailTuple("A loop in the connections is not allowed");
            }

            var result = inPort.CanConnectToOutPort(outPort);
            if (result.IsOK())
            {
                DeviceID tmpDevID;
                // When no device ID is given, the ID of the current data source is used. For an
                // explorer this is the original device. If there is no suitable source, it is
                // null.
                if (devID == null)
                {
                    tmpDevID = GetOTPStreamSpecificDeviceID(); // Defaults to null, when nothing found
                }
                else
                {
                    tmpDevID = devID;
                }
                outPort.OutPortStreamSettings.DeviceID = tmpDevID;
                // The stream carries the instrument that sends it, which the trigger choices name.
                outPort.OutPortStreamSettings.StreamID.SetSourceInstrument(outInstrument.ID);
                connections.AddConnection(outInstrument, outPort, inInstrument, inPort, connectionHidden);
                inPort.HandleConnectToOutPort(inInstrument, outPort, false, tmpDevID);

                // Because the offline sweep analyzer is not an analyzer but a modified explorer, we need to connect sync manually
                if (outInstrument.ID.UniqueName.Equals("SweepExplorer") && inInstrument.ID.UniqueName.Equals("OfflineSweepAnalyzer"))
                {
                    SyncPort syncOutPort = outInstrument.SyncPorts.GetSyncOutPort();
                    inInstrument.SyncPorts.GetSyncInPort().HandleConnectToOutPort(inInstrument, syncOutPort, true);
                }

            }

            return result;
        }

        public int GetNumberOfConnections()
        {
            return connections.GetNumberOfConnections();
        }

        /// <summary>
        /// Connects two instruments from a connection object.
        /// </summary>
        /// <param name="connection">the connection</param>
        /// <returns>true or failure tuple</returns>
        public ResultTuple ConnectDataProcessingInstrumentsFromConnection(Connection connection)
        {
            var outInstrument = instruments.FindFromID(connection.OutInstrument);
            if (outInstrument != null)
            {
                var inInstrument = instruments.FindFromID(connection.InInstrument);
                if (inInstrument != null)
                {
                    var outPort = outInstrument.Ports.GetDataOutPort(connection.OutPortID.StreamType, connection.OutPortID.StreamSpecificType);
                    if (outPort != null)
                    {
                        InputPort inPort;
                        // because of trigger in port.
                        if (connection.InPortID.PortType == Port.EnPortType.TriggerIn)
                        {
                            inPort = inInstrument.Ports.GetTriggerInPort();
                        }
                        else
                        {
                            // The in port is looked up by stream type only, unlike the out port,
                            // which is looked up with its specific type.
                            inPort = inInstrument.Ports.GetDataInPort(connection.InPortID.StreamType);
                        }

                        connection.InitializeFromSerialization(
                            outInstrument.ID,
                            outPort.ID,
                            inInstrument.ID,
                            inPort.ID,
                            connection.IsHidden);
                        var result = inPort.CanConnectToOutPort(outPort);
                        if (result.IsOK())
                        {
                            // A link restored from a file is registered with the ports only, and
                            // is not added to the connection list here.
                            outPort.OutPortStreamSettings.StreamID.SetSourceInstrument(outInstrument.ID);
                            inPort.HandleConnectToOutPort(inInstrument, outPort, true, GetOTPStreamSpecificDeviceID());
                        }
                        return result;
                    }
                    else
                    {
                        return ResultTuple.CreateFailTuple("Wrong type for port stream");
                    }
                }
            }
            return ResultTuple.CreateFailTuple("Could not find instrument");
        }

        /// <summary>
        /// Connects two instruments from a synconnection object.
        /// </summary>
        /// <param name="connection">the connection</param>
        /// <returns>true or failure tuple</returns>
        public ResultTuple ConnectSyncInstrumentsFromConnection(SyncConnection connection)
        {
            var outInstrument = instruments.FindFromID(connection.OutInstrument);

            // The instrument exist on load
            if (outInstrument != null)
            {
                var inInstrument = instruments.FindFromID(connection.InInstrument);
                if (inInstrument != null)
                {
                    var outPort = outInstrument.SyncPorts.GetSyncOutPort();
                    // The ports are not checked, unlike ConnectSyncInstruments. Instruments found
                    // without sync ports will throw here.
                    inInstrument.SyncPorts.GetSyncInPort().HandleConnectToOutPort(inInstrument, outPort, true);
                    return ResultTuple.CreateOkTuple();

                }
            }
            return ResultTuple.CreateFailTuple("Could not find instrument");
        }

        /// <summary>
        /// Returns the deviceID of the first found DataAcquisition that is identified as device
        /// </summary>
        /// <returns>the DataAcquisition if found, else null</returns>
        private DeviceID GetOTPStreamSpecificDeviceID()
        {
            var daq = instruments.GetDataAcquisition();
            if (daq != null)
            {
                if (daq is IOfflineExplorer)
                {
                    var explorer = daq as IOfflineExplorer;
                    return explorer?.GetOriginalDeviceID();
                }
                else if (daq is IDevice)
                {
                    var device = daq as IDevice;
                    return device?.GetDeviceID();
                }
            }
            return null;
        }

        /// <summary>
        /// Disconnects the output and input ports of two instruments.
        /// </summary>
        /// <param name="connection">the connection information</param>
        public ResultTuple DisconnectInstruments(Connection connection)
        {
            var outInstrument = instruments.FindFromID(connection.OutInstrument);
            if (outInstrument != null)
            {
                var inInstrument = instruments.FindFromID(connection.InInstrument);
                // The connection must be found in the list by reference or equality, so a copy
                // that is not equal is reported as not found.
                if (inInstrument != null && connections.ConnectionList.Contains(connection))
                {
                    var outPort = outInstrument.Ports.GetDataOutPort(connection.OutPortID.StreamType);

                    if (outPort != null)
                    {
                        InputPort inPort;
                        // because of trigger in port.
                        if (connection.InPortID.PortType == Port.EnPortType.TriggerIn)
                        {
                            inPort = inInstrument.Ports.GetTriggerInPort();
                        }
                        else
                        {
                            inPort = inInstrument.Ports.GetDataInPort(
                            connection.InPortID.StreamType);
                        }
                        inPort.HandleDisconnectFromOutPort(connection.OutPortID);
                        outPort.RemoveOutgoingConnection();
                        connections.RemoveConnection(connection);
                    }
                    else
                    {
                        Trace.TraceInformation("DisconnectInstruments did not remove connection because the outport was null");
                    }

                    // Returns OK even when the out port was missing and nothing was removed. The
                    // failure result means only that an instrument or the connection could not be
                    // found.
                    return ResultTuple.CreateOkTuple();
                }
                else
                {
                    Trace.TraceInformation("DisconnectInstruments did not remove connection because one instrument was null or the connection did not exist");
                }
            }
            return ResultTuple.CreateFailTuple("Could not find instrument");
        }

        /// <summary>
        /// Disconnects the output and input ports of two instruments.
        /// </summary>
        /// <param name="connection">the connection information</param>
        public ResultTuple DisconnectInstruments(SyncConnection connection)
        {
            var outInstrument = instruments.FindFromID(connection.OutInstrument);
            if (outInstrument != null)
            {
                var inInstrument = instruments.FindFromID(connection.InInstrument);
                if (inInstrument != null && connections.SyncConnectionList.Contains(connection))
                {
                    var outPort = outInstrument.SyncPorts.GetSyncOutPort();

                    if (outPort != null)
                    {
                        var inPort = inInstrument.SyncPorts.GetSyncInPort();
                        inPort.HandleDisconnectFromOutPort(connection.OutSyncPortID);
                        outPort.RemoveOutgoingConnection();
                        connections.RemoveSyncConnection(connection);
                    }
                    else
                    {
                        Trace.TraceInformation("DisconnectInstruments did not remove connection because the outport was null");
                    }

                    return ResultTuple.CreateOkTuple();
                }
                else
                {
                    Trace.TraceInformation("DisconnectInstruments did not remove connection because one instrument was null or the connection did not exist");
                }
            }
            return ResultTuple.CreateFailTuple("Could not find instrument");
        }

        /// <summary>
        /// Gets the number of instruments the instance holds.
        /// </summary>
        /// <returns>The number of instruments</returns>
        public int GetNumberOfInstruments()
        {
            return instruments.InstrumentList.Count;
        }

        /// <summary>
        /// Calls GetInstrumentXmlElements on the Instruments class to get all XElements from all instruments to create an experiment file.
        /// </summary>
        /// <returns>A list of all xml elements that make up an instrument</returns>
        public List<XElement> GetInstrumentXmlElements()
        {
            return instruments.GetInstrumentXmlElements();
        }

        /// <summary>
        /// Gets the connections as a list of xml.
        /// </summary>
        /// <returns>A list of all xml elements that make up a connection</returns>
        public List<XElement> GetConnectionXmlElements()
        {
            return connections.GetConnectionXmlElements();
        }

        /// <summary>
        /// Gets the sync connections as a list of xml.
        /// </summary>
        /// <returns>A list of all xml elements that make up a sync connection</returns>
        public List<XElement> GetSyncConnectionXmlElements()
        {
            return connections.GetSyncConnectionXmlElements();
        }

        /// <summary>
        /// Gets the settings of the instruments as a list of html strings.
        /// </summary>
        private List<string> GetInstrumentSettingsHtmlForDevice()
        {
            return instruments.GetInstrumentSettingsHtml();
        }

        /// <summary>
        /// Returns the version of the connections
        /// </summary>
        /// <returns> the version of the connections.</returns>
        public int GetConnectionsVersion()
        {
            return connections.Version;
        }

        #endregion Connection

        /// <summary>
        /// Starts the data processing of all data processing instruments.
        /// </summary>
        /// <param name="args"></param>
        public void StartDataProcessing(StartDataProcessingEventArgs args)
        {
            foreach (var instrument in instruments.GetDataProcessingInstruments())
            {
                instrument.StartDataProcessing(true, args);
            }
        }

        #region Get

        /// <summary>
        /// Gets the data acquisition instrument instance.
        /// </summary>
        /// <returns>The instance of the daq instrument</returns>
        public IMultichannelSuiteInstrument GetDataAcquisition()
        {
            // The first instrument in the DaqAcquisition category wins. With several such
            // instruments, the order in the list decides.
            foreach (Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> tuple in instruments.InstrumentList)
            {
                if (tuple.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DaqAcquisition))
                {
                    return tuple.Item2;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the replayer instance.
        /// </summary>
        /// <returns>The instance of the replayer instrument, or null</returns>
        public IMultichannelSuiteInstrument GetReplayer()
        {
            foreach (Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> tuple in instruments.InstrumentList)
            {
                if (tuple.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Analyzer))
                {
                    return tuple.Item2;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all connections for the replayer
        /// </summary>
        /// <returns></returns>
        public List<Connection> GetReplayerConnections()
        {
            List<Connection> replayerConnections = new List<Connection>();
            IMultichannelSuiteInstrument replayer = GetReplayer();

            foreach (var connection in connections.ConnectionList)
            {
                // The comparison is by reference. If no replayer exists, this collects connections
                // whose parent instrument is null.
                if (connection.OutPortID.ParentInstrument == replayer)
                {
                    replayerConnections.Add(connection);
                }
            }

            return replayerConnections;
        }

        /// <summary>
        /// Gets the data source instrument instance.
        /// </summary>
        /// <returns>The instance of the external data source instrument, or null</returns>
        public IMultichannelSuiteInstrument GetDataSource()
        {
            foreach (Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> tuple in instruments.InstrumentList)
            {
                if (tuple.Item1.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.DataSource))
                {
                    return tuple.Item2;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets all connections for the data source (any class implementing IDataSource)
        /// </summary>
        /// <returns></returns>
        public List<Connection> GetDataSourceConnections()
        {
            List<Connection> dataSourceConnections = new List<Connection>();
            IMultichannelSuiteInstrument dataSource = GetDataSource();

            foreach (var connection in connections.ConnectionList)
            {
                if (connection.OutPortID.ParentInstrument == dataSource)
                {
                    dataSourceConnections.Add(connection);
                }
            }

            return dataSourceConnections;
        }

        /// <summary>
        /// Gets the recorder instrument instance.
        /// </summary>
        /// <returns></returns>
        public IMultichannelSuiteInstrument GetRecorderInstrument()
        {
            return instruments.GetRecorderInstrument();
        }
        #endregion Get

        /// <summary>
        /// Called when the path to the recorder data has been changed
        /// </summary>
        /// <param name="pathToRecorderDataFiles">The new path to the data files</param>
        public void RecorderDataFilePathChanged(string pathToRecorderDataFiles)
        {
            var recorderInstrument = instruments.GetRecorder() as IRecorder;
            if (recorderInstrument != null)
            {
                recorderInstrument.SetDataPath(pathToRecorderDataFiles);
            }
        }

        /// <summary>
        /// Called when the path to the replayer data has been changed
        /// </summary>
        /// <param name="pathToReplayerDataFiles">The new path to the data files</param>
        public void ReplayerDataFilePathChanged(string pathToReplayerDataFiles)
        {
            if (instruments.GetReplayer() is IReplayer replayer)
            {
                replayer.SetDataPath(pathToReplayerDataFiles);
            }
        }

        /// <summary>
        /// Called when the path to the export files has been changed
        /// </summary>
        /// <param name="pathToExportFiles">The new path to the export files</param>
        public void DataExportInstrumentFilePathChanged(string pathToExportFiles)
        {
            foreach (Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> exportTuple in instruments.InstrumentList)
            {
                if (exportTuple.Item2 is IExportInstrument exportInstrument)
                {
                    exportInstrument.SetExportDataPath(pathToExportFiles);
                }
            }
        }

        /// <summary>
        /// Called when the base name for the analyzer export file has been changed
        /// </summary>
        /// <param name="analyzerExportFileNameBase">The new base to be used for the analyzer export files</param>
        public void AnalyzerExportFileNameBaseChanged(string analyzerExportFileNameBase)
        {
            foreach (Tuple<IBranelorExtensionMetadata, IMultichannelSuiteInstrument> exportTuple in instruments.InstrumentList)
            {
                if (exportTuple.Item2 is IExportInstrument exportInstrument)
                {
                    exportInstrument.SetExportFileNameBase(analyzerExportFileNameBase);
                }
            }
        }

        #region Delete

        /// <summary>
        /// Deletes a connection from the instrument control
        /// </summary>
        /// <param name="connection">The connection to remove</param>
        public void DeleteConnection(Connection connection)
        {
            connections.RemoveConnection(connection);
        }

        #endregion Delete

        #region Instance

        /// <summary>
        /// Overrides the FilenameInformation for the Recorders, to ignore the banks of the MeaLayout
        /// </summary>
        /// <param name="enableOverride"> Indicates if overriding the reference name with explicit file name is allowed or not</param>
        /// <param name="fileName">explicit file name</param>
        public void OverrideRecorderFileName(bool enableOverride, string fileName)
        {
            (instruments.GetRecorder() as IRecorder)?.OverrideFileNameCreation(enableOverride, fileName);
        }

        /// <summary>
        /// Sets whether Video Sync is enabled or not
        /// </summary>
        /// <param name="enabled">Video Sync is enabled</param>
        public void SetVideoSyncEnabledToRecorder(bool enabled)
        {
            (instruments.GetRecorder() as IRecorder)?.SetVideoSyncEnabled(enabled);
        }

        /// <summary>
        /// Called when the path to the generated stimulus files changed
        /// </summary>
        /// <param name="appSettingsPathToStimulusFiles"></param>
        public void StimulusFilePathChanged(string appSettingsPathToStimulusFiles)
        {
            (instruments.GetMea2100Stimulator() as IMea2100Stimulator)?.SetStimulusFilesPath(appSettingsPathToStimulusFiles);
            (instruments.GetME2100ScuStimulator() as IMea2100Stimulator)?.SetStimulusFilesPath(appSettingsPathToStimulusFiles);
            (instruments.GetW2100Stimulator() as IW2100Stimulator)?.SetStimulusFilesPath(appSettingsPathToStimulusFiles);
        }

        #endregion Instance

        #region Suspend Events

        private void EventsMiniRecordingFinished()
        {
            this.EvtMiniRecordingFinished?.Invoke();
        }

        /// <summary>
        /// Raised by the data acquisition when it enters suspend. This handler shows the full
        /// suspend duration in seconds and then starts the countdown. It relies on suspendTimer
        /// having been created by StartDataAcquisition with suspend mode enabled.
        /// </summary>
        private void EventsMiniSuspend()
        {
            (instruments.GetHardwareDataAcquisition() as IHardwareDataAcquisition)?.DisplaySuspendLabel(true);
            (instruments.GetHardwareDataAcquisition() as IHardwareDataAcquisition)?.DisplaySuspendTime(warmupUntilTime / 1000);
            // The count is not reset here. suspendTimerTimestamp is zeroed only when the timer is
            // created in StartDataAcquisition.
            suspendTimer.Enabled = true;
        }

        /// <summary>
        /// Runs every 100 ms while suspended and accumulates elapsed milliseconds in
        /// suspendTimerTimestamp. Work is done only on whole seconds: 1000, 2000 and so on.
        /// sleepUntilTime and warmupUntilTime are compared with ==, so they must be multiples of
        /// 1000 and also multiples of the interval, or the power-up and finish steps are never
        /// reached. Example: with a sleep duration of 30 s and warmupTime 10, the headstage is
        /// powered at 20000 ms and the countdown ends at 30000 ms.
        /// </summary>
        private void SuspendTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, so this handler and the instrument calls
            // below do not run on the UI thread.
            this.suspendTimerTimestamp += (long)this.suspendTimer.Interval;

            if (suspendTimerTimestamp % 1000 == 0)
            {
                if (instruments.GetHardwareDataAcquisition() is IHardwareDataAcquisition daq)
                {
                    // Shows the remaining seconds until the warm-up ends. Example: at 5000 ms with
                    // warmupUntilTime 30000, the display shows 25.
                    daq.DisplaySuspendTime((warmupUntilTime - suspendTimerTimestamp) / 1000);
                    // Powers the headstage exactly warmupTime seconds before the end of the
                    // suspend duration, which gives it time to warm up before recording resumes.
                    if (suspendTimerTimestamp == sleepUntilTime)
                    {
                        daq.PowerScuHs(true);
                    }
                    // The countdown is complete at this point. The timer is stopped and disposed
                    // here, so a later suspend needs StartDataAcquisition to create a new timer.
                    if (suspendTimerTimestamp == warmupUntilTime)
                    {
                        this.suspendTimer.Enabled = false;
                        this.suspendTimer.Dispose();
                        // Recording restarts only if the headstage has become available. Otherwise
                        // the suspend label stays visible and no start event is raised.
                        if (daq.IsScuHsAvailable())
                        {
                            daq.DisplaySuspendLabel(false);
                            this.EvtMiniRecordingStart?.Invoke();
                        }
                    }
                }
            }
        }

        #endregion Suspend Events

        #region Fields

        private readonly Instruments instruments;
        private readonly Connections connections;
        private EnExperimentTimer experimentTimer;
        private bool recorderEnabled;

        private long sleepUntilTime = 0;

        private long warmupUntilTime = 0;
        /// <summary>
        /// The warm-up lead time, in seconds, before the end of the suspend period.
        /// </summary>
        private int warmupTime = 10;
        #endregion Fields
    }
}

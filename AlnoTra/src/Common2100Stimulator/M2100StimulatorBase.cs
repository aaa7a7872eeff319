/*
 * Links an MEA2100 stimulator device (stg2100) and a StimulationTool in both directions, and also
 * works as a data-processing instrument that turns stimulator sideband samples into STG events.
 * Tool events such as selection, stimulus definition, start mode, port changes, start/stop and
 * list-mode commands become StimulatorMEA2100 calls. Device events (unrolled pattern, sideband,
 * task state, list-mode index) flow back into the tool and out through EvtStatusChanged. On the
 * data side, HandleInPortStreamSettingsChanged configures the sideband DigitalEventTool and the
 * out-stream info, DoContinuousWork feeds it each packet as uint samples, and detections leave
 * through the event out port. The subscribe methods need stg2100 and stimulationTool assigned
 * first, and HandleRemove undoes them.
 */
namespace AlnoTra.Common2100Stimulator
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using AlnoTra.FenriDex;

    using GalteLio.InstrumentManagement;
    using GalteLio.Parameter;

    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Core.Instruments.Contracts;
    using NorneMex.Core.Ports;
    using NorneMex.Core.Streams;

    using JaldeVia;
    using Branelor.DeviceTools;
    using Branelor.DataStream;
    using Branelor.DigitalEventTool;
    using Branelor.InstrumentBase;
    using Branelor.MeaConfigurations;
    using Branelor.StimulationTool;
    using Branelor.Tools;

    /// <summary>
    /// The code here reads stimulationTool, stimulatorViewModel, meaLayout, arrayIndex and both ID
    /// lists but never assigns them, and only ever sets stg2100 to null. They must therefore be set
    /// before the handlers that use them run.
    /// </summary>
    public abstract class M2100StimulatorBase : DataProcessingInstrument, IDevice, IStimulator, IMea2100Stimulator
    {
        #region Event Member

        /// <summary>
        /// Raised only from OnStimulationToolEvtMarkerPort, with a map from marker port ID to the
        /// stimulus ID using that port, or -1 when no stimulus uses it.
        /// </summary>
        public event Action<DigOutBitSelectionEventArgs> EvtDigOutBitSelection;

        /// <summary>
        /// Raised by SendStatusChange with one status for every stimulator, and by Stg_EvtState
        /// with Running or Idle for each stimulator the device reported.
        /// </summary>
        public event Action<StgStatusChangedEventArgs> EvtStatusChanged;

        /// <summary>
        /// Raised by SelectionGuiStateChanged, which copies the tool's GUI state and adds this
        /// device's ID.
        /// </summary>
        public event Action<StimGuiStateChangedEventArgs> EvtGuiStateChanged;
        
        /// <summary>
        /// Raised only through OnEvtListModeActivated.
        /// </summary>
        public event Action<bool> EvtListModeActivated;
        #endregion

        #region Member

        /// <summary>
        /// Device wrapper that every command goes through. Most members dereference it without a
        /// null check. HandleRemove sets it to null after disconnecting.
        /// </summary>
        protected StimulatorMEA2100 stg2100;

        /// <summary>
        /// Source of the twelve tool events attached in SubscribeToStimulationToolEvents, and
        /// target of the device feedback: unrolled patterns, markers, task states and the list-mode
        /// index.
        /// </summary>
        protected Branelor.StimulationTool.StimulationTool stimulationTool;

        /// <summary>
        /// Read only for CheckBoxNoBlankingChecked, which counts only in test mode when the
        /// electrode configuration is sent to the device.
        /// </summary>
        protected M2100StimulatorViewModel stimulatorViewModel;

        /// <summary>
        /// Electrode IDs of stimulators using dedicated suppression, filled by
        /// OnStimulationToolEvtSelection. It must be assigned before the first selection event,
        /// since that handler calls Contains and Add on it.
        /// </summary>
        protected List<int> enableRecordingOnStimulator2100EvtSelection;

        /// <summary>
        /// IDs kept out of the recording list above. It is read only in
        /// OnStimulationToolEvtSelection, so it too must exist before the first selection event.
        /// </summary>
        protected List<int> deselectedElectrodeIDs;

        /// <summary>
        /// Headstage index passed to the device for list mode and electrode configuration. Start
        /// and stop use it too, except on an SCU multi-instance device, where the connector index
        /// from the device ID replaces it.
        /// </summary>
        protected int arrayIndex;

        /// <summary>
        /// Layout passed to DownloadListMode and UpdateElectrodeConfiguration.
        /// </summary>
        protected MeaLayout meaLayout;

        protected bool isDeserialized;

        /// <summary>
        /// Built once in the constructor. Its StreamID tags every event, trigger, first-data and
        /// progress message sent on the event out port, and MakeInfoFromDigitalEventTool refills
        /// its InfoStream.
        /// </summary>
        protected readonly StreamSettings eventStreamSettings;

        /// <summary>
        /// Last selection received from the tool. It is replaced whole on every selection event,
        /// even while the device is disconnected.
        /// </summary>
        protected ElectrodeSelection bufferSelection = new ElectrodeSelection();

        /// <summary>
        /// Last artefact-suppression map from the tool, replaced together with bufferSelection.
        /// </summary>
        protected Dictionary<int, SettingsStimulator.enArtefactSuppression> bufferSuppression = new Dictionary<int, SettingsStimulator.enArtefactSuppression>();

        /// <summary>
        /// Detector for the sideband stream. SetupDigitalEventTool configures it, DoContinuousWork
        /// feeds it, and it reports through StgSidebandEventTool_EvtDetect.
        /// </summary>
        private readonly DigitalEventTool stgSidebandEventTool;

        #endregion

        protected M2100StimulatorBase()
        {
            // The event out port is created here, with an info stream of subtype STG, before any
            // in-port settings arrive. HandleInPortStreamSettingsChanged and DoContinuousWork can
            // then look it up by EnStreamType.Event.
            this.eventStreamSettings = new StreamSettings(
                EnStreamType.Event,
                EnStreamSpecificType.End,
                OutputEventStreamName,
                true) { InfoStream = new InfoStreamEvent() };
            ((InfoStreamEvent)this.eventStreamSettings.InfoStream).DataSubType = enEventSubType.STG;
            this.AddDataOutPort(this.eventStreamSettings);

            // The detector is created once per instance, and its queue limit is set with
            // long.MaxValue and a false flag.
            this.stgSidebandEventTool = new DigitalEventTool(0, "STG Sideband Event Detector", false);
            this.stgSidebandEventTool.SetDataQueueLimit(false, long.MaxValue);
            // Eight digital bits match the eight BitStates entries each definition from
            // SetupDigitalEventTool carries.
            this.stgSidebandEventTool.SetDigitalBits(8);
            // Attached once here, so every detection of this instance's detector reaches the event
            // out port.
            this.stgSidebandEventTool.EvtDetect += this.StgSidebandEventTool_EvtDetect;
        }

        /// <summary>
        /// Name given to the event out stream created in the constructor.
        /// </summary>
        private static string OutputEventStreamName => "STG Events";

        public abstract void EnableUserInput(bool enable);

        /// <summary>
        /// Attached and detached together with the other tool handlers, so derived classes decide
        /// how a stimulus selection is handled.
        /// </summary>
        protected abstract void StimulationTool_EvtStimulusSelection(StimulationTool.StimulusSelectionEventArgs obj);

        /// <summary>
        /// Set up digital event tool with digital event definitions from info stream
        /// </summary>
        /// <param name="digitalEventTool">the digital event tool</param>
        /// <param name="layout">the MEA layout</param>
        /// <param name="infoStreamAnalog">the info stream of the sideband channels</param>
        /// <param name="isScuStimulator">are we connected to a +2150 Scu (stimulator physically nested between +2100 Headstage and +2150 Main through conditioner)</param>
        public static void SetupDigitalEventTool(DigitalEventTool digitalEventTool, MeaLayout layout, InfoStreamAnalog infoStreamAnalog, bool isScuStimulator)
        {
            // Builds four edge definitions per sideband channel. Groups are visited in sorted ID
            // order and channels are sorted inside each group, so event IDs are deterministic. For
            // example, one group holding channels 3 and 1 gives channel 1 IDs 1 to 4 and channel 3
            // IDs 5 to 8.
            digitalEventTool.Settings.SetInputStream(infoStreamAnalog);

            // Set data subtype
            digitalEventTool.Settings.SetOutputStreamDataSubType(enEventSubType.STG);
            // IDs start at 1 through pre-increment and keep counting across groups. Prior
            // definitions are cleared below because this runs again on every headstage or
            // data-processing change.
            int eventID = 0;

            // Clear events from prior use
            digitalEventTool.Settings.ClearEventDefinitions();

            // create definitions
            var groupIDs = infoStreamAnalog.Entities.GetGroupIDs();
            groupIDs.Sort();

            foreach (var groupID in groupIDs)
            {
                var channelIDs = new List<int>(infoStreamAnalog.Entities.GetIDs(groupID));
                // groupIndex restarts in each group, so labels number channels within their group
                // while event IDs keep counting.
                int groupIndex = 0;
                channelIDs.Sort();

                foreach (var channelID in channelIDs)
                {
                    string dataSourceName;

                    // The label prefix follows the isScuStimulator argument, which
                    // HandleInPortStreamSettingsChanged sets when the instance is an
                    // ME2100ScuStimulator.
                    if (isScuStimulator)
                    {
                        dataSourceName = "SCU Stim";
                    }
                    else
                    {
                        dataSourceName = "STG";
                    }

                    var channel = infoStreamAnalog.Entities.GetItem(channelID);

                    var srNumber = string.Empty;

                    // With multi-linear layout info, the label begins with the serial number for
                    // the channel's hardware ID plus a space. Otherwise srNumber is empty and the
                    // label starts with a single space, for example " STG 1 Single Pulse Start"
                    // for the first channel of a group.
                    if (layout.GetMultiLinearLayoutInfo() != null)
                    {
                        srNumber = layout.GetMultiLinearLayoutInfo().GetSerialNumberForHwID(channel.ID) + " ";
                    }

                    groupIndex++;

                    // Each definition ignores seven of the eight bits. The pulse pair watches
                    // SideBandBitForStimulusNonZero, with a rising edge for start and a falling
                    // edge for stop.
                    EventDefinition pulseStart = new EventDefinition
                    {
                        EventID = ++eventID,
                        DigitalChannelID = channel.ID,
                        Label = $"{srNumber} {dataSourceName} {groupIndex} Single Pulse Start",
                        CombineMode = enCombineMode.AND,
                        BitStates = Enumerable.Repeat(enBitState.Ignore, 8).ToList()
                    };
                    pulseStart.BitStates[StimulatorMEA2100.SideBandBitForStimulusNonZero] = enBitState.RisingEdge;
                    digitalEventTool.Settings.SetEventDefinition(pulseStart);

                    EventDefinition pulseStop = new EventDefinition
                    {
                        EventID = ++eventID,
                        DigitalChannelID = channel.ID,
                        Label = $"{srNumber} {dataSourceName} {groupIndex} Single Pulse Stop",
                        CombineMode = enCombineMode.AND,
                        BitStates = Enumerable.Repeat(enBitState.Ignore, 8).ToList()
                    };
                    pulseStop.BitStates[StimulatorMEA2100.SideBandBitForStimulusNonZero] = enBitState.FallingEdge;
                    digitalEventTool.Settings.SetEventDefinition(pulseStop);

                    EventDefinition markerStart = new EventDefinition
                    {
                        EventID = ++eventID,
                        DigitalChannelID = channel.ID,
                        Label = $"{srNumber} {dataSourceName} {groupIndex} Marker Start",
                        CombineMode = enCombineMode.AND,
                        BitStates = Enumerable.Repeat(enBitState.Ignore, 8).ToList()
                    };
                    // The marker pair watches SideBandBitForSyncChannel, the same bit
                    // Stg_EvtSideBand extracts for the unrolled marker trace.
                    markerStart.BitStates[StimulatorMEA2100.SideBandBitForSyncChannel] = enBitState.RisingEdge;
                    digitalEventTool.Settings.SetEventDefinition(markerStart);

                    EventDefinition markerStop = new EventDefinition
                    {
                        EventID = ++eventID,
                        DigitalChannelID = channel.ID,
                        Label = $"{srNumber} {dataSourceName} {groupIndex} Marker Stop",
                        CombineMode = enCombineMode.AND,
                        BitStates = Enumerable.Repeat(enBitState.Ignore, 8).ToList()
                    };
                    markerStop.BitStates[StimulatorMEA2100.SideBandBitForSyncChannel] = enBitState.FallingEdge;
                    digitalEventTool.Settings.SetEventDefinition(markerStop);
                }
            }
        }

        /// <summary>
        /// Handle Events that come from the StimulusGeneratorDigitalEventProcessor Tool. Send Events to Port
        /// </summary>
        /// <param name="obj">DetectEventArgs</param>
        private void StgSidebandEventTool_EvtDetect(DigitalEventTool.DetectEventArgs obj)
        {
            // Each detection is sent twice on the event out port, as event timestamps and as
            // trigger timestamps, both tagged with the event stream ID.
            var eventPort = this.Ports.GetDataOutPort(EnStreamType.Event);

            // Info values are cast element by element to int to build a DataEvent<int>. ID,
            // timestamp, duration and Last pass through unchanged.
            DataEvent<int> de = new DataEvent<int>(obj.DataEvent.EventID, obj.DataEvent.TimeStamp, obj.DataEvent.Duration, obj.DataEvent.Last, Array.ConvertAll(obj.DataEvent.Info, x => (int)x));

            EventTimestampsEventArgs args = new EventTimestampsEventArgs(this.eventStreamSettings.StreamID, de);
            eventPort.SendEvtNewEventTimestamps(args);

            TriggerTimestampsEventArgs triggerTimestampsEventArgs = new TriggerTimestampsEventArgs(this.eventStreamSettings.StreamID, de);
            eventPort.SendEvtNewTriggerTimestamps(triggerTimestampsEventArgs);
        }

        #region Interface realization

        public DeviceID GetDeviceID()
        {
            // Valid only while stg2100 is set, and HandleRemove clears it.
            return this.stg2100.DeviceID;
        }

        /// <summary>
        /// returns if the Device is connected with calling IsConnected() on the StimulatorMEA2100
        /// </summary>
        /// <returns>
        /// true if device is connected, otherwise false
        /// </returns>
        public bool IsConnected()
        {
            return this.stg2100.IsConnected();
        }

        /// <summary>
        /// disconnects the device with calling Disconnect() on the StimulatorMEA2100 
        /// and unsubscribe from its events. Sends a status change with disconnect reason.
        /// The EvtCommand from the StimulationTool is unsubscripted too.
        /// </summary>
        public void HandleRemove()
        {
            // The null guard lets a second call skip the device part but still detach the tool
            // handlers.
            if (this.stg2100 != null)
            {
                this.UnsubscribeFromStgEvents(this.stg2100);
                // Every stimulator is reported Disconnected before the disconnect, while stg2100 still
                // holds the device ID sent with the status.
                this.SendStatusChange(StgStatusChangedEventArgs.EnStgStatus.Disconnected);
                // Disconnect is called only when connected, and the reference is dropped either
                // way.
                if (this.stg2100.IsConnected())
                {
                    this.stg2100.Disconnect();
                }
                this.stg2100 = null;
            }

            // Runs even when no device was held, so stimulationTool must be set.
            this.UnsubscribeFromStimulationToolEvents();
        }

        /// <summary>
        /// Use data acquisition tick from main unit 
        /// </summary>
        /// <param name="dataAcquisitionTickInMicroSec">Data acquisition tick in micro seconds</param>
        public void SetDataAcquisitionTick(long dataAcquisitionTickInMicroSec)
        {
            // The tick is stored in the tool only; stg2100 is not called.
            this.stimulationTool.SetDataAcquisitionTick(dataAcquisitionTickInMicroSec);
        }

        /// <summary>
        /// Set digital Out bit value from information sent from stimulator.
        /// </summary>
        /// <param name="bitInfos">Bits that stimulus is on based on bits of the digital out bit value </param>
        public virtual void SetDigitalOutBitToStimulusID(List<BitInfo> bitInfos)
        {
            // The base does nothing, and derived stimulators may override it.
            return;
        }

        /// <summary>
        /// Important for CmosStimulator and HBridgeStimulator to know where the Stimulus files are stored. Set them on StimulationTool
        /// </summary>
        /// <param name="pathToStimulusFiles">Path where the stimulus files are stored</param>
        public void SetStimulusFilesPath(string pathToStimulusFiles)
        {
            this.stimulationTool.SetPathToStimulusFiles(pathToStimulusFiles);
        }

        /// <summary>
        ///  Get the number of stimulators per headstage
        /// </summary>
        /// <returns>number of stimulators for this device</returns>
        public int GetNumberOfStimulatorsPerHeadstage()
        {
            // Read from the tool's configuration, not from the device.
            return this.stimulationTool.Configuration.NumberOfStimulatorsPerHeadstage;
        }

        public Dictionary<int, Color> GetStimulationToolColors()
        {
            // Null when stimulationTool is null or it returns no colors. The tuple items go to
            // Color.FromArgb as alpha, red, green and blue, in that order.
            var regionColors = this.stimulationTool?.GetStimulationToolColors();
            return regionColors?.ToDictionary(entry => entry.Key, entry => Color.FromArgb(entry.Value.Item1, entry.Value.Item2, entry.Value.Item3, entry.Value.Item4));
        }

        /// <summary>
        /// sends an information about changed status and device, must be called after success or fail of connection
        /// </summary>
        /// <param name="s">the new status of the Stg</param>
        protected void SendStatusChange(StgStatusChangedEventArgs.EnStgStatus s)
        {
            // Nothing is built without subscribers. Every stimulator key in the tool settings gets
            // the same status, and the active-stimulator list is null, unlike in Stg_EvtState.
            if (this.EvtStatusChanged != null)
            {
                var statusChanges = new Dictionary<int, StgStatusChangedEventArgs.EnStgStatus>();
                // depending on the status there shouldn'd be any stimulated electrodes so there's no need to update them in the _stimulationTool
                foreach (var id in this.stimulationTool.Settings.Stimulators.Keys.ToList())
                {
                    statusChanges.Add(id, s);
                }
                // The device ID is null when stg2100 is null.
                this.EvtStatusChanged(new StgStatusChangedEventArgs(statusChanges, null, this.stg2100?.DeviceID));
            }
        }

        public ResultTuple StartAllStimulators()
        {
            // Item1 holds the IDs to download and Item2 the IDs to start. The download loop stops
            // at the first failure.
            var stimulusIDs = this.stimulationTool.GetIDsForDownloadAndStart();
            var downloadFailed = false;
            foreach (var id in stimulusIDs.Item1)
            {
                if (!this.DownloadStimulus(id).IsOK())
                {
                    downloadFailed = true;
                    break;
                }
            }

            if (!downloadFailed)
            {
                // The IDs are asked for again after the downloads, which marked stimuli downloaded
                // through SetDownloadState, so the start list comes from the updated tool state.
                var startIDs = this.stimulationTool.GetIDsForDownloadAndStart();
                // On an SCU multi-instance device the connector index from the device ID replaces
                // arrayIndex. StimulationTool_EvtCommand makes the same choice.
                this.stg2100.StartHeadstageStimulators(startIDs.Item2,
                    this.GetDeviceID().IsScuMultiInstance() ? this.GetDeviceID().GetScuMultiInstanceHeadstageConnectorIndex() : this.arrayIndex);
                return ResultTuple.CreateOkTuple();
            }

            // After a failed download nothing is started, and stimuli downloaded before the
            // failure stay marked.
            return ResultTuple.CreateFailTuple("download of stimulus data failed");
        }

        public ResultTuple StopStimulation()
        {
            // Returns OK whatever the device does.
            this.stg2100.StopAllUsed();
            return ResultTuple.CreateOkTuple();
        }

        public void HandleCloseDown()
        {
            // Unlike HandleRemove, this leaves the event subscriptions and the stg2100 reference
            // in place and reports no status.
            if (this.stg2100.IsConnected())
            {
                this.stg2100.Disconnect();
            }
        }

        public void SetStimulationToolStimulatorConnected(bool connected)
        {
            // Connected maps to Idle, not Running.
            this.stimulationTool.SetStimulatorState(connected ? Branelor.StimulationTool.StimulationTool.enState.Idle : Branelor.StimulationTool.StimulationTool.enState.Disconnected);
        }

        #endregion

        #region controll wrapper for StimulatorMEA2100

        protected void SubscribeToStgEvents(StimulatorMEA2100 stimulator)
        {
            // Attaches the device feedback handlers. Call it once per device instance, since a
            // second call would attach each handler again.
            stimulator.EvtStimulusPattern += this.Stg_EvtStimulusPattern;
            stimulator.EvtSideBand += this.Stg_EvtSideBand;
            stimulator.EvtState += this.Stg_EvtState;
            stimulator.EvtListModeIndex += this.Stg_EvtListModeIndex;
        }


        private void Stg_EvtListModeIndex(int index)
        {
            // List-mode progress from the device goes to the tool unchanged.
            this.stimulationTool.UpdateListModeCurrentPatternIndex(index);
        }

        #endregion

        #region interface wrapper for StimulationTool

        protected void SubscribeToStimulationToolEvents()
        {
            // All twelve tool events are attached here. UnsubscribeFromStimulationToolEvents
            // detaches the same twelve, and HandleRemove calls it.
            this.stimulationTool.EvtCommand += this.StimulationTool_EvtCommand;
            this.stimulationTool.EvtDownloadStimulus += this.StimulationTool_EvtDownloadStimulus;
            this.stimulationTool.EvtSelection += this.OnStimulationToolEvtSelection;
            this.stimulationTool.EvtStimulus += this.StimulationTool_EvtStimulus;
            this.stimulationTool.EvtMarkerPort += this.OnStimulationToolEvtMarkerPort;
            this.stimulationTool.EvtStartMode += this.OnStimulationToolEvtStartMode;
            this.stimulationTool.EvtTriggerPort += this.OnStimulationToolEvtTriggerPort;
            this.stimulationTool.EvtFeedbackPort += this.OnStimulationToolEvtFeedbackPort;
            this.stimulationTool.EvtSelectionGuiStateChanged += this.StimulationTool_EvtSelectionGuiStateChanged;
            this.stimulationTool.EvtStimulusSelection += this.StimulationTool_EvtStimulusSelection;
            this.stimulationTool.EvtExternalStimulationElectrode += this.StimulationTool_EvtExternalStimulationElectrode;
            this.stimulationTool.EvtListModeCommand += this.StimulationTool_EvtListModeCommand;
        }

        private void StimulationTool_EvtListModeCommand(SelectionView.ListModeCommandArgs args)
        {
            switch (args.ListModeCommand)
            {
                case SelectionView.EnListModeCommand.Activate:
                    // Activate sends the selected electrode IDs of the list-mode patterns,
                    // together with the loop flag and loop count from the command.
                    var selection = args.ListModePatterns.GetSelectedElectrodeIDs();
                    this.stg2100.DownloadListMode(selection, null, this.meaLayout, this.arrayIndex, false, args.Loop, args.LoopCount);
                    break;
                case SelectionView.EnListModeCommand.Deactivate:
                    this.stg2100.DisableListMode();
                    break;
                case SelectionView.EnListModeCommand.Restart:
                    this.stg2100.ListModeRestart();
                    break;
                // Commands other than Activate, Deactivate and Restart are ignored here.
                default:
                    break;
            }
        }

        protected virtual void StimulationTool_EvtExternalStimulationElectrode(ValueTuple<bool, int> valueTuple)
        {
        }

        /// <summary>
        /// Detaches the handlers subscribed in SubscribeToStimulationToolEvents, including
        /// EvtListModeCommand.
        /// </summary>
        private void UnsubscribeFromStimulationToolEvents()
        {
            this.stimulationTool.EvtCommand -= this.StimulationTool_EvtCommand;
            this.stimulationTool.EvtDownloadStimulus -= this.StimulationTool_EvtDownloadStimulus;
            this.stimulationTool.EvtSelection -= this.OnStimulationToolEvtSelection;
            this.stimulationTool.EvtStimulus -= this.StimulationTool_EvtStimulus;
            this.stimulationTool.EvtMarkerPort -= this.OnStimulationToolEvtMarkerPort;
            this.stimulationTool.EvtStartMode -= this.OnStimulationToolEvtStartMode;
            this.stimulationTool.EvtTriggerPort -= this.OnStimulationToolEvtTriggerPort;
            this.stimulationTool.EvtFeedbackPort -= this.OnStimulationToolEvtFeedbackPort;
            this.stimulationTool.EvtSelectionGuiStateChanged -= this.StimulationTool_EvtSelectionGuiStateChanged;
            this.stimulationTool.EvtStimulusSelection -= this.StimulationTool_EvtStimulusSelection;
            this.stimulationTool.EvtExternalStimulationElectrode -= this.StimulationTool_EvtExternalStimulationElectrode;
            this.stimulationTool.EvtListModeCommand -= this.StimulationTool_EvtListModeCommand;
        }

        #endregion

        #region methods used in the subscribe/unsubscribe methods

        protected void UnsubscribeFromStgEvents(StimulatorMEA2100 stimulator)
        {
            stimulator.EvtStimulusPattern -= this.Stg_EvtStimulusPattern;
            stimulator.EvtSideBand -= this.Stg_EvtSideBand;
            stimulator.EvtState -= this.Stg_EvtState;
        }

        private void StimulationTool_EvtSelectionGuiStateChanged(SelectionView.GuiStateChangedEventArgs obj)
        {
            this.SelectionGuiStateChanged(obj);
        }

        private void SelectionGuiStateChanged(SelectionView.GuiStateChangedEventArgs obj)
        {
            // Raised only when there are subscribers. stg2100 must be set, because its DeviceID is
            // read without a check.
            this.EvtGuiStateChanged?.Invoke(new StimGuiStateChangedEventArgs(
                                       this.stg2100.DeviceID,
                                       obj.StartStopAllDescription,
                                       obj.StartStopAllEnabled,
                                       obj.NumberOfStgsRunning,
                                       obj.NumberOfAllStgsRunning,
                                       obj.DownloadAndStart,
                                       obj.StartStgAllowed,
                                       obj.StopStgAllowed,
                                       obj.StimulusDefined));
        }

        private void StimulationTool_EvtCommand(StimulationTool.CommandEventArgs obj)
        {
            // Start and Stop go to the device with the tool's stimulus IDs. Any other command is
            // ignored.
            switch (obj.Command)
            {
                case StimulationTool.enCommand.Start:
                    this.stg2100.StartHeadstageStimulators(obj.StimulusIDs,
                        this.GetDeviceID().IsScuMultiInstance() ? this.GetDeviceID().GetScuMultiInstanceHeadstageConnectorIndex() : this.arrayIndex);
                    break;
                case StimulationTool.enCommand.Stop:
                    this.stg2100.StopHeadstageStimulators(obj.StimulusIDs,
                        this.GetDeviceID().IsScuMultiInstance() ? this.GetDeviceID().GetScuMultiInstanceHeadstageConnectorIndex() : this.arrayIndex);
                    break;
                default:
                    break;
            }
        }

        private void StimulationTool_EvtDownloadStimulus(StimulationTool.DownloadStimulusEventArgs obj)
        {
            // The ResultTuple is discarded here; only StartAllStimulators checks it.
            this.DownloadStimulus(obj.StimulusID);
        }

        /// <summary>
        /// Download all needed data for one stimulus to the device. Mark stimulus as downloaded in the _stimulationTool.
        /// </summary>
        /// <param name="stimulusId">the id of the stimulus that needs to be downloaded</param>
        /// <returns>an Info that contains the verdict of the download</returns>
        private ResultTuple DownloadStimulus(int stimulusId)
        {
            // There are three outcomes. A true first flag means the data was applied, so the
            // stimulus is marked downloaded. Two false flags still count as OK but leave it
            // unmarked. Only a false first flag with a true second flag fails, and the message
            // names the device.
            var result = this.stg2100.DownloadStimulus(stimulusId);
            if (result.Item1)
            {
                // stimulus data applied
                this.stimulationTool.SetDownloadState(stimulusId, true);
                return ResultTuple.CreateOkTuple();
            }
            else if (!result.Item2)
            {
                return ResultTuple.CreateOkTuple();
            }
            else
            {
                return ResultTuple.CreateFailTuple("Error downloading stimulus definition to " + this.stg2100.DeviceID.DeviceName + " hardware");
            }
        }

        protected virtual void OnStimulationToolEvtSelection(StimulationTool.SelectionEventArgs obj)
        {
            // Both buffers are replaced before the connection check, so they hold the latest
            // selection even while disconnected.
            this.bufferSelection = obj.Selection;
            this.bufferSuppression = obj.ArtefactSuppression;

            // Copy of deselectedElectrodeIDs used for the membership test below.
            var deselectedIDs = new List<int>();
            foreach (var deselectedID in this.deselectedElectrodeIDs)
            {
                deselectedIDs.Add(deselectedID);
            }

            var electrodeIDs = new List<int>();
            // Only electrodes whose stimulator uses DedicatedAndBlanking or Dedicated suppression are added
            // to the recording-enable list. Deselected electrodes and IDs already in the list are
            // skipped, so the list holds no duplicates. This list only grows here.
            foreach (var key in obj.ArtefactSuppression.Keys)
            {
                // For example, take suppression {0: Dedicated, 1: Blanking}, selection {0: [5, 6],
                // 1: [7]} and deselected [6]. Only stimulator 0 qualifies, giving 5 and 6; 6 is
                // skipped, so only 5 is added. Every key of the suppression map must also be a key
                // of the selection map.
                if (obj.ArtefactSuppression[key] == SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking
                || obj.ArtefactSuppression[key] == SettingsStimulator.enArtefactSuppression.Dedicated)
                {
                    foreach (var site in obj.Selection.Selection[key])
                    {
                        electrodeIDs.Add(site.ID);
                    }
                }
            }
            foreach (var electrodeID in electrodeIDs)
            {
                if (!deselectedIDs.Contains(electrodeID) && !this.enableRecordingOnStimulator2100EvtSelection.Contains(electrodeID))
                {
                    this.enableRecordingOnStimulator2100EvtSelection.Add(electrodeID);
                }
            }

            // The device is updated only when connected, while the recording list above is updated
            // either way.
            if (this.stg2100.IsConnected())
            {
                var selectionCopy = new Dictionary<int, List<int>>();
                foreach (var key in obj.Selection.Selection.Keys)
                {
                    // Stimulators with no selected electrodes are left out, so {0: [5, 6], 1: []}
                    // becomes {0: [5, 6]}. The suppression copy below still holds every
                    // stimulator.
                    if (obj.Selection.Selection[key].Count > 0)
                    {
                        selectionCopy.Add(key, new List<int>());
                        foreach (var site in obj.Selection.Selection[key])
                        {
                            selectionCopy[key].Add(site.ID);
                        }
                    }
                }
                {
                    var suppressionCopy = new Dictionary<int, StimulatorMEA2100.enArtefactSuppression>();
                    foreach (KeyValuePair<int, SettingsStimulator.enArtefactSuppression> kv in obj.ArtefactSuppression)
                    {
                        // Each stimulator starts at None, and Blanking, DedicatedAndBlanking and Dedicated
                        // overwrite it. DedicatedAndBlanking maps to the device's BlankingAndDedicated. Any other
                        // value stays None.
                        suppressionCopy.Add(kv.Key, StimulatorMEA2100.enArtefactSuppression.None);
                        switch (kv.Value)
                        {
                            case SettingsStimulator.enArtefactSuppression.Blanking:
                                suppressionCopy[kv.Key] = StimulatorMEA2100.enArtefactSuppression.Blanking;
                                break;
                            case SettingsStimulator.enArtefactSuppression.DedicatedAndBlanking:
                                suppressionCopy[kv.Key] = StimulatorMEA2100.enArtefactSuppression.BlankingAndDedicated;
                                break;
                            case SettingsStimulator.enArtefactSuppression.Dedicated:
                                suppressionCopy[kv.Key] = StimulatorMEA2100.enArtefactSuppression.Dedicated;
                                break;
                            default:
                                break;
                        }
                    }

                    // No-blanking is requested only when the environment is in test mode and the
                    // view model's checkbox is checked. obj.AllElectrodes passes through
                    // unchanged.
                    this.stg2100.UpdateElectrodeConfiguration(selectionCopy,
                                                              suppressionCopy,
                                                              this.meaLayout,
                                                              this.arrayIndex,
                                                              this.GlobalEnvironment.TestMode && this.stimulatorViewModel.CheckBoxNoBlankingChecked,
                                                              obj.AllElectrodes);
                }
            }
        }

        private void StimulationTool_EvtStimulus(SettingsStimulator.StimulusEventArgs obj)
        {
            // Tool data points are rebuilt as device data points with the same time and value. The
            // tool's Marker signal becomes the device's SyncSignal, and Blank becomes
            // BlankingMarker.
            var stimulusSignal = new List<StimulatorMEA2100.DataPoint>();
            var blankingSignal = new List<StimulatorMEA2100.DataPoint>();
            var triggerSignal = new List<StimulatorMEA2100.DataPoint>();

            foreach (DataPoint dp in obj.StgSignals.Stimulus)
            {
                stimulusSignal.Add(new StimulatorMEA2100.DataPoint(dp.Time, dp.Value));
            }

            foreach (DataPoint dp in obj.StgSignals.Blank)
            {
                blankingSignal.Add(new StimulatorMEA2100.DataPoint(dp.Time, dp.Value));
            }

            foreach (DataPoint dp in obj.StgSignals.Marker)
            {
                triggerSignal.Add(new StimulatorMEA2100.DataPoint(dp.Time, dp.Value));
            }

            var stimulusDef = new StimulatorMEA2100.StimulusDefinition
            {
                StimulusID = obj.StimulusID,
                StimulusPattern = stimulusSignal,
                BlankingMarker = blankingSignal,
                SyncSignal = triggerSignal,
                LoopStimulus = obj.StgSignals.Loop
            };

            // Only Current and Voltage set StgMode. Any other output mode leaves it at the
            // definition's default.
            switch (obj.OutputMode)
            {
                case enOutputMode.Current:
                    stimulusDef.StgMode = enStgMode.Current;
                    break;
                case enOutputMode.Voltage:
                    stimulusDef.StgMode = enStgMode.Voltage;
                    break;
                default:
                    break;
            }

            this.stg2100.SetStimulus(stimulusDef);
        }

        protected void OnStimulationToolEvtMarkerPort(SettingsStimulator.MarkerPortEventArgs obj)
        {
            // The map is built only with subscribers and a connected device. Each selectable
            // marker port starts at -1, and a stimulator with MarkerPortID >= 0 writes its
            // StimulusID there, so the last stimulator on a port wins. For example, stimulator 1
            // on port 2 and stimulator 2 with port -1, both offering ports {0, 1, 2}, give {0: -1,
            // 1: -1, 2: 1}.
            if (this.EvtDigOutBitSelection != null)
            {
                if (this.stg2100.IsConnected())
                {
                    Dictionary<int, int> digitalOutDic = new Dictionary<int, int>();
                    foreach (SettingsStimulator stimulatorSettings in this.stimulationTool.Settings.Stimulators.Values)
                    {
                        foreach (int markerPortID in stimulatorSettings.SelectableMarkerPortIDs)
                        {
                            if (!digitalOutDic.ContainsKey(markerPortID))
                            {
                                digitalOutDic.Add(markerPortID, -1);
                            }

                            if (stimulatorSettings.MarkerPortID >= 0)
                            {
                                digitalOutDic[stimulatorSettings.MarkerPortID] = stimulatorSettings.StimulusID;
                            }
                        }
                    }

                    this.EvtDigOutBitSelection(new DigOutBitSelectionEventArgs(digitalOutDic));
                }
            }
        }

        protected void OnStimulationToolEvtStartMode(SettingsStimulator.StartModeEventArgs obj)
        {
            if (this.stg2100.IsConnected())
            {
                // Both ports are read from the tool settings for this stimulus ID, which must
                // exist there. The translation uses only the port that matches the start mode.
                int triggerPort = this.stimulationTool.Settings.Stimulators[obj.StimulusID].TriggerPortID;
                int feedbackPort = this.stimulationTool.Settings.Stimulators[obj.StimulusID].FeedbackPortID;
                var stimStartMode = this.TranslateStimToolStartModeToStgStartMode(obj.StartMode, triggerPort, feedbackPort);
                var retrigger = TranslateStimToolRetriggerToStgRetrigger(obj.RetriggerAction);
                // The device takes a list of stimulus IDs, and here that list holds just this one
                // stimulus.
                this.stg2100.SetStartMode(new List<int> { obj.StimulusID }, stimStartMode, retrigger);
            }
        }

        protected StimulatorMEA2100.enStartMode TranslateStimToolStartModeToStgStartMode(SettingsStimulator.enStartMode stimStartMode, int triggerPort, int feedbackPort)
        {
            // Software is the result for any start mode that no case below handles.
            StimulatorMEA2100.enStartMode stgStartMode = StimulatorMEA2100.enStartMode.Software;
            switch (stimStartMode)
            {
                case SettingsStimulator.enStartMode.Manual:
                    stgStartMode = StimulatorMEA2100.enStartMode.Software;
                    break;
                case SettingsStimulator.enStartMode.DacqStart:
                    // Data-acquisition start maps to OnDacqStart, and Manual maps to Software
                    // above.
                    stgStartMode = StimulatorMEA2100.enStartMode.OnDacqStart;
                    break;
                case SettingsStimulator.enStartMode.DigitalInput:
                    // The tool's trigger port ID is shifted by 16 before the lookup, so a port of
                    // -16 maps to DigitalIn0, -1 to DigitalIn15 and 0 to DigitalIn16. Any sum
                    // outside 0 to 31 falls back to DigitalIn0.
                    int triggerID = triggerPort + 16;
                    switch (triggerID)
                    {
                        case 0:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn0;
                            break;
                        case 1:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn1;
                            break;
                        case 2:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn2;
                            break;
                        case 3:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn3;
                            break;
                        case 4:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn4;
                            break;
                        case 5:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn5;
                            break;
                        case 6:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn6;
                            break;
                        case 7:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn7;
                            break;
                        case 8:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn8;
                            break;
                        case 9:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn9;
                            break;
                        case 10:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn10;
                            break;
                        case 11:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn11;
                            break;
                        case 12:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn12;
                            break;
                        case 13:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn13;
                            break;
                        case 14:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn14;
                            break;
                        case 15:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn15;
                            break;
                        case 16:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn16;
                            break;
                        case 17:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn17;
                            break;
                        case 18:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn18;
                            break;
                        case 19:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn19;
                            break;
                        case 20:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn20;
                            break;
                        case 21:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn21;
                            break;
                        case 22:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn22;
                            break;
                        case 23:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn23;
                            break;
                        case 24:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn24;
                            break;
                        case 25:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn25;
                            break;
                        case 26:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn26;
                            break;
                        case 27:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn27;
                            break;
                        case 28:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn28;
                            break;
                        case 29:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn29;
                            break;
                        case 30:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn30;
                            break;
                        case 31:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn31;
                            break;
                        default:
                            stgStartMode = StimulatorMEA2100.enStartMode.DigitalIn0;
                            break;
                    }

                    break;
                case SettingsStimulator.enStartMode.Feedback:
                    // Feedback ports are used unshifted: 0 to 7 map to the eight feedback modes,
                    // and any other value falls back to Feedback0.
                    switch (feedbackPort)
                    {
                        case 0:
                            stgStartMode = StimulatorMEA2100.enStartMode.Feedback0;
                            break;
                        case 1:
                            stgStartMode = StimulatorMEA2100.enStartMode.Feedback1;
                            break;
                        case 2:
                            stgStartMode = StimulatorMEA2100.enStartMode.Feedback2;
                            break;
                        case 3:
                            stgStartMode = StimulatorMEA2100.enStartMode.Feedback3;
                            break;
                        case 4:
                            stgStartMode = StimulatorMEA2100.enStartMode.Feedback4;
                            break;
                        case 5:
                            stgStartMode = StimulatorMEA2100.enStartMode.Feedback5;
                            break;
                        case 6:
                            stgStartMode = StimulatorMEA2100.enStartMode.Feedback6;
                            break;
                        case 7:
                            stgStartMode = StimulatorMEA2100.enStartMode.Feedback7;
                            break;
                        default:
                            stgStartMode = StimulatorMEA2100.enStartMode.Feedback0;
                            break;
                    }

                    break;
            }

            return stgStartMode;
        }

        protected static StimulatorMEA2100.EnRetriggerAction TranslateStimToolRetriggerToStgRetrigger(SettingsStimulator.enRetriggerAction retriggerAction)
        {
            // Ignore is the fallback for any value not listed. The four listed actions map by
            // name.
            StimulatorMEA2100.EnRetriggerAction enRetrigger = StimulatorMEA2100.EnRetriggerAction.Ignore;
            switch (retriggerAction)
            {
                case SettingsStimulator.enRetriggerAction.Stop:
                    enRetrigger = StimulatorMEA2100.EnRetriggerAction.Stop;
                    break;
                case SettingsStimulator.enRetriggerAction.Restart:
                    enRetrigger = StimulatorMEA2100.EnRetriggerAction.Restart;
                    break;
                case SettingsStimulator.enRetriggerAction.Gate:
                    enRetrigger = StimulatorMEA2100.EnRetriggerAction.Gate;
                    break;
                case SettingsStimulator.enRetriggerAction.Ignore:
                    enRetrigger = StimulatorMEA2100.EnRetriggerAction.Ignore;
                    break;
                default:
                    break;
            }

            return enRetrigger;
        }

        protected void OnStimulationToolEvtTriggerPort(SettingsStimulator.TriggerPortEventArgs obj)
        {
            // A trigger-port change is applied only when the stimulus is in DigitalInput start
            // mode. It is then replayed as a start-mode change with the stored retrigger action,
            // so OnStimulationToolEvtStartMode reads the new port from the settings and translates
            // it.
            SettingsStimulator.enStartMode startMode = this.stimulationTool.Settings.Stimulators[obj.StimulusID].StartMode;
            var uponTriggerStartMode = SettingsStimulator.enStartMode.DigitalInput;

            if (startMode == uponTriggerStartMode)
            {
                SettingsStimulator.enRetriggerAction retrigger = this.stimulationTool.Settings.Stimulators[obj.StimulusID].RetriggerAction;
                this.OnStimulationToolEvtStartMode(new SettingsStimulator.StartModeEventArgs(obj.StimulusID, uponTriggerStartMode, retrigger));
            }
        }

        protected void OnStimulationToolEvtFeedbackPort(SettingsStimulator.FeedbackPortEventArgs obj)
        {
            SettingsStimulator.enStartMode startMode = this.stimulationTool.Settings.Stimulators[obj.StimulusID].StartMode;
            var feedbackStartMode = SettingsStimulator.enStartMode.Feedback;

            // A feedback-port change matters only in Feedback start mode.
            if (startMode == feedbackStartMode)
            {
                // Replays the start mode so the new feedback port is read and translated.
                SettingsStimulator.enRetriggerAction retrigger = this.stimulationTool.Settings.Stimulators[obj.StimulusID].RetriggerAction;
                this.OnStimulationToolEvtStartMode(new SettingsStimulator.StartModeEventArgs(obj.StimulusID, feedbackStartMode, retrigger));
            }
        }

        #endregion

        #region StimulationTool event responses

        private void Stg_EvtStimulusPattern(StimulatorMEA2100.StimulusPatternEventArgs obj)
        {
            // Device points are rebuilt as tool DataPoints and stored in the tool under the
            // stimulus ID.
            var unrolledStimulation = new List<DataPoint>();
            foreach (var point in obj.UnrolledStimulusPattern)
            {
                unrolledStimulation.Add(new DataPoint(point.Time, point.Value));
            }

            this.stimulationTool.SetUnrolledStimulus(obj.StimulusID, unrolledStimulation);
        }

        private void Stg_EvtSideBand(StimulatorMEA2100.SideBandEventArgs obj)
        {
            var unrolledMarker = new List<DataPoint>();
            foreach (var point in obj.UnrolledSideBand)
            {
                // Each sideband value is split into bits and only the sync-channel bit is kept, so
                // the marker is a 0/1 trace: a value with that bit set gives 1, and any other
                // value gives 0.
                BitArray bitArray = new BitArray(BitConverter.GetBytes(point.Value));
                int value = System.Convert.ToInt32(bitArray.Get(StimulatorMEA2100.SideBandBitForSyncChannel));
                unrolledMarker.Add(new DataPoint(point.Time, value));
            }

            this.stimulationTool.SetUnrolledMarker(obj.StimulusID, unrolledMarker);
        }

        private void Stg_EvtState(StimulatorMEA2100.StateEventArgs obj)
        {
            var statusChanges = new Dictionary<int, StgStatusChangedEventArgs.EnStgStatus>();
            var statusChangesStg = new Dictionary<int, StimulationTool.enState>();
            foreach (var state in obj.States.Values)
            {
                // Only the Stimulate task state is read. Running and Idle are reported;
                // other states leave that stimulator out of both maps.
                switch (state.TaskStates[StimulatorMEA2100.enTask.Stimulate])
                {
                    case StimulatorMEA2100.enState.Running:
                        statusChanges.Add(state.StimulusID, StgStatusChangedEventArgs.EnStgStatus.Running);
                        statusChangesStg.Add(state.StimulusID, StimulationTool.enState.Running);
                        break;
                    case StimulatorMEA2100.enState.Idle:
                        statusChanges.Add(state.StimulusID, StgStatusChangedEventArgs.EnStgStatus.Idle);
                        statusChangesStg.Add(state.StimulusID, StimulationTool.enState.Idle);
                        break;
                    default:
                        break;
                }
            }

            // The tool is updated before subscribers are told. Each stimulus ID must appear once,
            // because Dictionary.Add throws on a repeated key.
            this.stimulationTool.SetStimulatorState(statusChangesStg);
            // Unlike SendStatusChange, this passes the device's active-stimulator IDs and only the
            // stimulators reported Running or Idle.
            this.EvtStatusChanged?.Invoke(new StgStatusChangedEventArgs(statusChanges, obj.ActiveStimulatorIDs, this.stg2100?.DeviceID));
        }

        #endregion

        #region StgSidebandDigitalEventProcessor

        #region Protected methods

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Starting processing starts the sideband detector. Stop, suspend and resume below do
            // nothing and report OK.
            this.stgSidebandEventTool.Start();

            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            return ResultTuple.CreateOkTuple();
        }

        protected override void DoContinuousWork(DataEventArgs dataArgs)
        {
            // Returns without work when no in-port stream is connected or acquisition was
            // canceled.
            var windowInfoStream = this.GetInPortStreamSettings();

            // Check if someone disposed the instance
            if (windowInfoStream == null)
            {
                return;
            }

            if (this.IsDataAcquisitionCanceled)
            {
                return;
            }

            // First data event
            var dataPacketEventArgs = (DataPacketEventArgs)dataArgs;
            var dataOutPort = this.Ports.GetDataOutPort(EnStreamType.Event);
            // SendEvtFirstData is issued on every call, before the work, with the packet's end
            // time.
            dataOutPort.SendEvtFirstData(new ProgressEventArgs(dataPacketEventArgs.DataPacket.To, this.eventStreamSettings.StreamID));

            // Work
            var eventPacket = new RawDataPacket<uint>(
                dataPacketEventArgs.DataPacket.From, dataPacketEventArgs.DataPacket.To, new Dictionary<int, DataChunk<uint>>());
            // The detector takes uint samples, so each int chunk is copied into a new uint chunk
            // under the same key, with the same ID, timestamp and Last flag. The packet keeps the
            // From and To of the input.
            foreach (var kv in dataPacketEventArgs.DataPacket.Data)
            {
                DataChunk<int> value = kv.Value;
                var dataChunk = new DataChunk<uint>(value.ID, value.TimeStamp, value.Last, Array.ConvertAll(value.Data, x => (uint)x));
                eventPacket.Data.Add(kv.Key, dataChunk);
            }

            // Detections leave through EvtDetect, and progress is reported afterwards with the
            // same end time.
            this.stgSidebandEventTool.Work(eventPacket);

            // Provide
            dataOutPort.SendEvtProgress(new ProgressEventArgs(dataPacketEventArgs.DataPacket.To, this.eventStreamSettings.StreamID));
        }
        #endregion

        #region Public methods

        public override void HandleInPortStreamSettingsChanged(
            StreamSettingsChangedEventArgs streamSettingsChangedEventArgs,
            EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort,
            bool isFromDeserialize,
            DeviceID deviceID)
        {
            // Selects the "SCU Stim" label prefix when the instance is an ME2100ScuStimulator.
            var isScuStimulator = this is ME2100ScuStimulator;
            switch (changedAction)
            {
                // Headstage changes refresh the channel state map, while data-processing changes
                // refresh the copied info stream instead. Both then update the out port, rebuild
                // the detector definitions and rebuild the out-stream info, in that order, because
                // MakeInfoFromDigitalEventTool reads the definitions just built.
                case EnStreamSettingsChangedAction.HeadstageAdded:
                case EnStreamSettingsChangedAction.HeadstagePropertiesChanged:
                    this.SetChannelStateMapFromInPortStreamSettings(streamSettingsChangedEventArgs);
                    this.SetOutPortStreamSettings(streamSettingsChangedEventArgs);
                    SetupDigitalEventTool(this.stgSidebandEventTool, streamSettingsChangedEventArgs.StreamSettings.MeaLayout, (InfoStreamAnalog)streamSettingsChangedEventArgs.StreamSettings.InfoStream, isScuStimulator);
                    this.MakeInfoFromDigitalEventTool();
                    break;
                case EnStreamSettingsChangedAction.HeadstageRemoved:
                    var outPort = this.Ports.GetDataOutPort(EnStreamType.Event);
                    // Removal clears the out port's map and layout but leaves the detector
                    // definitions and event info as they were.
                    outPort.OutPortStreamSettings.ChannelStateMap = null;
                    outPort.OutPortStreamSettings.MeaLayout = null;
                    break;
                case EnStreamSettingsChangedAction.DataProcessingAdded:
                case EnStreamSettingsChangedAction.DataProcessingRemoved:
                    this.SetInfoStreamFromInPortStreamSettings(streamSettingsChangedEventArgs);
                    this.SetOutPortStreamSettings(streamSettingsChangedEventArgs);
                    SetupDigitalEventTool(this.stgSidebandEventTool, streamSettingsChangedEventArgs.StreamSettings.MeaLayout, (InfoStreamAnalog)streamSettingsChangedEventArgs.StreamSettings.InfoStream, isScuStimulator);
                    this.MakeInfoFromDigitalEventTool();
                    break;
            }

            // Set true for every action, including any that no case handles.
            notifyOutPort = true;
        }

        #endregion

        #region Private methods

        private void SetInfoStreamFromInPortStreamSettings(StreamSettingsChangedEventArgs args)
        {
            // Copies the unit handler, the selected array index and a copy of the info stream from
            // the changed settings into the first in-port stream settings.
            var inPortSettings = this.GetInPortStreamSettings();
            ((SampledDataStreamSettings)inPortSettings).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            inPortSettings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            inPortSettings.InfoStream = args.StreamSettings.InfoStream.Copy();
        }

        private void SetChannelStateMapFromInPortStreamSettings(StreamSettingsChangedEventArgs args)
        {
            StreamSettings ssd = this.GetInPortStreamSettings();
            var selectedStreamMap = args.StreamSettings.ChannelStateMap;
            // A null incoming map clears ours. Otherwise a copy is made when none exists yet, and
            // then it is regenerated with the incoming selection.
            if (selectedStreamMap == null)
            {
                ssd.ChannelStateMap = null;
            }
            else
            {
                if (ssd.ChannelStateMap == null)
                {
                    ssd.ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                }

                ssd.ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
            }
        }

        private void SetOutPortStreamSettings(StreamSettingsChangedEventArgs args)
        {
            var dataOutPort = this.Ports.GetDataOutPort(EnStreamType.Event);
            // The map is copied, or set to null when the incoming map is null. The layout and
            // selected array index come from the incoming settings, which must be
            // SampledDataStreamSettings.
            dataOutPort.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();

            dataOutPort.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;

            var myArgs = args.StreamSettings as SampledDataStreamSettings;
            dataOutPort.OutPortStreamSettings.SelectedArrayIndex = myArgs.SelectedArrayIndex;
        }

        protected virtual void MakeInfoFromDigitalEventTool()
        {
            // Rebuilds the out-stream info from scratch. The entities are cleared, the stream
            // identifiers are set with the in-port stream as source, and then one InfoEvent is
            // added per detector definition.
            var inPortStreamSettings = this.GetInPortStreamSettings() as SampledDataStreamSettings;

            var info = ((InfoStreamEvent)this.eventStreamSettings.InfoStream).Entities;
            info.Clear();
            this.SetInfoStreamLabel(this.eventStreamSettings);
            this.eventStreamSettings.InfoStream.Stream = this.eventStreamSettings.StreamID.Guid;
            this.eventStreamSettings.InfoStream.SourceStream = inPortStreamSettings.StreamID.Guid;
            this.eventStreamSettings.InfoStream.StreamType = enStreamType.Event;
            ((InfoStreamEvent)this.eventStreamSettings.InfoStream).DataSubType = enEventSubType.STG;

            var eventDefinitions = this.stgSidebandEventTool.Settings.GetEventDefinitions();
            foreach (var eventDefinition in eventDefinitions.Values)
            {
                // The source channel is found by matching the definition's DigitalChannelID. If
                // none matches, the new empty InfoChannel is used as is.
                var samplingChannel = new InfoChannel();
                foreach (var channel in ((InfoStreamAnalog)inPortStreamSettings.InfoStream).Entities.GetItems().Values)
                {
                    if (channel.ID == eventDefinition.DigitalChannelID)
                    {
                        samplingChannel.Copy(channel);
                        break;
                    }
                }

                var eventItem = new InfoEvent();
                eventItem.ID = eventDefinition.EventID;
                eventItem.Label = eventDefinition.Label;
                eventItem.SourceChannels[samplingChannel.ID] = samplingChannel;
                eventItem.GroupID = samplingChannel.GroupID;
                // UInt matches the uint samples DoContinuousWork hands to the detector.
                eventItem.RawDataType = enRawDataType.UInt;
                
                ((InfoStreamEvent)this.eventStreamSettings.InfoStream).Entities.Add(eventItem);
            }
        }

        /// <summary>
        /// Helper method to get the Data Stream that is connected on the In port of the stimulator
        /// </summary>
        /// <returns>
        /// Stream Settings of the stream that is connected on the in port
        /// </returns>
        protected virtual StreamSettings GetInPortStreamSettings()
        {
            // Only the first sideband-stimulus stream on the DigitalAux4Mc in port is used. Null
            // is returned when none is connected, which DoContinuousWork checks.
            var dataInPort = this.Ports.GetDataInPort(EnStreamType.DigitalAux4Mc, EnStreamSpecificType.SidebandStimulus);
            if (dataInPort.InPortStreamSettings.Count > 0)
            {
                return dataInPort.InPortStreamSettings[0];
            }

            return null;
        }

        #endregion

        #endregion

        protected void OnEvtListModeActivated(bool obj)
        {
            // Lets derived classes raise EvtListModeActivated, and does so only when it has
            // subscribers.
            this.EvtListModeActivated?.Invoke(obj);
        }
    }
}

/*
 * Generates event and trigger timestamps on a single event output port, using the time ranges of
 * raw electrode data packets from one input port as its clock. The settings choose periodic timing
 * (a start wait, an interval and an optional repeat count), a list of fixed times, or manual
 * triggers set through the ManualTrigger state. A view model drives the UI and raises mode and
 * label changes, which rebuild the output port's event descriptions and notify downstream; loading
 * settings from XML rebuilds them the same way. Starting or resuming processing resets the timing
 * state. DoContinuousWork then emits events in each packet whose time span covers a trigger, and
 * reports progress at the packet's end.
 */
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using LorreNia.SybeVik;
using LorreNia.Properties;
using LorreNia.VeltaLor;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;


[BranelorExtensionMetadata(UniqueName = "TriggerGenerator",
                       Description = "Generate trigger events from timer or manual input",
                       DisplayName = "Trigger Generator",
                       DeviceCategory = "None",
                       PaletteCategory = "General",
                       Guid = "F4AE138D-5AA8-470D-836B-1F9B6D6385F7",
                       VersionMajor = 1,
                       VersionMinor = 0,
                       VersionPatchLevel = 0,
                       VersionBuild = "0",
                       ReleaseTag = "Public",
                       StatusTag = "Standard",
                       Cardinality = "Multiple",
                       BundleName = "LorreNia",
                       Author = "Example Instruments GmbH",
                       Copyright = "(c) 2015 Example Instruments GmbH. All rights reserved.",
                       Url = "http://www.instruments.example",
                       IconImagePath = "Resources/TriggerGeneratorIcon.png")]
internal partial class TriggerGeneratorInstrument : DataProcessingInstrument
{

    #region Private fields

    /// <summary>
    /// View model shared with the UI as its data context; it raises mode and label change events
    /// and applies trigger event times.
    /// </summary>
    private readonly TriggerGeneratorViewModel triggerGeneratorViewModel;

    /// <summary>
    /// Settings of the event output port, kept so its info stream, progress flag and label can
    /// still be updated after the port is added.
    /// </summary>
    private readonly StreamSettings outPortStreamSettings;

    /// <summary>
    /// Time of the next periodic trigger in the resume timestamp's units; packet times are compared
    /// against it divided by 1000. It stays -1 until processing resumes.
    /// </summary>
    private long elapsedTime;

    /// <summary>
    /// One-based number of the next periodic trigger, checked against the repeat count in Ntimes
    /// mode and reset to 1 on resume.
    /// </summary>
    private long trigNum;

    /// <summary>
    /// Trigger times for list mode, rebuilt on each resume from TriggerEventTimes with -1 entries
    /// removed, duplicates dropped and the rest sorted ascending.
    /// </summary>
    private List<long> triggerTimeList;

    /// <summary>
    /// Manual trigger state; DoContinuousWork takes a snapshot for each packet and resets it when
    /// set, so one pending trigger yields at most one event.
    /// </summary>
    private LockedState manualTrigger;


    #endregion

    #region Public properties

    public TimerTriggerSettings TimerTriggerSettings
    {
        // Typed view of the base Settings; the cast throws InvalidCastException if Settings holds
        // another type, so Settings must always be given a TimerTriggerSettings.
        get => (TimerTriggerSettings)Settings;

        set => Settings = value;
    }

    public LockedState ManualTrigger
    {
        get { return this.manualTrigger; }
        set { this.manualTrigger = value; }
    }


    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public TriggerGeneratorInstrument() : base()
    {
        // Settings is assigned first because the view model is given this instance and the switch
        // below reads TimerTriggerSettings.
        Settings = new TimerTriggerSettings();

        triggerGeneratorViewModel = new TriggerGeneratorViewModel(this);
        triggerGeneratorViewModel.TimerTriggerModeChanged += ViewModel_TimerTriggerModeChanged;
        triggerGeneratorViewModel.ManualLabelChanged += ViewModel_ManualLabelChanged;

        // Input port for raw electrode data; only the time ranges of its packets are used, as the
        // clock for trigger generation.
        StreamSettings trackingStreamSettings = new SampledDataStreamSettings(EnStreamType.Electrode, EnStreamSpecificType.ElectrodeRaw, OutputData.OutputPortName1, false);
        AddDataInPort(trackingStreamSettings);

        // Event output port; its InfoStream must be an InfoStreamEvent, because each later update
        // of its entities casts it to that type.
        outPortStreamSettings = new StreamSettings(EnStreamType.Event, EnStreamSpecificType.Any, OutputData.OutputPortName2, true);
        outPortStreamSettings.InfoStream = new InfoStreamEvent();
        // The do-while(false) block runs once; it sets the output info stream's subtype and event
        // entities for the default mode before the port is added.
        do
        {
            outPortStreamSettings.DoesNotSendProgress = true;
            ManualTrigger = new LockedState();
            InfoStreamEvent streamRoot = (InfoStreamEvent)outPortStreamSettings.InfoStream;
            // Periodic and list modes describe their events as Timer events and manual mode as
            // UserDefined; the mode-change handler and settings loading repeat this mapping.
            switch (TimerTriggerSettings.TimerTriggerMode)
            {
                case EnTimerTriggerMode.Periodic:
                    streamRoot.DataSubType = enEventSubType.Timer;
                    break;
                case EnTimerTriggerMode.List:
                    streamRoot.DataSubType = enEventSubType.Timer;
                    break;
                case EnTimerTriggerMode.Manual:
                    streamRoot.DataSubType = enEventSubType.UserDefined;
                    break;
            }
            AddCapabilitiesToInfo(TimerTriggerSettings.TimerTriggerMode, streamRoot); // add user capabilities to info stream
        } while (false);
        AddDataOutPort(outPortStreamSettings);

        // -1 marks that no trigger time has been computed yet; DoResumeDataProcessing sets the
        // real start time.
        elapsedTime = -1;
    }

    /// <summary>
    /// Rebuilds each output port's entities as the base entity plus one per manual event item, so
    /// changed manual labels reach downstream, then sends StreamSettingsChanged so connected
    /// instruments re-read the info.
    /// </summary>
    private void ViewModel_ManualLabelChanged(int e)
    {
        foreach (DataOutPort dataOutPort in Ports.GetDataOutPorts())
        {
            InfoStreamEvent streamRoot = (InfoStreamEvent)dataOutPort.OutPortStreamSettings.InfoStream;
            streamRoot.Entities.Clear();
            OutPortStreamSettings_AddCapabilities(streamRoot);

            StreamSettingsChangedEventArgs evt = new StreamSettingsChangedEventArgs(
            dataOutPort.OutPortStreamSettings, dataOutPort,
                EnStreamSettingsChangedAction.StreamSettingsChanged);
            evt.SourcePort.SendEvtStreamSettingsChanged(evt);
        }
    }

    /// <summary>
    /// Applies a new trigger mode to each output port: it clears the entities, sets the subtype for
    /// the mode, adds the entities that mode produces and notifies downstream with
    /// StreamSettingsChanged.
    /// </summary>
    private void ViewModel_TimerTriggerModeChanged(EnTimerTriggerMode e)
    {
        foreach (DataOutPort dataOutPort in Ports.GetDataOutPorts())
        {
            InfoStreamEvent streamRoot = (InfoStreamEvent)dataOutPort.OutPortStreamSettings.InfoStream;
            streamRoot.Entities.Clear();
            switch (e)
            {
                case EnTimerTriggerMode.Periodic:
                    streamRoot.DataSubType = enEventSubType.Timer;
                    break;
                case EnTimerTriggerMode.List:
                    streamRoot.DataSubType = enEventSubType.Timer;
                    break;
                case EnTimerTriggerMode.Manual:
                    streamRoot.DataSubType = enEventSubType.UserDefined;
                    break;
            }
            AddCapabilitiesToInfo(e, streamRoot); // add user capabilities to info stream

            StreamSettingsChangedEventArgs evt = new StreamSettingsChangedEventArgs(
            dataOutPort.OutPortStreamSettings, dataOutPort,
                EnStreamSettingsChangedAction.StreamSettingsChanged);
            evt.SourcePort.SendEvtStreamSettingsChanged(evt);
        }
    }

    /// <summary>
    /// Adds the user capabilities to InfoStreamEvent depending on Timer trigger mode
    /// </summary>
    /// <param name="tmode"></param>
    /// <param name="streamInfo"></param>
    private void AddCapabilitiesToInfo(EnTimerTriggerMode tmode, InfoStreamEvent streamInfo)
    {
        // Periodic and list modes add a single entity with ID 0, labelled with the user name plus
        // EventName; manual mode adds that entity plus one per manual event item. A mode outside
        // these three adds nothing.
        InfoEvent eventInfo;
        switch (tmode)
        {
            case EnTimerTriggerMode.Periodic:
                eventInfo = new InfoEvent();
                eventInfo.ID = 0;
                eventInfo.Label = Settings.UserDefinedName + EventName;
                eventInfo.GroupID = 0;
                eventInfo.RawDataType = enRawDataType.Int;
                streamInfo.Entities.Add(eventInfo);
                break;
            case EnTimerTriggerMode.List:
                eventInfo = new InfoEvent();
                eventInfo.ID = 0;
                eventInfo.Label = Settings.UserDefinedName + EventName;
                eventInfo.GroupID = 0;
                eventInfo.RawDataType = enRawDataType.Int;
                streamInfo.Entities.Add(eventInfo);
                break;
            case EnTimerTriggerMode.Manual:
                OutPortStreamSettings_AddCapabilities(streamInfo);
                break;
        }
    }

    /// <summary>
    /// Adds entity 0, then ManualEventCount copies of it with IDs counting up from 1 and labels
    /// taken from ManualEventItems; a count of 2 yields IDs 0, 1 and 2. ManualEventItems must hold
    /// at least ManualEventCount items, or the indexing throws.
    /// </summary>
    private void OutPortStreamSettings_AddCapabilities(InfoStreamEvent s)
    {
        InfoEvent eventInfoSingle = new InfoEvent
        {
            ID = 0,
            Label = Settings.UserDefinedName + EventName,
            GroupID = 0,
            RawDataType = enRawDataType.Int
        };

        s.Entities.Add(eventInfoSingle);
        for (int i = 0; i < TimerTriggerSettings.ManualEventCount; i++)
        {
            InfoEvent eventInfo = new InfoEvent();

            // Copy brings over the group and raw data type from entity 0; the ID and label are
            // then overwritten.
            eventInfo.Copy(eventInfoSingle);
            eventInfo.ID = i + 1;
            eventInfo.Label = TimerTriggerSettings.ManualEventItems[i].Label;

            s.Entities.Add(eventInfo);
        }
    }

    #endregion

    #region Overridden methods

    #region DataProcessingInstrument

    public override string GetInstrumentXmlString()
    {
        triggerGeneratorViewModel.ApplyTriggerEventTimes(true);
        

        return string.Empty;
    }

    /// <summary>
    /// Set the components settings from an xml string.
    /// </summary>
    /// <param name="xmlSettingsNodeString">Settings xml node string.</param>
    /// <param name="pathToConfigFiles">Path to the configuration files.</param>
    /// <param name="pathToCustomLayouts">Path to the custom layouts.</param>
    /// <returns>Result tuple of the de/serialization process.</returns>
    public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
    {
        TimerTriggerSettings deserializedSettings;

        // Deserialize the plugin settings.
        ResultTuple resultDeserialize = TimerTriggerSettings.LoadFromXml(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out deserializedSettings);
        TimerTriggerSettings = deserializedSettings;

        // Settings whose Version is below 2 get their manual event items created here, because
        // building the manual-mode entities below reads ManualEventItems.
        if (Settings.Version < 2)
        {
            this.TimerTriggerSettings.CreateManualEventItems();
        }
        // The output info stream is rebuilt from the loaded settings in the same way as in the
        // constructor, so the advertised events match the loaded mode.
        InfoStreamEvent s = (InfoStreamEvent)outPortStreamSettings.InfoStream;

        s.Entities.Clear();
        switch (TimerTriggerSettings.TimerTriggerMode)
        {
            case EnTimerTriggerMode.Periodic:
                s.DataSubType = enEventSubType.Timer;
                break;
            case EnTimerTriggerMode.List:
                s.DataSubType = enEventSubType.Timer;
                break;
            case EnTimerTriggerMode.Manual:
                s.DataSubType = enEventSubType.UserDefined;
                break;
        }
        AddCapabilitiesToInfo(TimerTriggerSettings.TimerTriggerMode, s); // add user capabilities to info stream

        // The loaded user name goes to both the base instrument and the view model; the view model
        // is null-checked before it receives the settings.
        base.UserDefinedInstrumentName = TimerTriggerSettings.UserDefinedName;
        
        if (this.triggerGeneratorViewModel != null)
        {
            this.triggerGeneratorViewModel.UserDefinedInstrumentName = TimerTriggerSettings.UserDefinedName;
            triggerGeneratorViewModel.LoadSettings(TimerTriggerSettings);
        }

        return resultDeserialize;
    }

    /// <summary>
    /// Load component specific UI.
    /// </summary>
    /// <returns>FrameworkElement GUI object.</returns>
    protected override FrameworkElement LoadUI()
    {
        // The view model becomes the UI's data context, and the controls stay enabled until
        // processing starts.
        TimerTriggerUI ui = new TimerTriggerUI();
        ui.DataContext = this.triggerGeneratorViewModel;

        this.triggerGeneratorViewModel.EnableControls = true;
        return ui;
    }

    /// <summary>
    /// With no input stream connected, start does nothing and still returns OK. Otherwise the UI
    /// controls are disabled asynchronously on the UI thread, and the timing state is reset as for
    /// a resume at time 0, so the first periodic trigger falls at WaitTime.
    /// </summary>
    protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
    {
        StreamSettings ts = GetSampledDataStreamSettings();

        do
        {
            if (ts == null)
                break;
            UI.Dispatcher.BeginInvoke(new Action(UpdateUIControls_Start));
            DoResumeDataProcessing(0U);
        } while (false);

        return ResultTuple.CreateOkTuple();
    }

    /// <summary>
    /// Controls are re-enabled only when the stop was not caused by the recording finishing; with
    /// no input stream nothing happens.
    /// </summary>
    protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished) {
        StreamSettings ts = GetSampledDataStreamSettings();
        do {
            if (ts == null) {
                break;
            }
            else if (fromRecordingFinished == false) {
                UI.Dispatcher.BeginInvoke(new Action(UpdateUIControls_Stop));
            }
        } while (false);
        return ResultTuple.CreateOkTuple();
    }

    protected override ResultTuple DoSuspendDataProcessing()
    {
        return ResultTuple.CreateOkTuple();
    }

    /// <summary>
    /// Resets the timing state from the given timestamp. A timestamp of 0 with WaitTime 5000 puts
    /// the first periodic trigger at 5000, which DoContinuousWork compares as 5 against packet
    /// times. List times are not offset by the timestamp.
    /// </summary>
    protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
    {
        StreamSettings ts = GetSampledDataStreamSettings();
        if (ts == null)
            return ResultTuple.CreateOkTuple();

        elapsedTime = currentTimeStampInNanoSeconds + TimerTriggerSettings.WaitTime;
        trigNum = 1;
        // The view model's trigger times are applied before they are copied out of the settings.
        triggerGeneratorViewModel.ApplyTriggerEventTimes(true);

        List<long> triggerTimeCopy = new List<long>(TimerTriggerSettings.TriggerEventTimes);
        // -1 entries are removed first, then duplicates, then the rest is sorted; 3000, -1, 12000,
        // 3000 becomes 3000, 12000.
        triggerTimeCopy.RemoveAll(p => p == -1L);
        List<long> distinctTimeList = triggerTimeCopy.Distinct().ToList();

        triggerTimeList = distinctTimeList.OrderBy(p => p).ToList();

        return ResultTuple.CreateOkTuple();
    }

    #region Handle data

    /// <summary>
    /// Handles one data packet: signals first data at the packet's end, emits the current mode's
    /// events within the packet's From-to-To range, and always ends by reporting progress at To,
    /// because each mode's break only leaves the inner do block.
    /// </summary>
    protected override void DoContinuousWork(DataEventArgs args)
    {
        DataPacketEventArgs e = (DataPacketEventArgs)args;

        do {
            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Event);

            outPort.SendEvtFirstData(new ProgressEventArgs(e.DataPacket.To, outPortStreamSettings.StreamID));

            // If trigger mode is timer, we generate event on out port
            if (TimerTriggerSettings.TimerTriggerMode == EnTimerTriggerMode.Periodic)
            {
                // Emits each periodic trigger that falls inside this packet, advancing by
                // IntervalTime after each one; later triggers wait for later packets. With
                // elapsedTime 5000, interval 2000 and a packet from 0 to 10, events go out at 5, 7
                // and 9, and 11000 is left for the next packet.
                while (elapsedTime / 1000 >= e.DataPacket.From && elapsedTime / 1000 < e.DataPacket.To)
                {
                    // Infinite repeat never stops on a count; each event is sent both as an event
                    // timestamp and as a trigger timestamp.
                    if (TimerTriggerSettings.TimerTriggerRepeatMode == EnTimerTriggerRepeatMode.Infinite)
                    {
                        DataEvent<int> rdEvent = new DataEvent<int>(0, elapsedTime / 1000, 0, false);
                        EventTimestampsEventArgs trEvent = new EventTimestampsEventArgs(outPortStreamSettings.StreamID, rdEvent);

                        outPort.SendEvtNewEventTimestamps(trEvent);

                        // Add new trigger timestamp
                        TriggerTimestampsEventArgs tri = new TriggerTimestampsEventArgs(outPortStreamSettings.StreamID, rdEvent);
                        outPort.SendEvtNewTriggerTimestamps(tri);

                        elapsedTime += TimerTriggerSettings.IntervalTime;
                        trigNum++;
                        continue;
                    }
                    else if (TimerTriggerSettings.TimerTriggerRepeatMode == EnTimerTriggerRepeatMode.Ntimes)
                    {
                        // trigNum counts from 1, so with TimerTriggerRepeat 2 the triggers at 5
                        // and 7 are sent, and the third stops emission until the next resume,
                        // since trigNum only grows.
                        if (trigNum <= TimerTriggerSettings.TimerTriggerRepeat)
                        {
                            DataEvent<int> rdEvent = new DataEvent<int>(0, elapsedTime / 1000, 0, false);
                            EventTimestampsEventArgs trEvent = new EventTimestampsEventArgs(outPortStreamSettings.StreamID, rdEvent);

                            outPort.SendEvtNewEventTimestamps(trEvent);

                            // Add new trigger timestamp
                            TriggerTimestampsEventArgs tri = new TriggerTimestampsEventArgs(outPortStreamSettings.StreamID, rdEvent);
                            outPort.SendEvtNewTriggerTimestamps(tri);

                            elapsedTime += TimerTriggerSettings.IntervalTime;
                            trigNum++;
                            continue;
                        }
                        else
                            break;
                    }

                    // Any other repeat mode emits nothing.
                    break;
                }


                break;
            }

            else if (TimerTriggerSettings.TimerTriggerMode == EnTimerTriggerMode.List)
            {
                // The whole sorted list is scanned for each packet, and each time is sent in the
                // packet whose range holds that time divided by 1000; 3000 falls in a packet from
                // 0 to 10 and is sent as 3.
                foreach (long time in triggerTimeList)
                {
                    if (time / 1000 >= e.DataPacket.From && time / 1000 < e.DataPacket.To)
                    {
                        DataEvent<int> rdEvent = new DataEvent<int>(0, time / 1000, 0, false);
                        EventTimestampsEventArgs trEvent = new EventTimestampsEventArgs(outPortStreamSettings.StreamID, rdEvent);

                        outPort.SendEvtNewEventTimestamps(trEvent);

                        // Add new trigger timestamp
                        TriggerTimestampsEventArgs tri = new TriggerTimestampsEventArgs(outPortStreamSettings.StreamID, rdEvent);
                        outPort.SendEvtNewTriggerTimestamps(tri);
                    }
                }
                break;
            }
            else if (TimerTriggerSettings.TimerTriggerMode == EnTimerTriggerMode.Manual)
            {
                // Item1 tells whether a manual trigger is pending, and Item2 becomes the event's
                // first value, where the other modes pass 0; manual entities use IDs 0 to
                // ManualEventCount. The event is stamped at the packet's start, and a trigger set
                // after the reset waits for the next packet.
                Tuple<bool, int> flag = ManualTrigger.GetSnapshot();
                if (flag.Item1)
                {
                    ManualTrigger.Reset();
                    DataEvent<int> rdEvent = new DataEvent<int>(flag.Item2, e.DataPacket.From, 0, false);
                    EventTimestampsEventArgs trEvent = new EventTimestampsEventArgs(outPortStreamSettings.StreamID, rdEvent);
                    outPort.SendEvtNewEventTimestamps(trEvent);

                    TriggerTimestampsEventArgs tri = new TriggerTimestampsEventArgs(outPortStreamSettings.StreamID, rdEvent);
                    outPort.SendEvtNewTriggerTimestamps(tri);
                }
                break;
            }
        } while (false);

        DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.Event);
        dataOutPort.SendEvtProgress(new ProgressEventArgs(e.DataPacket.To, outPortStreamSettings.StreamID));
    }

    #endregion

    #region Handle port settings changed event

    /// <summary>
    /// Performs additional actions after this port's stream settings have changed.
    /// </summary>
    /// <param name="args">StreamSettingsChangedEventArgs object.</param>
    /// <param name="changedAction">Actual type of change.</param>
    /// <param name="isFromDeserialize">If this call originates from the Component's Deserialize method.</param>
    public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, Branelor.DeviceTools.DeviceID deviceID)
    {

        // Added connections or streams sync the tracked input channel map, set the output's
        // progress flag and label, give the output a one-channel map and layout, and register the
        // stream for progress. Removal clears the output map and layout, stops progress and
        // unregisters the stream. A new recording copies stream info into the input first. Other
        // actions need nothing here.
        switch (changedAction)
        {
            case EnStreamSettingsChangedAction.ConnectionAdded:
            case EnStreamSettingsChangedAction.StreamAdded:
                SetOutputBetweenRecordings(args);
                SetOutputBetweenRecordingsName();
                UpdateOutPortStreamSettingsFromChannelStateMap(args);
                base.progressHandler.AddStream(args.StreamSettings);
                break;
            case EnStreamSettingsChangedAction.DoesNotSendProgressChanged:
                base.progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                break;
            case EnStreamSettingsChangedAction.ConnectionRemoved:
            case EnStreamSettingsChangedAction.StreamRemoved:
                DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.Event);
                dataOutPort.OutPortStreamSettings.ChannelStateMap = null;
                dataOutPort.OutPortStreamSettings.MeaLayout = null;
                outPortStreamSettings.DoesNotSendProgress = true;

                base.progressHandler.RemoveStream(args.StreamSettings.StreamID);
                break;
            case EnStreamSettingsChangedAction.NextRecordingStarting:
                CopyStreamInfoToInPort(args);
                SetOutputBetweenRecordingsName();
                UpdateOutPortStreamSettingsFromChannelStateMap(args);
                break;
            case EnStreamSettingsChangedAction.StreamSettingsChanged:
                break;
            case EnStreamSettingsChangedAction.StreamRenamed:
                break;
            case EnStreamSettingsChangedAction.DataTypeChanged:
                break;
            case EnStreamSettingsChangedAction.RawDataTypeChanged:
                break;
            case EnStreamSettingsChangedAction.TextAllowDoubleEntryChanged:
                break;
            case EnStreamSettingsChangedAction.DefaultConfigurableAlwaysActiveUpdated:
                break;
            case EnStreamSettingsChangedAction.ConfigurableChanged:
                break;
            case EnStreamSettingsChangedAction.AvailableConfigurableChanged:
                break;
            case EnStreamSettingsChangedAction.DriftedChanged:
                break;
            case EnStreamSettingsChangedAction.RequestFetchChecksum:
                break;
            case EnStreamSettingsChangedAction.ChannelWiseDataIsSupportedChanged:
                break;
            case EnStreamSettingsChangedAction.BlankOutValueChanged:
                break;
            case EnStreamSettingsChangedAction.CalculatePhysicalUnitInfoHandlerChanged:
                break;

            default:
                break;
        }
        // Downstream is notified for every action, including those whose case is empty.
        notifyOutPort = true;
    }

    /// <summary>
    /// Finds the input stream settings with the same stream Guid and brings their channel map in
    /// line with the incoming one: a null incoming map clears it, a missing map is copied first,
    /// and then the selection is regenerated. At least one match must exist, or the indexing
    /// throws.
    /// </summary>
    private void SetOutputBetweenRecordings(StreamSettingsChangedEventArgs streamChangedArgs)
    {
        StreamSettingsChangedEventArgs args = streamChangedArgs;
        var trackingStreamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(p => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
        if (args.StreamSettings.ChannelStateMap == null)
        {
            trackingStreamSettings[0].ChannelStateMap = null;
            return;
        }
        else if (trackingStreamSettings[0].ChannelStateMap == null) //Deserialize
        {
            trackingStreamSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
        }
        trackingStreamSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
    }

    /// <summary>
    /// The output carries a single event channel, so when the input has a channel map the output
    /// gets one with channel 0 selected, and otherwise none. The incoming settings must be
    /// SampledDataStreamSettings for SelectedArrayIndex to be read.
    /// </summary>
    private void UpdateOutPortStreamSettingsFromChannelStateMap(StreamSettingsChangedEventArgs args)
    {
        DataOutPort dataOutPort = Ports.GetDataOutPort(EnStreamType.Event);
        ChannelStateMap csmOut = args.StreamSettings.ChannelStateMap;

        if (csmOut != null)
        {
            ChannelStateMap csm = new ChannelStateMap();
            csm.Add(0, ChannelStateMap.EnChannelState.Selected);
            dataOutPort.OutPortStreamSettings.ChannelStateMap = csm;
        }
        else
        {
            dataOutPort.OutPortStreamSettings.ChannelStateMap = null;
        }

        dataOutPort.OutPortStreamSettings.MeaLayout = MeaLayout.GetStandardDummyLinearLayout(true, 1, 0, 1, Resources.CONFIG_TRIGGER_GENERATOR_LAYOUT_NAME);

        SampledDataStreamSettings s = args.StreamSettings as SampledDataStreamSettings;
        dataOutPort.OutPortStreamSettings.SelectedArrayIndex = s.SelectedArrayIndex;
    }

    /// <summary>
    /// Before a new recording, copies the physical unit info, the selected array index and a copy
    /// of the info stream into the matching input stream settings; both must be
    /// SampledDataStreamSettings and a match must exist.
    /// </summary>
    protected void CopyStreamInfoToInPort(StreamSettingsChangedEventArgs args)
    {
        var trackingStreamSettings = Ports.GetDataInPort(EnStreamType.Electrode).InPortStreamSettings.FindAll(p => p.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
        ((SampledDataStreamSettings)trackingStreamSettings[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
        trackingStreamSettings[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
        trackingStreamSettings[0].InfoStream = args.StreamSettings.InfoStream.Copy();
    }

    /// <summary>
    /// Returns the first stream settings on the electrode input, or null when nothing is connected;
    /// start, stop and resume use null to skip their work.
    /// </summary>
    private StreamSettings GetSampledDataStreamSettings()
    {
        DataInPort sourcePort = Ports.GetDataInPort(EnStreamType.Electrode);
        StreamSettings trackingStreamSettings = sourcePort.InPortStreamSettings.Count > 0
            ? sourcePort.InPortStreamSettings[0]
            : null;
        return trackingStreamSettings;
    }

    /// <summary>
    /// Progress is sent only while the input stream has at least one selected channel. The output
    /// info stream is then labelled and tied to its own stream's Guid and to its source stream's
    /// Guid. An input stream must be connected for its settings to be read.
    /// </summary>
    private void SetOutputBetweenRecordingsName()
    {
        var sampleStreamSettings = GetSampledDataStreamSettings() as SampledDataStreamSettings;
        var trackingStreamSettings = sampleStreamSettings;
        var channelStateMap = trackingStreamSettings.ChannelStateMap;

        if (channelStateMap != null && trackingStreamSettings.ChannelStateMap.GetNumberOfSelectedChannels() > 0)
        {
            outPortStreamSettings.DoesNotSendProgress = false;
        }
        else
        {
            outPortStreamSettings.DoesNotSendProgress = true;
        }
        base.SetInfoStreamLabel(outPortStreamSettings);
        outPortStreamSettings.InfoStream.Stream = outPortStreamSettings.StreamID.Guid;
        outPortStreamSettings.InfoStream.SourceStream = trackingStreamSettings.StreamID.Guid;
        outPortStreamSettings.InfoStream.StreamType = enStreamType.Event;
    }

    /// <summary>
    /// A rename updates the view model and the output label, then sends StreamRenamed downstream if
    /// the event port exists.
    /// </summary>
    protected override void HandleUserDefinedInstrumentNameChanged()
    {
        this.triggerGeneratorViewModel.UserDefinedInstrumentName = this.UserDefinedInstrumentName;

        base.SetInfoStreamLabel(outPortStreamSettings);
        DataOutPort dataOutPortEvents = Ports.GetDataOutPort(EnStreamType.Event);
        if (dataOutPortEvents != null)
        {
            StreamSettingsChangedEventArgs evt = new StreamSettingsChangedEventArgs(
               dataOutPortEvents.OutPortStreamSettings, dataOutPortEvents,
                   EnStreamSettingsChangedAction.StreamRenamed);
            dataOutPortEvents.SendEvtStreamSettingsChanged(evt);
        }
    }

    #endregion
    #region Update UI
    /// <summary>
    /// Runs on the UI thread through the dispatcher; controls stay locked while processing runs and
    /// are unlocked by the stop counterpart below.
    /// </summary>
    private void UpdateUIControls_Start()
    {
        this.triggerGeneratorViewModel.EnableControls = false;
    }

    private void UpdateUIControls_Stop()
    {
        this.triggerGeneratorViewModel.EnableControls = true;
    }
    #endregion
    #endregion

    #endregion
}

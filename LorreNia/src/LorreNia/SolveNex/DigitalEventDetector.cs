/*
 * Turns a sampled digital input stream into a stream of event timestamps. The class registers one
 * digital in port and one event out port. For each data packet, DoContinuousWork chooses a
 * detector by DetectionType: edge detection (GetBitMask with CompareBitMask and GetBitmaskResult,
 * filtered by the dead time in AddEvent) or an all-bits level match (GetAnd with
 * CompareAndInDataArray). It then sends progress, event and trigger timestamps downstream and
 * raises EvtGeneratedEvent. Detection reads only the general bitmask panel's per-bit states, and
 * the button callbacks keep the IFB and wireless panels in step with it. Sample history and the
 * arming flag carry state across packets; DoResumeDataProcessing clears them, and
 * DoStartDataProcessing calls it after resetting the dead-time reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Windows;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.Tools;
using GalteLio.InstrumentManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using BranelorUserControls.BitmaskButtonPanel;

#pragma warning disable 660,661
namespace LorreNia.SolveNex
{
	[BranelorExtensionMetadata(
        UniqueName = "DigitalEventDetector",
        Description = "Detect events from digital input",
        DisplayName = "Digital Event Detector",
        DeviceCategory = "None",
        PaletteCategory = "General",
        Guid = "4BF4AA2D-5D9D-48D8-8FFE-018270F37281",
        OperationMode = "Experimenter",

        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",

        ReleaseTag = "Public",
        StatusTag = "Standard",

        Cardinality = "Multiple",

        BundleName = "LorreNia",
        Author = "Northwind Labs",
        Copyright = "(c) 2015 Northwind Labs. All rights reserved.",
        Url = "http://www.northwind-labs.example",

        IconImagePath = "Resources/DigitalEventDetectorIcon.png")]
    public class DigitalEventDetector : DataProcessingInstrument, IEventGenerator
    {
        /// <summary>
        /// Number of bit buttons created by the constructor; with bit i tested as 1 &lt;&lt; i,
        /// bits 0 to 15 can be configured.
        /// </summary>
        private const int MaxNumberOfBitMaskButton = 16;
        private StreamSettings _dataOutSettings;
        private DigitalEventDetectorViewModel _viewModel;
        /// <summary>
        /// Last sample of the previous packet, used as the "before" value for the first sample of
        /// the next packet; null after start or resume, so the first sample can never form an edge.
        /// </summary>
        private int? _previousSample;
        /// <summary>
        /// Second-to-last sample of the previous packet, needed only by the two-sample edge rule
        /// for Tormera devices.
        /// </summary>
        private int? _beforePreviousSample;
        /// <summary>
        /// Arming flag for LogicalAnd mode: set by any sample that does not match, consumed by the
        /// next matching sample. It is false after resume, so a match already present when data
        /// starts gives no event.
        /// </summary>
        private bool _isEnterNumberPossible;
        /// <summary>
        /// Chosen once per run in DoStartDataProcessing from the connected device and selects which
        /// edge rule CompareBitMask applies.
        /// </summary>
        bool _isTormeraDevice;
        /// <summary>
        /// Timestamp of the last accepted edge event, used for the dead-time check; 0 means no
        /// event yet. It is reset only at start, not on resume.
        /// </summary>
        private long _previousEventTime;

        /// <summary>
        /// Raised once per packet that yields at least one event, whatever the number of events in
        /// that packet.
        /// </summary>
        public event Action<GeneratedEventArgs> EvtGeneratedEvent;
        public event Action<StatusBarVisibleEventArgs> EvtLedVisible;

        /// <summary>
        /// Typed view of the base Settings object; the setter replaces the whole settings instance,
        /// so references held to the old one go stale.
        /// </summary>
        public DigitalEventDetectorSettings DigitalEventDetectorSettings
        {
            get => (DigitalEventDetectorSettings)Settings;
            set => Settings = value;
        }

        public DigitalEventDetector()
        {
            Settings = new DigitalEventDetectorSettings();
            // Must follow the assignment above, because it works on the settings object just
            // created and builds the 16 bit buttons.
            DigitalEventDetectorSettings.InitializeBitMaskSettings(MaxNumberOfBitMaskButton);

            var inSettings = new SampledDataStreamSettings(
                EnStreamType.DigitalAux4Mc,
                EnStreamSpecificType.DigitalAux4Mc,
                StringResources.AnalogSampledDataName);

            AddDataInPort(inSettings);

            _dataOutSettings = new StreamSettings(EnStreamType.Event, EnStreamSpecificType.DigitalInputEvent,
                StringResources.DigitalEvents);

            var infoStreamEvent = new InfoStreamEvent
            {
                DataSubType = enEventSubType.Event,

                Entities =
                {
                    new InfoEvent
                    {
                        // The single event entity has ID 0, which matches the ID 0 used for each
                        // DataEvent sent in DoContinuousWork and the entity rebuilt by
                        // UpdateInfoStreamLabel.
                        ID = 0,
                        Label = Settings.UserDefinedName + StringResources.DigitalEvent,
                        GroupID = 0,
                        RawDataType = enRawDataType.Int,
                    }
                }
            };

            _dataOutSettings.InfoStream = infoStreamEvent;
            // Starts as not sending progress; UpdateInfoStreamLabel recomputes this once an input
            // with selected channels is known.
            _dataOutSettings.DoesNotSendProgress = true;
            AddDataOutPort(_dataOutSettings);
            _viewModel = new DigitalEventDetectorViewModel(this);
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            // The passed node wraps the settings, so only its first child element is deserialized.
            ResultTuple resultTuple = DigitalEventDetectorSettings.FromXmlString(System.Xml.Linq.XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out var readObject);

            // Replaces the settings object wholesale; the loop below then re-syncs the simple
            // panels, whose saved states may not match the general panel.
            DigitalEventDetectorSettings = readObject;
            DigitalEventDetectorSettings.InitializeAdditionalSettings();

            // Copies each general-panel bit state to the IFB and wireless panels, limited to
            // indices those shorter panels have, so the panels agree after loading.
            for (int index = 0; index < DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings.Count; index++)
            {
                if (index < DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings.BitMaskSettings.Count)
                {
                    DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings.BitMaskSettings[index].BitState = DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[index].BitState;
                }

                if (index < DigitalEventDetectorSettings.SimpleWirelessBitMaskButtonPanelSettings.BitMaskSettings.Count)
                {
                    DigitalEventDetectorSettings.SimpleWirelessBitMaskButtonPanelSettings.BitMaskSettings[index].BitState = DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[index].BitState;
                }
            }

            // Writes the loaded name through the base property so the instrument shows the name
            // stored in the file.
            base.UserDefinedInstrumentName = DigitalEventDetectorSettings.UserDefinedName;

            // Pushes the loaded values into the view model so the open window reflects the file
            // and not the previous state.
            if (_viewModel != null)
            {
                _viewModel.EventDisplayVM.SetSingleChannelEventDisplaySettings(readObject.EventDisplaySettings);
                _viewModel.UserDefinedInstrumentName = DigitalEventDetectorSettings.UserDefinedName;
                _viewModel.IsLedVisibleInApplication = DigitalEventDetectorSettings.IsLedVisibleInApplication;
                _viewModel.SetEventLabel(DigitalEventDetectorSettings.EventLabel);

                _viewModel.DigitalInputDisplayVM.SetDigitalInDisplaySettings(readObject.DigitalInDisplaySettings);
                _viewModel.SetDeadTimeValue(readObject.DeadTime);
            }

            return resultTuple;
        }

        /// <summary>
        /// Renames the view model, relabels the out stream, then tells downstream instruments that
        /// the out port settings changed so they pick up the new label.
        /// </summary>
        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            _viewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;

            base.SetInfoStreamLabel(_dataOutSettings);

            var dataOut = Ports.GetDataOutPort(EnStreamType.Event);
            // No event out port means nothing downstream to notify.
            if (dataOut == null) return;

            var args = new StreamSettingsChangedEventArgs(dataOut.OutPortStreamSettings, dataOut, EnStreamSettingsChangedAction.StreamSettingsChanged);

            dataOut.SendEvtStreamSettingsChanged(args);
        }

        protected override FrameworkElement LoadUI()
        {
            // The data context is cleared at creation and set to the view model once the control
            // exists, before the child displays get their own contexts.
            var ui = new DigitalEventDetectorUI { DataContext = null };

            ui.DataContext = _viewModel;
            ui.Display.DataContext = _viewModel.EventDisplayVM;

            _viewModel.EventDisplayVM.SingleChannelEventDisplayView = ui.Display;
            ui.DigitalDisplay.DataContext = _viewModel.DigitalInputDisplayVM;
            _viewModel.DigitalInputDisplayVM.DigitalDisplayView = ui.DigitalDisplay;

            // Each of the three panels gets its own callback, so a click on any panel is mirrored
            // to the others and into the general settings that detection reads.
            _viewModel.InitializeBitMaskButtonPanelViewModel(DigitalEventDetectorSettings.BitMaskButtonPanelSettings, OnBitMaskButtonChanged);
            ui.BitMaskButtonPanel.SetDataContext(_viewModel.GeneralBitMaskButtonPanelViewModel);

            _viewModel.InitializeIfbViewModel(DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings, OnIfbBitMaskButtonChanged);
            ui.IfbBitMaskButtonPanelControl.SetDataContext(_viewModel.IfbBitMaskButtonPanelViewModel);

            _viewModel.InitializeWirelessViewModel(DigitalEventDetectorSettings.SimpleWirelessBitMaskButtonPanelSettings, OnWirelessBitMaskButtonChanged);
            ui.WirelessButtonPanelControl.SetDataContext(_viewModel.WirelessBitMaskButtonPanelViewModel);
            // Controls are enabled while idle; DoStartDataProcessing disables them and
            // DoStopDataProcessing enables them again.
            _viewModel.EnableControls = true;

            // LED colours are taken from resource strings looked up by ID.
            _viewModel.LoadLedBaseColor(ui, ResourceStrings.LookupString(24548));
            _viewModel.LoadLedLightColor(ui, ResourceStrings.LookupString(24092));
            _viewModel.LoadLed20Color(ui, ResourceStrings.LookupString(24086));
            _viewModel.LoadLed70Color(ui, ResourceStrings.LookupString(24072));

            return ui;
        }

        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            _viewModel.ThemeChanged(oldTheme, newTheme);
        }

        /// <summary>
        /// Without a connected input there is nothing to process, so the start succeeds as a no-op.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            StreamSettings inSettings = GetInPortStreamSettings();

            if (inSettings == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            // Decides the edge rule for the whole run; a stream without a DeviceID uses the
            // ordinary one-sample rule.
            _isTormeraDevice = inSettings.DeviceID != null ? inSettings.DeviceID.IsTormeraDevice() : false;

            // UI work is queued on the dispatcher because this runs off the UI thread; clearing
            // happens asynchronously, after this method may already return.
            UI.Dispatcher.BeginInvoke(new Action(() =>
            {
                _viewModel.EventDisplayVM.ResetView();
                _viewModel.DigitalInputDisplayVM.ClearDigitalData();
            }));

            // Clears the dead-time reference so the first edge of a new run is always accepted.
            _previousEventTime = 0;
            // Reuses the resume logic to clear sample history and the AND arming flag.
            DoResumeDataProcessing(0);
            // Disables the settings controls for the run so bit states are not changed from the
            // panel while packets are processed.
            UI.Dispatcher.BeginInvoke(new Action(() =>
            {
                _viewModel.EnableControls = false;
            }));

            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing(bool fromRecordingFinished)
        {
            StreamSettings inSettings = GetInPortStreamSettings();

            if (inSettings == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            // Controls are re-enabled only for a stop not triggered by the end of a recording.
            if (!fromRecordingFinished)
            {
                UI.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _viewModel.EnableControls = true;
                }));
            }

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Nothing is done on suspend; the kept sample history is cleared by the following resume.
        /// </summary>
        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// The time stamp argument is not used; only detector state is reset. _previousEventTime is
        /// kept, so the dead time still applies to events just after a resume.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {

            StreamSettings inSettings = GetInPortStreamSettings();

            if (inSettings == null)
            {
                return ResultTuple.CreateOkTuple();
            }

            _previousSample = null;
            _beforePreviousSample = null;
            _isEnterNumberPossible = false;

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Handles one packet: shows the raw data, detects events, then emits first-data progress,
        /// each event and trigger timestamp, and final progress, in that order.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs args)
        {
            StreamSettings inSettings = GetInPortStreamSettings();

            if (inSettings == null || IsDataAcquisitionCanceled)
            {
                return;
            }

            // Packets on this in port are expected to be DataPacketEventArgs carrying int samples.
            var dataPacketArgs = (DataPacketEventArgs)args;
            var ui = (DigitalEventDetectorUI)UI;

            // The raw data display is updated only while the instrument window is open, so no UI
            // work is queued for a closed window.
            if (Settings.IsInstrumentWindowOpen)
            {
                UI.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ((DigitalEventDetectorViewModel)ui.DataContext).DigitalInputDisplayVM.AddDigitalData(dataPacketArgs.DataPacket);
                }));
            }

            List<long> events;
            // LogicalOr means edge detection with any configured bit firing; LogicalAnd means a
            // level match of all bits; any other value yields no events but still sends progress.
            if (DigitalEventDetectorSettings.DetectionType == DigitalEventDetectorSettings.EnDetectionType.LogicalOr)
            {
                events = GetBitMask(dataPacketArgs.DataPacket);
            }
            else if (DigitalEventDetectorSettings.DetectionType == DigitalEventDetectorSettings.EnDetectionType.LogicalAnd)
            {
                events = GetAnd(dataPacketArgs.DataPacket);
            }
            else
            {
                events = new List<long>();
            }

            // The LED and event display update only when something was detected; otherwise only
            // the display's time position moves forward.
            if (events.Count > 0)
            {
                if (Settings.IsInstrumentWindowOpen)
                {
                    UI.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ui.RaiseLedAlarmEvent();
                        ((DigitalEventDetectorViewModel)ui.DataContext).EventDisplayVM.AddEventData(events);
                        ((DigitalEventDetectorViewModel)ui.DataContext).EventDisplayVM.CurrentToTimeStamp = dataPacketArgs.DataPacket.To;
                    }));
                }

                // Subscribers learn that this packet had events, not how many; the timestamps go
                // out through the port below.
                OnEvtGeneratedEvent(new GeneratedEventArgs(1, ID));
            }
            else if (Settings.IsInstrumentWindowOpen)
            {
                UI.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ((DigitalEventDetectorViewModel)ui.DataContext).EventDisplayVM.CurrentToTimeStamp = dataPacketArgs.DataPacket.To;
                }));
            }

            // Sent for every packet, before the events, carrying the packet's end time.
            Ports.GetDataOutPort(EnStreamType.Event).SendEvtFirstData(
                new ProgressEventArgs(dataPacketArgs.DataPacket.To, _dataOutSettings.StreamID));

            // Each timestamp is sent twice, as an event and as a trigger, so receivers of either
            // kind get it.
            foreach (var timeStamp in events)
            {
                // Every event uses entity ID 0, the single entity in the out stream info.
                var dataEvent = new DataEvent<int>(0, timeStamp, 0, false);

                var timeStampsEventArgs = new EventTimestampsEventArgs(_dataOutSettings.StreamID, dataEvent);

                Ports.GetDataOutPort(EnStreamType.Event).SendEvtNewEventTimestamps(timeStampsEventArgs);

                var triggerTimestampsEventArgs = new TriggerTimestampsEventArgs(_dataOutSettings.StreamID, dataEvent);

                Ports.GetDataOutPort(EnStreamType.Event).SendEvtNewTriggerTimestamps(triggerTimestampsEventArgs);
            }

            // Progress up to the packet end is sent after all its events, so a receiver that sees
            // this progress has already received every event of the packet.
            Ports.GetDataOutPort(EnStreamType.Event).SendEvtProgress(
                new ProgressEventArgs(dataPacketArgs.DataPacket.To, _dataOutSettings.StreamID));
        }

        /// <summary>
        /// Dispatches upstream changes by action; notifyOutPort is set to true for every action,
        /// including those ignored.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort,
            bool isFromDeserialize, DeviceID deviceID)
        {
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.ConnectionAdded:
                case EnStreamSettingsChangedAction.ChannelStateMapChanged:
                    // Order matters: the in-port map is merged and the info label rebuilt first,
                    // then the out port copies the map, then GUI flags and sample rate are set
                    // from the new stream.
                    HandleInPortStreamSettingsChanged(args);
                    HandleChannelStateMapChanged(args);
                    HandleStreamSettingsChanged(args);
                    // Registers the input stream with the progress handler so its progress is
                    // tracked.
                    progressHandler.AddStream(args.StreamSettings);
                    break;

                case EnStreamSettingsChangedAction.DoesNotSendProgress:
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;

                // On disconnect or reconnect the out port forgets the channel map and layout,
                // stops sending progress and drops the old stream from progress tracking.
                case EnStreamSettingsChangedAction.ConnectionRemoved:
                case EnStreamSettingsChangedAction.Connect:
                    var outPort = Ports.GetDataOutPort(EnStreamType.Event);
                    outPort.OutPortStreamSettings.ChannelStateMap = null;
                    outPort.OutPortStreamSettings.MeaLayout = null;
                    _dataOutSettings.DoesNotSendProgress = true;
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    break;

                // Copies the sample-rate handler and info stream before rebuilding labels, because
                // UpdateInfoStreamLabel and HandleStreamSettingsChanged read them from the in-port
                // settings.
                case EnStreamSettingsChangedAction.SampledDataStreamSettingsChanged:
                    SetInPortSampledStreamSettings(args);
                    HandleChannelStateMapChanged(args);
                    UpdateInfoStreamLabel();
                    HandleStreamSettingsChanged(args);
                    break;

                case EnStreamSettingsChangedAction.StreamSettingsChanged:
                case EnStreamSettingsChangedAction.LabelChanged:
                case EnStreamSettingsChangedAction.ChannelSelectionChanged:
                case EnStreamSettingsChangedAction.MeaLayoutChanged:
                case EnStreamSettingsChangedAction.ChannelColorMapChanged:
                case EnStreamSettingsChangedAction.ContentTypeChanged:
                case EnStreamSettingsChangedAction.SignalDataStreamSettingsChanged:
                case EnStreamSettingsChangedAction.SelectedArrayChanged:
                case EnStreamSettingsChangedAction.TriggerBasedDataPortChanged:
                case EnStreamSettingsChangedAction.TriggerStreamChanged:
                // All listed actions fall through to default and need no local work.
                default:
                    break;
            }

            notifyOutPort = true;
        }

        /// <summary>
        /// Sets which button panels the view shows from the device kind, then passes the sample
        /// rate to the raw data display.
        /// </summary>
        private void HandleStreamSettingsChanged(StreamSettingsChangedEventArgs s)
        {
            if (s.StreamSettings.DeviceID != null)
            {
                // The IFB panel is used for the listed device kinds; wireless devices get their
                // own panel instead.
                _viewModel.IsIfbGui = s.StreamSettings.DeviceID.IsMea21Device() || s.StreamSettings.DeviceID.IsMea21LiteDevice() || s.StreamSettings.DeviceID.IsW2100Device()
                                                                               || s.StreamSettings.DeviceID.IsScuDevice() || s.StreamSettings.DeviceID.IsMea21_256Device();
                _viewModel.IsWirelessGui = s.StreamSettings.DeviceID.IsWirelessDevice();
                _viewModel.IsInstrumentConnected = true;
                // The simple GUI covers the IFB device kinds plus wireless devices.
                _viewModel.IsSimpleGuiVisibile = s.StreamSettings.DeviceID.IsMea21Device() || s.StreamSettings.DeviceID.IsMea21LiteDevice() || s.StreamSettings.DeviceID.IsWirelessDevice() ||
                                                 s.StreamSettings.DeviceID.IsW2100Device() || s.StreamSettings.DeviceID.IsScuDevice() || s.StreamSettings.DeviceID.IsMea21_256Device();
                // The mode switch is offered only for the simple IFB panel, never for the wireless
                // one.
                _viewModel.IsButtonModeSwitchVisible = _viewModel.IsSimpleGuiVisibile && !_viewModel.IsWirelessGui;
            }

            // The sample rate is set only when the in-port settings are sampled settings with a
            // unit handler.
            if (GetInPortStreamSettings() is SampledDataStreamSettings inSettings)
            {
                if (inSettings.PhysicalUnitInfoHandler != null)
                    _viewModel.DigitalInputDisplayVM.SetSampleRate(inSettings.PhysicalUnitInfoHandler.GetSampleRate());
            }
        }

        /// <summary>
        /// Copies sample-rate handler, selected array and a copy of the info stream from the
        /// incoming settings into the matching in-port entry. The matching stream must already be
        /// in the in-port list, as the first match is used.
        /// </summary>
        protected void SetInPortSampledStreamSettings(StreamSettingsChangedEventArgs args)
        {
            var inSampledStreamSettings = Ports.GetDataInPort(EnStreamType.DigitalAux4Mc, EnStreamSpecificType.DigitalAux4Mc).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            ((SampledDataStreamSettings)inSampledStreamSettings[0]).PhysicalUnitInfoHandler =
                ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            inSampledStreamSettings[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            // A copy is stored so later edits to the in-port info do not change the sender's
            // object, and the reverse.
            inSampledStreamSettings[0].InfoStream = args.StreamSettings.InfoStream.Copy();
        }

        /// <summary>
        /// General panel callback: stores the state, then mirrors it to the IFB and wireless panels
        /// when they have that index, and refreshes their buttons.
        /// </summary>
        private void OnBitMaskButtonChanged(BitMaskButtonPanelChangedEventArgs s)
        {
            // This is the store that GetBitmaskResult and CompareAndInDataArray read, so a click
            // takes effect on the next packet.
            DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[s.ButtonIndex].BitState = s.ButtonState;

            if (DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings.BitMaskSettings.Count > s.ButtonIndex)
            {
                DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings.BitMaskSettings[s.ButtonIndex].BitState = s.ButtonState;
                _viewModel.IfbBitMaskButtonPanelViewModel.UpdateButtonStates(DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings);
            }

            if (DigitalEventDetectorSettings.SimpleWirelessBitMaskButtonPanelSettings.BitMaskSettings.Count > s.ButtonIndex)
            {
                DigitalEventDetectorSettings.SimpleWirelessBitMaskButtonPanelSettings.BitMaskSettings[s.ButtonIndex].BitState = s.ButtonState;
                _viewModel.WirelessBitMaskButtonPanelViewModel.UpdateButtonStates(DigitalEventDetectorSettings.SimpleWirelessBitMaskButtonPanelSettings);
            }
        }

        /// <summary>
        /// Wireless panel callback: writes through to the general settings, then mirrors to the IFB
        /// panel if it has the index. Its own settings are not written here.
        /// </summary>
        private void OnWirelessBitMaskButtonChanged(BitMaskButtonPanelChangedEventArgs s)
        {
            DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[s.ButtonIndex].BitState = s.ButtonState;
            _viewModel.GeneralBitMaskButtonPanelViewModel.UpdateButtonStates(DigitalEventDetectorSettings.BitMaskButtonPanelSettings);

            if (DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings.BitMaskSettings.Count > s.ButtonIndex)
            {
                DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings.BitMaskSettings[s.ButtonIndex].BitState = s.ButtonState;
                _viewModel.IfbBitMaskButtonPanelViewModel.UpdateButtonStates(DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings);
            }
        }

        /// <summary>
        /// IFB panel callback: writes to the general settings, then rewrites and refreshes the IFB
        /// panel itself and mirrors to the wireless panel, each only when the index exists.
        /// </summary>
        private void OnIfbBitMaskButtonChanged(BitMaskButtonPanelChangedEventArgs s)
        {
            DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[s.ButtonIndex].BitState = s.ButtonState;
            _viewModel.GeneralBitMaskButtonPanelViewModel.UpdateButtonStates(DigitalEventDetectorSettings.BitMaskButtonPanelSettings);

            if (DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings.BitMaskSettings.Count > s.ButtonIndex)
            {
                DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings.BitMaskSettings[s.ButtonIndex].BitState = s.ButtonState;
                _viewModel.IfbBitMaskButtonPanelViewModel.UpdateButtonStates(DigitalEventDetectorSettings.SimpleIfbBitMaskButtonPanelSettings);
            }

            if (DigitalEventDetectorSettings.SimpleWirelessBitMaskButtonPanelSettings.BitMaskSettings.Count > s.ButtonIndex)
            {
                DigitalEventDetectorSettings.SimpleWirelessBitMaskButtonPanelSettings.BitMaskSettings[s.ButtonIndex].BitState = s.ButtonState;
                _viewModel.WirelessBitMaskButtonPanelViewModel.UpdateButtonStates(DigitalEventDetectorSettings.SimpleWirelessBitMaskButtonPanelSettings);
            }
        }

        /// <summary>
        /// Merges the incoming channel selection into the in-port entry with the same stream GUID,
        /// then rebuilds the event entity from the result.
        /// </summary>
        private void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs s)
        {
            var inport = Ports.GetDataInPort(EnStreamType.DigitalAux4Mc, EnStreamSpecificType.DigitalAux4Mc).InPortStreamSettings.FindAll(c => c.StreamID.Guid.Equals(s.StreamSettings.StreamID.Guid));
            var channelStateMap = s.StreamSettings.ChannelStateMap;

            // A null map upstream clears the local one.
            if (channelStateMap == null)
            {
                inport[0].ChannelStateMap = null;
            }
            else
            {
                // A copy is created the first time, so GenerateMapWithSelection always works on a
                // map owned by the in port.
                if (inport[0].ChannelStateMap == null)
                {
                    inport[0].ChannelStateMap = s.StreamSettings.ChannelStateMap.Copy();
                }

                // Applies the incoming selection onto the local map, including the first time,
                // when it is applied to its own copy.
                inport[0].ChannelStateMap.GenerateMapWithSelection(s.StreamSettings.ChannelStateMap);
            }

            UpdateInfoStreamLabel();
        }

        /// <summary>
        /// Mirrors the input's channel map, layout and selected array onto the event out port so
        /// downstream sees the same channel context.
        /// </summary>
        private void HandleChannelStateMapChanged(StreamSettingsChangedEventArgs s)
        {
            DataOutPort dataOut = Ports.GetDataOutPort(EnStreamType.Event);

            if (s.StreamSettings.ChannelStateMap == null)
            {
                dataOut.OutPortStreamSettings.ChannelStateMap = null;
            }
            else
            {
                dataOut.OutPortStreamSettings.ChannelStateMap = s.StreamSettings.ChannelStateMap.Copy();
            }

            dataOut.OutPortStreamSettings.MeaLayout = s.StreamSettings.MeaLayout;

            // The incoming settings are used as sampled settings here, for their selected array
            // index.
            var dataInSettings = s.StreamSettings as SampledDataStreamSettings;

            dataOut.OutPortStreamSettings.SelectedArrayIndex = dataInSettings.SelectedArrayIndex;
        }

        /// <summary>
        /// Returns the first connected input stream, or null when none is connected; every other
        /// method treats null as "not connected".
        /// </summary>
        private StreamSettings GetInPortStreamSettings()
        {
            var inport = Ports.GetDataInPort(EnStreamType.DigitalAux4Mc, EnStreamSpecificType.DigitalAux4Mc);
            StreamSettings inSettings;
            if (inport.InPortStreamSettings.Count > 0)
                inSettings = inport.InPortStreamSettings[0];
            else
                inSettings = null;
            return inSettings;
        }

        /// <summary>
        /// Edge detection over one packet: tests each sample against the one before it (or two
        /// before, for Tormera devices), passes hits through the dead-time filter and updates the
        /// history for the next packet.
        /// </summary>
        private List<long> GetBitMask(RawDataPacket<int> data)
        {
            var inSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

            // Time units per sample, truncated to int: a rate of 10000 gives 100, and 3000 gives
            // 333 instead of 333.33, so timestamps drift slightly within long packets.
            var resolution = (int)(1000000 / (inSettings.PhysicalUnitInfoHandler.GetSampleRate()));
            var events = new List<long>();
            var keys = new List<int>(data.Data.Keys);

            // Only the first channel in the packet is examined.
            var key = keys[0];
            var dataArray = data.Data[key].Data;

            // Detection runs over the whole array before the history is updated, so CompareBitMask
            // still sees the previous packet's samples for positions 0 and 1.
            for (var i = 0; i < dataArray.Length; i++)
            {
                if (CompareBitMask(i, dataArray))
                {
                    var newTimestamp = GetStartOfChunk(data, i, resolution);
                    AddEvent(newTimestamp, events);
                }
            }

            // Keeps the last two samples as history; this reads two positions from the end, so
            // packets are expected to hold at least two samples.
            _previousSample = dataArray[dataArray.Length - 1];
            _beforePreviousSample = dataArray[dataArray.Length - 2];

            // Plays a system beep once per packet with events, when the view model asks for it.
            if (events.Count > 0 && _viewModel.DoBeep == true)
            {
                SystemSounds.Beep.Play();
            }

            return events;
        }

        /// <summary>
        /// Dead-time filter: the first event (while _previousEventTime is 0) is always kept; later
        /// ones only when they lie more than DeadTime after the last kept event. Example: last kept
        /// event at 1000 and DeadTime 500: an edge at 1500 is dropped (difference 500 is not
        /// greater), and one at 1600 is kept and becomes the new reference.
        /// </summary>
        private void AddEvent(long actualTimestampInSampleUnit, List<long> events)
        {
            long timeDeltaInMicroSeconds = _previousEventTime;
            if (timeDeltaInMicroSeconds != 0)
            {
                long deltaToPreviousEvent = actualTimestampInSampleUnit - _previousEventTime;
                long deadTime = DigitalEventDetectorSettings.DeadTime;
                // Dropped events do not move the reference, so the dead time counts from the last
                // accepted event, not the last detected one.
                if (deltaToPreviousEvent > deadTime)
                {
                    events.Add(actualTimestampInSampleUnit);
                    _previousEventTime = actualTimestampInSampleUnit;
                }
            }
            else
            {
                events.Add(actualTimestampInSampleUnit);
                _previousEventTime = actualTimestampInSampleUnit;
            }
        }

        /// <summary>
        /// Timestamp of sample n is the packet start plus n steps: From 5000, position 3,
        /// resolution 100 gives 5300.
        /// </summary>
        private static long GetStartOfChunk(RawDataPacket<int> data, int dataPosition, int resolution)
        {
            return data.From + dataPosition * resolution;
        }

        /// <summary>
        /// Decides whether sample i is an event position. Ordinary devices fire on any configured
        /// edge between consecutive samples. Tormera devices fire one sample after a change, and
        /// only when the new value holds on that sample.
        /// </summary>
        private bool CompareBitMask(int i, int[] dataArray)
        {
            if (!_isTormeraDevice)
            {
                if (i > 0)
                {
                    return GetBitmaskResult(dataArray[i - 1], dataArray[i]);
                }

                // The first sample of a packet is compared with the last sample of the previous
                // packet; after start or resume that is null, so no event.
                return GetBitmaskResult(_previousSample, dataArray[i]);
            }

            bool isEdgeOverTwoSamples;
            bool isEdgeToPreviousSample;

            // Tormera rule example with ENTER on bit 0: for 0,0,1,1 the first 1 is an edge from
            // both the sample before and two before, so no event, and the second 1 is an edge over
            // two samples only, so it fires. A one-sample pulse 0,0,1,0,0 never fires.
            if (i > 1)
            {
                isEdgeOverTwoSamples = GetBitmaskResult(dataArray[i - 2], dataArray[i]);
                isEdgeToPreviousSample = GetBitmaskResult(dataArray[i - 1], dataArray[i]);
            }
            else if (i == 1)
            {
                isEdgeOverTwoSamples = GetBitmaskResult(_previousSample, dataArray[i]);
                isEdgeToPreviousSample = GetBitmaskResult(dataArray[i - 1], dataArray[i]);
            }
            else
            {
                // At position 0 both values come from history: the two-sample test uses the pair
                // before-previous and previous, and is false while no history exists.
                isEdgeOverTwoSamples = _previousSample.HasValue && GetBitmaskResult(_beforePreviousSample, _previousSample.Value);
                isEdgeToPreviousSample = GetBitmaskResult(_previousSample, dataArray[i]);
            }

            // Fires when the configured bits changed across two samples but not between the last
            // two.
            return isEdgeOverTwoSamples && !isEdgeToPreviousSample;
        }

        /// <summary>
        /// Returns true when any configured bit shows its edge from sample to currentPos: ENTER
        /// means the bit rose from 0 to 1, SUPPRESS means it fell from 1 to 0; other states are
        /// skipped. A null sample has no history and gives false.
        /// </summary>
        private bool GetBitmaskResult(int? sample, int currentPos)
        {
            if (sample == null)
            {
                return false;
            }

            for (var overlapIndex = 0; overlapIndex < DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings.Count; overlapIndex++)
            {
                // Button index n tests bit n of the sample word.
                var bitMask = 1 << overlapIndex;
                var bitMaskState = DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[overlapIndex].BitState;

                if (bitMaskState == (int)BitMaskButtonState.ENTER)
                {
                    // Example with ENTER on bit 2: from 0b0001 to 0b0101, 4 > 0, so a rising edge.
                    if ((currentPos & bitMask) > ((int)sample & bitMask))
                    {
                        return true;
                    }
                }
                else if (DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[overlapIndex].BitState == (int)BitMaskButtonState.SUPPRESS)
                {
                    // For SUPPRESS the comparison is reversed, so only a falling bit counts.
                    if ((currentPos & bitMask) < ((int)sample & bitMask))
                    {
                        return true;
                    }
                }
            }

            // Reached when no configured bit changed in its direction, including when every button
            // is IGNORE.
            return false;
        }

        /// <summary>
        /// Level detection over one packet: an event is emitted at the first sample where all bit
        /// conditions hold after at least one sample where they did not. No dead time is applied in
        /// this mode.
        /// </summary>
        private List<long> GetAnd(RawDataPacket<int> data)
        {
            var inSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

            var resolution = (int)(1000000 / (inSettings.PhysicalUnitInfoHandler.GetSampleRate()));
            var events = new List<long>();

            var keys = new List<int>(data.Data.Keys);

            var key = keys[0];
            var dataArray = data.Data[key].Data;

            for (var i = 0; i < dataArray.Length; i++)
            {
                // The arming flag persists across packets, so a condition that breaks at the end
                // of one packet and holds at the start of the next still fires.
                if (CompareAndInDataArray(dataArray[i]))
                {
                    if (_isEnterNumberPossible)
                    {
                        events.Add(data.From + i * resolution);
                        // Disarms after firing, so a condition that stays true emits only one
                        // event until it breaks again.
                        _isEnterNumberPossible = false;
                    }
                }
                else
                {
                    // Any non-matching sample arms the detector for the next match.
                    _isEnterNumberPossible = true;
                }
            }

            // Same beep behaviour as edge mode.
            if (events.Count > 0 && _viewModel.DoBeep == true)
            {
                SystemSounds.Beep.Play();
            }

            return events;
        }

        /// <summary>
        /// True only when every bit button is satisfied: ENTER needs the bit set, SUPPRESS needs it
        /// clear, IGNORE accepts either. Example with bit 0 ENTER, bit 1 SUPPRESS and the rest
        /// IGNORE: 0b01 matches, 0b11 does not.
        /// </summary>
        private bool CompareAndInDataArray(int packetData)
        {
            var numberOfDigitalInputEvents = 0;

            for (var overlapIndex = 0; overlapIndex < DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings.Count; overlapIndex++)
            {
                var bitMask = 1 << overlapIndex;
                var isEvent = false;
                if (DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[overlapIndex].BitState == (int)BitMaskButtonState.ENTER)
                {
                    if ((packetData & bitMask) > 0)
                    {
                        isEvent = true;
                    }
                }
                else if (DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[overlapIndex].BitState == (int)BitMaskButtonState.SUPPRESS)
                {
                    if ((packetData & bitMask) == 0)
                    {
                        isEvent = true;
                    }
                }
                else if (DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings[overlapIndex].BitState == (int)BitMaskButtonState.IGNORE)
                {
                    // Ignored bits count as satisfied, so they never block the match.
                    isEvent = true;
                }

                if (isEvent)
                {
                    numberOfDigitalInputEvents++;
                }
            }

            // A button in any other state is counted as unsatisfied, so a single such button
            // prevents every match.
            return numberOfDigitalInputEvents == DigitalEventDetectorSettings.BitMaskButtonPanelSettings.BitMaskSettings.Count;
        }

        /// <summary>
        /// Rebuilds the out stream's info: clears the entities, relabels, links the out stream to
        /// the input stream's GUID and recomputes whether progress is sent. It needs a connected
        /// sampled input.
        /// </summary>
        private void UpdateInfoStreamLabel()
        {
            var inSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

            var infoStreamEvent = (InfoStreamEvent)_dataOutSettings.InfoStream;
            var entities = infoStreamEvent.Entities;
            // The entities are cleared first, so without a channel map or layout the out stream is
            // left with no event entity.
            entities.Clear();

            base.SetInfoStreamLabel(_dataOutSettings);

            _dataOutSettings.InfoStream.Stream = _dataOutSettings.StreamID.Guid;

            _dataOutSettings.InfoStream.SourceStream = inSettings.StreamID.Guid;
            _dataOutSettings.InfoStream.StreamType = enStreamType.Event;
            ((InfoStreamEvent)_dataOutSettings.InfoStream).DataSubType = enEventSubType.Event;

            // Progress is sent only when the input has at least one selected channel; with no map
            // or no selection the out port is marked as not sending progress.
            _dataOutSettings.DoesNotSendProgress = inSettings.ChannelStateMap == null || inSettings.ChannelStateMap.GetNumberOfSelectedChannels() <= 0;

            if (inSettings.ChannelStateMap == null)
            {
                return;
            }

            int count = 0;

            // The event entity is built only when a layout exists, with ID 0, for the first selected
            // channel: the one that GetBitMask and GetAnd read.
            if (inSettings.MeaLayout != null)
            {
                foreach (var channelId in inSettings.ChannelStateMap.ChannelIDs)
                {
                    if (channelId.Value == ChannelStateMap.EnChannelState.Selected)
                    {
                        var ch = new InfoEvent()
                        {
                            ID = count,
                            Label = Settings.UserDefinedName + StringResources.DigitalEvent
                        };

                        // A non-empty event label from the view model replaces the default name
                        // plus suffix label.
                        if (_viewModel != null && _viewModel.EventLabel != null && _viewModel.EventLabel != string.Empty && _viewModel.EventLabel != "")
                        {
                            ch.Label = _viewModel.EventLabel;
                        }

                        // A stream without channel info (the acquisition's digital stream) names
                        // the channel by its ID alone.
                        var sourceChannel = ((InfoStreamAnalog)inSettings.InfoStream).Entities.GetItem(channelId.Key)?.Copy() ?? new InfoChannel { ID = channelId.Key };
                        // The source channel is stored under its own channel ID, linking the event
                        // back to the digital channel it came from.
                        ch.SourceChannels[channelId.Key] = sourceChannel;
                        // The event takes the group of its source channel, or that of the channel
                        // created from the ID alone.
                        ch.GroupID = sourceChannel.GroupID;
                        ch.RawDataType = enRawDataType.Int;

                        ((InfoStreamEvent)_dataOutSettings.InfoStream).Entities.Add(ch);
                        count++;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies a new label to every event entity, tells downstream that the out port settings
        /// changed, and saves the label so it survives save and reload.
        /// </summary>
        internal void SetEventLabel(string value)
        {
            foreach (var item in ((InfoStreamEvent)_dataOutSettings.InfoStream).Entities.GetItems())
            {
                item.Value.Label = value;
            }

            var outPort = Ports.GetDataOutPort(EnStreamType.Event);

            if (outPort != null)
            {
                var settingsChangedArgs = new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.StreamSettingsChanged);

                outPort.SendEvtStreamSettingsChanged(settingsChangedArgs);
            }

            DigitalEventDetectorSettings.EventLabel = value;
        }

        /// <summary>
        /// Tells listeners whether the LED should show in the application status bar, then saves
        /// the choice in the settings.
        /// </summary>
        internal void SetLedVisible(bool value)
        {
            OnEvtLedVisible(new StatusBarVisibleEventArgs(ID, value));
            DigitalEventDetectorSettings.IsLedVisibleInApplication = value;
        }

        private void OnEvtGeneratedEvent(GeneratedEventArgs args)
        {
            // Invoking through ?. means a packet with events is processed normally even when
            // nothing is subscribed.
            EvtGeneratedEvent?.Invoke(args);
        }

        /// <summary>
        /// Virtual so a derived class can change or extend how LED visibility is published.
        /// </summary>
        protected virtual void OnEvtLedVisible(StatusBarVisibleEventArgs args)
        {
            EvtLedVisible?.Invoke(args);
        }
    }
}

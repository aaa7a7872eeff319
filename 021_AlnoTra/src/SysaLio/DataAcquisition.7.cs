using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.DigitalEventTool;
using Branelor.MeaConfigurations;
using AlnoTra.Common2100Stimulator;
using GalteLio.InstrumentManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Constants;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Services;
using NorneMex.Core.Streams;
using MeaConfigurations;
using JaldeVia;
using JaldeVia.DataStreaming;
using Branelor.Dispatcher;
using Branelor.Tools;
using BranelorUserControls;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        #region Private Methods

        private void OnDeviceArrival(DeviceID deviceID)
        {
            if (tg != null && tg.DeviceID.Equals(deviceID))
            {
                // While ss is set, arrival and removal of the current device are ignored
                // completely.
                if (ss)
                {
                    return;
                }

                if (deviceID.IsScuDevice())
                {
                    if (deviceID.Me2100Settings != null && tg.DeviceID != null && tg.DeviceID.Me2100Settings != null)
                    {
                        UpdateMe2100Settings(deviceID);
                    }
                }

                // Sample rates, device settings and IO voltage are only refreshed when the data
                // source initializes; the connection flag and stream settings below are updated
                // either way.
                if (InitializeDataSource(sp, sq, sr, true).IsOK())
                {
                    ti.InitSampleRates(tg.Property.SampleRates);
                    UpdateDeviceSettings();
                    ti.SetDigitalIOVoltageString(GetIfbIOVoltage());
                }

                // Wireless and W2100 devices count as connected on arrival; other devices count
                // only when a headstage is connected.
                if (tg.DeviceID.IsWirelessDevice() || tg.DeviceID.IsW2100Device())
                {
                    ti.IsDataAcquisitionConnected = true;
                }
                else
                {
                    ti.IsDataAcquisitionConnected = tg.DeviceID.IsHeadstageConnected();
                }

                OnStreamSettingsChanged(EnStreamSettingsChangedAction.DeviceChanged);
                M2100StimulatorBase.SetupDigitalEventTool(sd, tc.MeaLayout, (InfoStreamAnalog)tc.InfoStream, false);
            }
        }

        private void UpdateMe2100Settings(DeviceID deviceID)
        {
            DeviceResult deviceResult = tg.ScanForMe2100Headstages(tn, tg.DeviceID.IsScuMultiInstance());

            // Becomes true when any headstage serial number from the arriving device also appears
            // in the cached settings.
            bool hasKeysInCommon = false;
            foreach (KeyValuePair<string, Me2100HeadstageSetting> idHeadstageSetting in deviceID.Me2100Settings.HeadstageSettings)
            {
                bool keyFound = false;
                foreach (KeyValuePair<string, Me2100HeadstageSetting> cachedHeadstageSetting in tg.Me2100Settings.HeadstageSettings)
                {
                    if (idHeadstageSetting.Key == cachedHeadstageSetting.Key)
                    {
                        keyFound = true;
                    }
                    if (keyFound)
                    {
                        hasKeysInCommon = true;
                        break;
                    }
                }
            }

            // No shared serial numbers means a different set of headstages, so the cached
            // selection is cleared.
            if (!hasKeysInCommon)
            {
                tg.Me2100Settings.SelectedMultiInstanceSerialNumber = string.Empty;
            }
            else
            {
                // With shared headstages a selection that no longer exists falls back to the first
                // cached key; an empty dictionary leaves it unchanged.
                if (tg.Me2100Settings.HeadstageSettings.Count > 0 && !tg.Me2100Settings.HeadstageSettings.ContainsKey(tg.Me2100Settings.SelectedMultiInstanceSerialNumber))
                {
                    tg.Me2100Settings.SelectedMultiInstanceSerialNumber = tg.Me2100Settings.HeadstageSettings.Keys.First();
                }

            }
            // Stored as a copy so later edits to the cached settings do not alter the device ID's
            // settings.
            tg.DeviceID.Me2100Settings = tg.Me2100Settings.Copy();

        }

        private void OnDeviceRemoval(DeviceID deviceID)
        {
            // Removal matches without the virtual device part, so a removal notice for a virtual
            // variant still disconnects this instance.
            if (tg != null && tg.DeviceID.EqualsWithoutVirtualDevice(deviceID))
            {
                if (ss)
                {
                    return;
                }

                ti.IsDataAcquisitionConnected = false;

                to.Enabled = false;

                if (tg.DeviceID.IsRealtimeFeedbackAvailable())
                {
                    ti.RealtimeFeedbackViewModel.RealtimeFeedbackOn = false;
                    ti.RealtimeFeedbackViewModel.FeedbackFirmwareUploadSucceeded = false;
                }
            }
        }

        /// <summary>
        /// Tick is divided by 1,000,000 to get whole segments; tl advances by one only when the
        /// tick is past the next segment, e.g. with tl = 3 a tick of 5,200,000 gives 5 &gt; 4 and
        /// raises tl to 4.
        /// </summary>
        private void OnSegmentTick(JaldeVia.DataSource.SegmentTickEventArgs obj)
        {
            long num = obj.Tick / 1000000;
            long laut = tl + 1;
            // At most one segment is counted per call, so a jump of several segments is caught up
            // over the following ticks.
            if (num > laut)
            {
                tl++;
                tm = obj.Tick;

                OnEvtDataSegmentTick(tl);
            }
        }

        private void UpdateElectrodeChannelStateMap(string serialNumber, bool headstageLayoutChange)
        {
            ChannelStateMap channelStateMap = new ChannelStateMap();
            bool isW2100Device = tg.DeviceID.IsW2100Device();

            if (isW2100Device)
            {
                foreach (KeyValuePair<string, WpaSetting> idWaspSetting in tg.W2100Settings.Settings)
                {
                    KeyValuePair<string, WpaSetting> setting = idWaspSetting;
                    if (!setting.Value.W2100Selected)
                    {
                        continue;
                    }
                    List<int> list = tg.W2100Settings.MultiHeadstageMode ? su.MeaLayout.GetW2100MultiwellHardwareIDsForSerialNumber(setting.Key) : su.MeaLayout.GetElectrodeHardwareIDs();

                    // Each W2100 time slot owns a block of 32 hardware IDs, so slot 2 starts at ID
                    // 64 and its channel index 5 maps to ID 69.
                    int channelHardwareIDOffset = setting.Value.W2100TimeSlotNumber * 32;

                    for (int index = 0; index < setting.Value.ChannelSelection.Count; index++)
                    {
                        // On a headstage layout change every channel of the named headstage is
                        // re-selected, and this write happens before the hardware ID filter, so
                        // channels absent from the layout are selected too.
                        if (headstageLayoutChange && setting.Key == serialNumber)
                        {
                            setting.Value.ChannelSelection[index] = true;
                        }

                        int channelHardwareID = index + channelHardwareIDOffset;
                        // Channels the layout does not contain get no map entry;
                        // ChangeAdcChannelGroup later disables any available ID that has no entry.
                        if (!list.Contains(channelHardwareID))
                        {
                            continue;
                        }
                        MeaElectrode.EnElectrodeType electrodeType = su.MeaLayout.GetElectrodeFromHardwareID(channelHardwareID).ElectrodeType;
                        // Only regular, guard and MeaSense electrodes stay visible; every other
                        // electrode type is kept in the map as NotVisible, so it is disabled at
                        // the ADC group.
                        if (electrodeType == MeaElectrode.EnElectrodeType.RegularElectrode || electrodeType == MeaElectrode.EnElectrodeType.Guard || electrodeType == MeaElectrode.EnElectrodeType.MeaSense)
                        {
                            channelStateMap.Add(index + channelHardwareIDOffset, setting.Value.ChannelSelection[index] ? ChannelStateMap.EnChannelState.VisibleEnabled : ChannelStateMap.EnChannelState.VisibleDisabled);
                        }
                        else
                        {
                            channelStateMap.Add(index + channelHardwareIDOffset, ChannelStateMap.EnChannelState.NotVisible);
                        }
                    }
                }
            }
            else if (tg.DeviceID.IsScuDevice())
            {
                foreach (KeyValuePair<string, Me2100HeadstageSetting> deviceHeadstageSetting in tg.Me2100Settings.HeadstageSettings)
                {
                    if (!deviceHeadstageSetting.Value.Selected)
                    {
                        continue;
                    }

                    // The multi-instance check picks the opposite source to the W2100 branch:
                    // single-instance SCU uses the per-serial-number IDs, multi-instance uses the
                    // full electrode list.
                    List<int> electrodeHardwareIds = !tg.DeviceID.IsScuMultiInstance() ? su.MeaLayout.GetW2100MultiwellHardwareIDsForSerialNumber(deviceHeadstageSetting.Key) : su.MeaLayout.GetElectrodeHardwareIDs();

                    // Calculate Offset of channelHardwareIDs in case of ME2100
                    // Scu-MultiInstance-HWs physical channels are already arranged so no calculation is needed
                    int offsetOfMe2100ScuChannels;
                    if (!tg.DeviceID.IsScuMultiInstance())
                    {
                        offsetOfMe2100ScuChannels = GetOffsetOfMe2100ScuChannels(tg.Me2100Settings.HeadstageSettings, deviceHeadstageSetting.Value.HeadstageConnectorIndex);
                    }
                    else
                    {
                        offsetOfMe2100ScuChannels = 0;
                    }

                    for (int channelInHeadstageIndex = 0; channelInHeadstageIndex < deviceHeadstageSetting.Value.ChannelSelection.Count; ++channelInHeadstageIndex)
                    {
                        // Same rule as the W2100 branch: selection is forced before the layout
                        // filter for the headstage whose serial number matches.
                        if (headstageLayoutChange && deviceHeadstageSetting.Key == serialNumber)
                        {
                            deviceHeadstageSetting.Value.ChannelSelection[channelInHeadstageIndex] = true;
                        }

                        var hardwareIdOfChannel = channelInHeadstageIndex + offsetOfMe2100ScuChannels;
                        if (!electrodeHardwareIds.Contains(hardwareIdOfChannel))
                        {
                            continue;
                        }

                        MeaElectrode.EnElectrodeType electrodeType = su.MeaLayout.GetElectrodeFromHardwareID(hardwareIdOfChannel).ElectrodeType;
                        if (electrodeType == MeaElectrode.EnElectrodeType.RegularElectrode
                            || electrodeType == MeaElectrode.EnElectrodeType.Guard
                            || electrodeType == MeaElectrode.EnElectrodeType.MeaSense)
                        {
                            channelStateMap.Add(channelInHeadstageIndex + offsetOfMe2100ScuChannels,
                                deviceHeadstageSetting.Value.ChannelSelection[channelInHeadstageIndex]
                                    ? ChannelStateMap.EnChannelState.VisibleEnabled
                                    : ChannelStateMap.EnChannelState.VisibleDisabled);
                        }
                        else
                        {
                            channelStateMap.Add(channelInHeadstageIndex + offsetOfMe2100ScuChannels,
                                ChannelStateMap.EnChannelState.NotVisible);
                        }
                    }
                }
            }
            else
            {
                // Devices without per-headstage selection enable every visible electrode type
                // unconditionally; no stored ChannelSelection is consulted.
                foreach (int electrodeId in su.MeaLayout.GetElectrodeHardwareIDs())
                {
                    MeaElectrode.EnElectrodeType electrodeType = su.MeaLayout.GetElectrodeFromHardwareID(electrodeId).ElectrodeType;
                    if (electrodeType == MeaElectrode.EnElectrodeType.RegularElectrode
                        || electrodeType == MeaElectrode.EnElectrodeType.Guard
                        || electrodeType == MeaElectrode.EnElectrodeType.MeaSense)
                    {
                        channelStateMap.Add(electrodeId, ChannelStateMap.EnChannelState.VisibleEnabled);
                    }
                    else
                    {
                        channelStateMap.Add(electrodeId, ChannelStateMap.EnChannelState.NotVisible);
                    }
                }
            }

            // The ADC group must be updated before the map is published, so that the stream
            // settings pushed by UpdateStreamSettings match the enabled hardware channels.
            ChangeAdcChannelGroup(channelStateMap, tg.AdcChannelGroups.ElectrodeChannelGroup);

            su.ChannelStateMap = channelStateMap;

            DataAcquisitionSettings.ElectrodeChannelStateMap = su.ChannelStateMap;

            UpdateStreamSettings(su);
        }

        /// <summary>
        /// Channel offset of a headstage is the sum of NumberOfElectrodeChannels of every headstage
        /// on a lower connector index; the headstage's own connector index is excluded. Example:
        /// connectors 0, 1, 2 with 32, 16 and 32 channels give offsets 0, 32 and 48. An index below
        /// all others yields 0.
        /// </summary>
        public int GetOffsetOfMe2100ScuChannels(Dictionary<string, Me2100HeadstageSetting> hs, int connectorIndex)
        {
            List<Me2100HeadstageSetting> allHeadstages = new List<Me2100HeadstageSetting>();

            // Sorting by connector index does not change the sum, because only the index
            // comparison below decides what is added.
            foreach (Me2100HeadstageSetting headstage in hs.Values.ToList().OrderBy(h => h.HeadstageConnectorIndex))
            {
                allHeadstages.Add(headstage);
            }

            int offsetOfMe2100ScuChannels = 0;

            foreach (Me2100HeadstageSetting headstage in allHeadstages)
            {
                if (headstage.HeadstageConnectorIndex < connectorIndex)
                {
                    offsetOfMe2100ScuChannels += headstage.NumberOfElectrodeChannels;
                }
            }

            return offsetOfMe2100ScuChannels;
        }

        /// <summary>
        /// Enabled means the map says VisibleEnabled; VisibleDisabled, NotVisible and IDs missing
        /// from the map all disable the channel.
        /// </summary>
        private void ChangeAdcChannelGroup(ChannelStateMap channelStateMap, AdcChannelGroup adcChannelGroup)
        {
            foreach (int availableId in adcChannelGroup.GetAvailableHardwareIDs())
            {
                if (channelStateMap.ChannelIDs.ContainsKey(availableId))
                {
                    adcChannelGroup.EnableChannel(availableId,
                        channelStateMap.ChannelIDs[availableId] == ChannelStateMap.EnChannelState.VisibleEnabled);
                }
                else
                {
                    adcChannelGroup.EnableChannel(availableId, false);
                }
            }
        }

        private void UpdateAuxiliaryChannelStateMap()
        {
            List<int> sourceElectrodeIds = sv.MeaLayout.GetElectrodeHardwareIDs();

            sv.ChannelStateMap = new ChannelStateMap();
            foreach (var id in tg.AdcChannelGroups.AnalogChannelGroup.GetAvailableHardwareIDs())
            {
                if (sourceElectrodeIds.Contains(id))
                {
                    // This indexer assumes every available analog ID found in the layout has an
                    // auxiliary configuration; a missing ID would throw.
                    var channelConfig = DataAcquisitionSettings.AuxiliaryChannelsSettings.AuxiliaryChannelConfigurations[id];
                    bool enabled = channelConfig.Enabled;
                    // Disabled auxiliary channels are stored as NotVisible, not VisibleDisabled,
                    // unlike electrode channels.
                    sv.ChannelStateMap.Add(id, enabled ? ChannelStateMap.EnChannelState.VisibleEnabled : ChannelStateMap.EnChannelState.NotVisible);
                    tg.AdcChannelGroups.AnalogChannelGroup.EnableChannel(id, enabled);
                }
                else
                {
                    tg.AdcChannelGroups.AnalogChannelGroup.EnableChannel(id, false);
                }
            }
            DataAcquisitionSettings.AuxiliaryChannelStateMap = sv.ChannelStateMap;
        }

        /// <summary>
        /// Digital channels cannot be deselected: every available ID is always enabled and visible.
        /// </summary>
        private void UpdateDigitalChannelStateMap()
        {
            sw.ChannelStateMap = new ChannelStateMap();
            foreach (var id in tg.AdcChannelGroups.DigitalChannelGroup.GetAvailableHardwareIDs())
            {
                sw.ChannelStateMap.Add(id, ChannelStateMap.EnChannelState.VisibleEnabled);
                tg.AdcChannelGroups.DigitalChannelGroup.EnableChannel(id, true);
            }
            DataAcquisitionSettings.DigitalChannelStateMap = sw.ChannelStateMap;
        }

        /// <summary>
        /// Resets the map and enables every available channel with the Default state, discarding
        /// any earlier selection for this group.
        /// </summary>
        private void InitializeChannelStateMap(SampledDataStreamSettings streamSettings, AdcChannelGroup cg)
        {
            streamSettings.ChannelStateMap = new ChannelStateMap();
            foreach (var id in cg.GetAvailableHardwareIDs())
            {
                streamSettings.ChannelStateMap.Add(id, ChannelStateMap.EnChannelState.Default);
                cg.EnableChannel(id, true);
            }
        }

        private void OnDataLoss(int  frames)
        {
            OnEvtDataLoss(frames);
        }

        private void OnDeviceError(JaldeVia.DataSource.DeviceErrorArgs e)
        {
            OnEvtDeviceError(new DeviceErrorArgs(e.TimeStamp, e.Message));
        }

        /// <summary>
        /// Electrode and analog channels are filtered by their enabled flag; digital, gyro,
        /// accelerometer and opto-stim channels are always sent to the device in full.
        /// </summary>
        private void SetSelectedChannels()
        {
            List<int> selectedChannels = new List<int>();

            foreach (var id in tg.AdcChannelGroups.ElectrodeChannelGroup.GetAvailableHardwareIDs())
            {
                if (!tg.AdcChannelGroups.ElectrodeChannelGroup.IsChannelEnabled(id))
                {
                    continue;
                }
                selectedChannels.Add(id);
            }

            foreach (var id in tg.AdcChannelGroups.AnalogChannelGroup.GetAvailableHardwareIDs())
            {
                if (tg.AdcChannelGroups.AnalogChannelGroup.IsChannelEnabled(id))
                {
                    selectedChannels.Add(id);
                }
            }

            foreach (var id in tg.AdcChannelGroups.DigitalChannelGroup.GetAvailableHardwareIDs())
            {
                selectedChannels.Add(id);
            }

            foreach (var id in tg.AdcChannelGroups.GyroChannelGroup.GetAvailableHardwareIDs())
            {
                selectedChannels.Add(id);
            }

            foreach (var id in tg.AdcChannelGroups.AccChannelGroup.GetAvailableHardwareIDs())
            {
                selectedChannels.Add(id);
            }

            foreach (var id in tg.AdcChannelGroups.OptoStimChannelGroup.GetAvailableHardwareIDs())
            {
                selectedChannels.Add(id);
            }

            tg.SetChannels(selectedChannels);
        }

        #endregion Private Methods

        #region Instrument_Implementation

        public int GetNumberOfConnectedWpaHeadstages()
        {
            if (tg != null)
            {
               return tg.WpaSettings.GetNumberofConnectedHeadstages();
            }

            return 0;
        }

        public int GetNumberOfSelectedW2100Headstages()
        {
            if (tg != null)
            {
                return tg.GetNumberOfSelectedW2100Headstages();
            }

            return 0;
        }

        public int GetNumberOfSelectedMe2100Headstages()
        {
            if (tg != null)
            {
                return tg.GetNumberOfSelectedMe2100Headstages();
            }

            return 0;
        }
        #endregion

        #region Device_Implementation

        public ResultTuple StartDataAcquisition()
        {
            ResultTuple resultTuple = CheckPreconditions();
            if (resultTuple.IsOK())
            {
                // Initializing is reported before the device starts, so listeners see it even if
                // Start fails.
                uo?.Invoke(new DaqStatusChangedEventArgs(0L, EnDaqStatus.Initializing));

                ti.DaqOverviewDisplayViewModel?.ClearElectrodeData();

                DeviceResult result = tg.Start(DataAcquisitionSettings.IsRtFeedbackOn());

                if (result.IsOK())
                {
                    if (tg.DeviceID.IsWirelessDevice() || tg.DeviceID.IsW2100Device())
                    {
                        if (DataAcquisitionSettings.IsInstrumentWindowOpen)
                        {
                            to.Enabled = true;
                        }
                    }

                    // When any selected W2100 headstage is an HS9, sg is reset to one (false,
                    // false) pair per possible time slot.
                    if (tg.DeviceID.IsW2100Device() && tg.W2100Settings.GetSelectedW2100HeadstageSettings().Any(settingsValue => settingsValue.W2100HeadstageType.HeadstageModelNumber == ConstantsLib.W2100HeadstageModelNumber.HS9))
                    {
                        sg = Enumerable.Repeat(Tuple.Create(false, false), tg.MaxTimeSlotNrForW2100MultiHeadstageMode).ToList();
                    }

                }
                else
                {
                    to.Enabled = false;
                }

                // The running flag follows the Start result, so a failed start leaves it false.
                ti.IsDataAcquisitionRunning = result.IsOK();

                return new ResultTuple(result.IsOK(), result.Message);
            }

            return resultTuple;
        }
        
        public void StopDataAcquisition()
        {
            Trace.WriteLine("Stopping branelorDataSource");

            // Finalizing carries tm, the tick of the last counted segment.
            uo?.Invoke(new DaqStatusChangedEventArgs(tm, EnDaqStatus.Finalizing));

            tg.SyncStop(DataSource.EnReasonForStop.ByHost);

            // Every data out port is told the acquisition was cancelled after the synchronous stop
            // returns.
            foreach (DataOutPort port in Ports.GetDataOutPorts())
            {
                port.SendEvtDataAcquisitionCanceled(DataOutPort.EnCancelReason.OtherReason);
            }

            if (IsW2100DataSource())
            {
                ImpedanceStateMachine(tz, ua, true);
            }
        }

        public bool IsConnected()
        {
            return tg != null && tg.IsConnected();
        }

        public void HandleRemove()
        {
            // Unsubscribing stops device events from reaching this instance after removal.
            if (th != null)
            {
                th.EvtDeviceArrival -= OnDeviceArrival;
                th.EvtDeviceRemoval -= OnDeviceRemoval;
            }
        }

        public override string GetInstrumentXmlString()
        {
            return tg.GetXmlString();
        }

        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            ResultTuple result = DataAcquisitionSettings.SettingsXmlHandler.LoadFromXmlString(xmlSettingsNodeString);
            if (result.IsOK())
            {
                // tn is set before any later step, so it stays set even if loading the
                // configuration fails afterwards.
                tn = true;

                // This is an edge case when a project gets loaded which was saved with a HS9 to a system with a HS27
                if (DataAcquisitionSettings.RealtimeFeedbackSettings != null && (DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassCutoffFrequency < DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassFilterCutoffFrequencies.Min()))
                {
                    DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassCutoffFrequency = DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassFilterCutoffFrequencies.Min();
                }

                // In older projects the BandpassFilter property was not mandatory to be defined and therefore null
                if (DataAcquisitionSettings.RealtimeFeedbackSettings != null && DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter == null)
                {
                    // Assumes BandpassFilters holds at least one entry.
                    DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter = DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilters[0];
                }
                
                // Set the InstrumentName here because when loading the project this instrument
                // might not be contained in the zip and can not be set when yaxml serializer deserializes it
                UserDefinedInstrumentName = DataAcquisitionSettings.UserDefinedName;

                if (tg.LoadConfiguration(pathToConfigFiles, pathToCustomLayouts).IsOK())
                {
                    // A connected device decides the layout logic; the saved MEA ID "Me2100" is
                    // only used when no device ID is known.
                    bool newLogic = DataAcquisitionSettings.SelectedMeaID.MeaID == "Me2100";
                    if (tg.DeviceID != null)
                    {
                        newLogic = tg.DeviceID.IsScuDevice();
                    }

                    if (DataAcquisitionSettings.SelectedMeaID.MeaID == "Wireless")
                    {
                        su.MeaLayout = GetMeaLayout(DataAcquisitionSettings.ElectrodeChannelStateMap);
                        DataAcquisitionSettings.MultiwellLayoutSettings = new MultiwellLayoutSettings();
                    }
                    else if (newLogic)
                    {
                        MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfoWithVariableOffset(CreateChannelStateMap(), out MultiLinearLayoutInfo mlli);

                        List<string> hsIds = new List<string>();
                        foreach (MeaLayoutInfo mli in DataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos
                            .Values)
                        {
                            hsIds.Add(mli.Mea.MeaID);
                        }

                        // Combines the predefined layouts of the selected headstages in dictionary
                        // order, using the offsets from CreateChannelStateMap.
                        var meaLayout = tg.MeaConfiguration.CombinePredefined(mlli, false, hsIds, "ME21Combi",
                                "ME21Combi");
                        su.MeaLayout = meaLayout;
                    }
                    else
                    {
                        su.MeaLayout = tg.MeaConfiguration.GetPredefinedMeaLayoutFromID(DataAcquisitionSettings.SelectedMeaID.MeaID);
                    }

                    if (ti != null)
                    {
                        ti.UserDefinedInstrumentName = DataAcquisitionSettings.UserDefinedName;
                        ti.InitializeMultiwellLayout(false, su.MeaLayout, DataAcquisitionSettings.MultiwellLayoutSettings, DataAcquisitionSettings.GetRtFeedbackLayoutSettings(), ButtonPanelViewModel.EnButtonPanelType.ProgressBar);
                    }
                }
                else
                {
                    // Returns the message of the successful XML load, not of the failed
                    // configuration load.
                    return ResultTuple.CreateFailTuple(result.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds layout info only for valid ME2100 serial numbers; invalid keys are skipped.
        /// </summary>
        private Branelor.MeaConfigurations.HeadstageChannelLayoutInfoList CreateChannelStateMap()
        {
            Branelor.MeaConfigurations.HeadstageChannelLayoutInfoList hclil = new Branelor.MeaConfigurations.HeadstageChannelLayoutInfoList();
            foreach (var kvp in DataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos)
            {
                int numOfChannels = kvp.Value.NumberOfElectrodeChannels;
                bool isValid = Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(kvp.Key);
                if (isValid)
                {
                    // The serial number must exist in the device's ME2100 settings, or this
                    // indexer throws.
                    int hsConnectorIndex = tg.DeviceID.Me2100Settings.HeadstageSettings[kvp.Key].HeadstageConnectorIndex;
                    if (numOfChannels > 0)
                    {
                        Branelor.MeaConfigurations.HeadstageChannelLayoutInfo hcli = new Branelor.MeaConfigurations.HeadstageChannelLayoutInfo(kvp.Key, numOfChannels, hsConnectorIndex);
                        // The offset comes from the cached settings and the layout info's
                        // connector index, while hsConnectorIndex comes from the device ID
                        // settings; both are expected to agree.
                        int offsetMe2100ScuChannels = GetOffsetOfMe2100ScuChannels(tg.Me2100Settings.HeadstageSettings, kvp.Value.HeadstageConnectorIndex);

                        for (int channelInHsIndex = 0; channelInHsIndex < numOfChannels; channelInHsIndex++)
                        {
                            Branelor.MeaConfigurations.HeadstageElectrodeInfo hei = new Branelor.MeaConfigurations.HeadstageElectrodeInfo(channelInHsIndex + offsetMe2100ScuChannels, hsConnectorIndex, Branelor.MeaConfigurations.MeaElectrode.EnElectrodeType.RegularElectrode);
                            hcli.HeadstageElectrodeInfos.Add(hei);
                        }
                        hclil.AddHeadstageChannelLayoutInfo(hcli);
                        continue;
                    }

                    // A headstage with no channels is still added with a zero count so it keeps
                    // its connector position.
                    Branelor.MeaConfigurations.HeadstageChannelLayoutInfo hcli1 = new Branelor.MeaConfigurations.HeadstageChannelLayoutInfo(kvp.Key, 0, hsConnectorIndex);
                    hclil.AddHeadstageChannelLayoutInfo(hcli1);
                }
            }
            return hclil;
        }

        #endregion Device_Implementation
    }
}

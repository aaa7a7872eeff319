/*
 * Tracks arrival and removal of the device behind m_DataSource, advances the segment counter from
 * tick events, and starts and stops acquisition. It also builds the per-stream channel state maps
 * and loads instrument settings from XML. The electrode, auxiliary and digital maps are each
 * applied to their ADC channel group through EnableChannel. SetSelectedChannels later reads those
 * enabled flags back and hands the resulting ID list to m_DataSource.SetChannels just before
 * Start, so the maps must be updated before acquisition starts. State shared across the methods
 * includes m_DataSource, the stream settings objects, DataAcquisitionSettings, the view model and
 * the timer.
 */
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
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using JaldeVia;
using Branelor.Tools;
using BranelorUserControls;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        #region Private Methods

        /// <summary>
        /// Acts only when the arrived ID matches the current source with Equals. Removal uses
        /// EqualsWithoutVirtualDevice instead. The steps run in a fixed order: merge ME2100
        /// headstage settings, reinitialize the data source, refresh the view model, report a
        /// DeviceChanged stream-settings change, then set up the sideband event tool.
        /// </summary>
        private void OnDeviceArrival(DeviceID deviceID)
        {
            if (m_DataSource != null && m_DataSource.DeviceID.Equals(deviceID))
            {
                // While m_firmwareUpdateRunning is set, arrival and removal of the current
                // device are ignored completely.
                if (m_firmwareUpdateRunning)
                {
                    return;
                }

                if (deviceID.IsScuDevice())
                {
                    // The merge needs ME2100 settings on both the arrived ID and the cached ID; if
                    // either is missing, the source keeps its current headstage selection
                    // untouched.
                    if (deviceID.Me2100Settings != null && m_DataSource.DeviceID != null && m_DataSource.DeviceID.Me2100Settings != null)
                    {
                        UpdateMe2100Settings(deviceID);
                    }
                }

                // Sample rates, additional ADC settings and the IO voltage string are refreshed
                // only when InitializeDataSource reports OK; the connection flag and the
                // stream-settings notification below run either way.
                if (InitializeDataSource(tempPath, tempFile, isTradeFair, true).IsOK())
                {
                    m_DataAcquisitionViewModel.InitSampleRates(m_DataSource.Property.SampleRates);
                    UpdateAdditionalAdcSettings();
                    m_DataAcquisitionViewModel.SetDigitalIOVoltageString(GetIfbIOVoltage());
                }

                // Wireless and W2100 devices count as connected as soon as they arrive; every
                // other device is connected only if a headstage is reported.
                if (m_DataSource.DeviceID.IsWirelessDevice() || m_DataSource.DeviceID.IsW2100Device())
                {
                    m_DataAcquisitionViewModel.IsDataAcquisitionConnected = true;
                }
                else
                {
                    m_DataAcquisitionViewModel.IsDataAcquisitionConnected = m_DataSource.DeviceID.IsHeadstageConnected();
                }

                OnStreamSettingsChanged(EnStreamSettingsChangedAction.DeviceChanged);
                M2100StimulatorBase.SetupDigitalEventTool(stgSidebandEventDetector, stimulusSidebandDataStreamSettings.MeaLayout, (InfoStreamAnalog)stimulusSidebandDataStreamSettings.InfoStream, false);
            }
        }

        /// <summary>
        /// Rescans the headstages, then compares the serial-number keys of the arrived ID with
        /// those of m_DataSource.Me2100Settings. With no common key the multi-instance selection is
        /// cleared. Otherwise a selection that no longer exists is moved to an existing key. The
        /// result is finally written back onto the source's DeviceID.
        /// </summary>
        private void UpdateMe2100Settings(DeviceID deviceID)
        {
            // The comparison below reads m_DataSource.Me2100Settings after this scan, which
            // receives isConfigured and whether the SCU runs multi-instance.
            DeviceResult deviceResult = m_DataSource.ScanForMe2100Headstages(isConfigured, m_DataSource.DeviceID.IsScuMultiInstance());

            // Becomes true on the first serial present in both sets, e.g. arrived {A, B} and
            // cached {B, C} match on B; an empty set on either side leaves it false.
            bool hasKeysInCommon = false;
            foreach (KeyValuePair<string, Me2100HeadstageSetting> idHeadstageSetting in deviceID.Me2100Settings.HeadstageSettings)
            {
                bool keyFound = false;
                foreach (KeyValuePair<string, Me2100HeadstageSetting> cachedHeadstageSetting in m_DataSource.Me2100Settings.HeadstageSettings)
                {
                    if (idHeadstageSetting.Key == cachedHeadstageSetting.Key)
                    {
                        keyFound = true;
                    }
                    if (keyFound)
                    {
                        hasKeysInCommon = true;
                        // The break leaves only the inner loop; the outer loop keeps going, but
                        // nothing can reset hasKeysInCommon to false.
                        break;
                    }
                }
            }

            if (!hasKeysInCommon)
            {
                m_DataSource.Me2100Settings.SelectedMultiInstanceSerialNumber = string.Empty;
            }
            else
            {
                // The Count check keeps First() from throwing on an empty dictionary. Example:
                // keys {X, Y} with selected "Z" switch the selection to whichever key the
                // dictionary enumerates first.
                if (m_DataSource.Me2100Settings.HeadstageSettings.Count > 0 && !m_DataSource.Me2100Settings.HeadstageSettings.ContainsKey(m_DataSource.Me2100Settings.SelectedMultiInstanceSerialNumber))
                {
                    m_DataSource.Me2100Settings.SelectedMultiInstanceSerialNumber = m_DataSource.Me2100Settings.HeadstageSettings.Keys.First();
                }

            }
            // The DeviceID is assigned the object returned by Copy(), not the source's own
            // settings reference.
            m_DataSource.DeviceID.Me2100Settings = m_DataSource.Me2100Settings.Copy();

        }

        /// <summary>
        /// Marks the device disconnected, stops the status timer and switches realtime feedback
        /// flags off. The data source object itself is left in place. As on arrival, nothing
        /// happens while a firmware update runs.
        /// </summary>
        private void OnDeviceRemoval(DeviceID deviceID)
        {
            if (m_DataSource != null && m_DataSource.DeviceID.EqualsWithoutVirtualDevice(deviceID))
            {
                if (m_firmwareUpdateRunning)
                {
                    return;
                }

                m_DataAcquisitionViewModel.IsDataAcquisitionConnected = false;

                // This is the same timer StartDataAcquisition enables for wireless and W2100
                // devices when the instrument window is open.
                timer.Enabled = false;

                if (m_DataSource.DeviceID.IsRealtimeFeedbackAvailable())
                {
                    m_DataAcquisitionViewModel.RealtimeFeedbackViewModel.RealtimeFeedbackOn = false;
                    m_DataAcquisitionViewModel.RealtimeFeedbackViewModel.FeedbackFirmwareUploadSucceeded = false;
                }
            }
        }

        /// <summary>
        /// Tick is divided by 1,000,000 to get whole segments; m_nextDataToConsume advances by one
        /// only when the tick is past the next segment, e.g. with m_nextDataToConsume = 3 a tick of
        /// 5,200,000 gives 5 &gt; 4 and raises m_nextDataToConsume to 4.
        /// </summary>
        private void OnSegmentTick(JaldeVia.DataSource.SegmentTickEventArgs obj)
        {
            long segment = obj.Tick / 1000000;
            long nextSegment = m_nextDataToConsume + 1;
            // The comparison is strict and advances by only one per tick, even after a jump: with
            // m_nextDataToConsume = 3, a tick of 9,000,000 gives 9 > 4 but only raises the counter
            // to 4.
            if (segment > nextSegment)
            {
                m_nextDataToConsume++;
                // The raw tick is kept so StopDataAcquisition can report it with the Finalizing
                // status.
                m_lastBlockCounter = obj.Tick;

                OnEvtDataSegmentTick(m_nextDataToConsume);
            }
        }

        /// <summary>
        /// Builds a fresh hardware-ID-to-state map with one branch per device family: W2100, SCU
        /// (ME2100), or any other device. The map is applied to the electrode ADC group and stored
        /// in both the stream settings and DataAcquisitionSettings before UpdateStreamSettings
        /// runs. When headstageLayoutChange is true, every channel of the headstage whose key
        /// equals serialNumber is selected first.
        /// </summary>
        private void UpdateElectrodeChannelStateMap(string serialNumber, bool headstageLayoutChange)
        {
            ChannelStateMap channelStateMap = new ChannelStateMap();
            bool isW2100Device = m_DataSource.DeviceID.IsW2100Device();

            if (isW2100Device)
            {
                // Headstages not selected add no entries, so ChangeAdcChannelGroup later disables
                // all their hardware IDs.
                foreach (KeyValuePair<string, WpaSetting> setting in m_DataSource.W2100Settings.Settings)
                {
                    if (!setting.Value.W2100Selected)
                    {
                        continue;
                    }
                    // In multi-headstage mode only the IDs laid out for this serial number are
                    // accepted; otherwise every electrode ID of the layout is.
                    List<int> layoutHardwareIDs = m_DataSource.W2100Settings.MultiHeadstageMode ? rawElectrodeStreamSettings.MeaLayout.GetW2100MultiwellHardwareIDsForSerialNumber(setting.Key) : rawElectrodeStreamSettings.MeaLayout.GetElectrodeHardwareIDs();

                    // Each time slot spans 32 hardware IDs, e.g. slot 2, channel index 5 gives ID
                    // 69.
                    int channelHardwareIDOffset = setting.Value.W2100TimeSlotNumber * 32;

                    for (int index = 0; index < setting.Value.ChannelSelection.Count; index++)
                    {
                        if (headstageLayoutChange && setting.Key == serialNumber)
                        {
                            // Selection is forced before the layout check, so channels missing
                            // from the layout are set to selected as well.
                            setting.Value.ChannelSelection[index] = true;
                        }

                        int channelHardwareID = index + channelHardwareIDOffset;
                        // IDs absent from the layout get no map entry at all, which the ADC group
                        // treats as disabled.
                        if (!layoutHardwareIDs.Contains(channelHardwareID))
                        {
                            continue;
                        }
                        MeaElectrode.EnElectrodeType electrodeType = rawElectrodeStreamSettings.MeaLayout.GetElectrodeFromHardwareID(channelHardwareID).ElectrodeType;
                        // Only recording electrodes (also those that stimulate or are a
                        // reference) stay visible; every other electrode type is kept in the map
                        // as NotVisible, so it is disabled at the ADC group.
                        if (electrodeType == MeaElectrode.EnElectrodeType.Recording || electrodeType == MeaElectrode.EnElectrodeType.RecordingStimulation || electrodeType == MeaElectrode.EnElectrodeType.RecordingReference)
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
            else if (m_DataSource.DeviceID.IsScuDevice())
            {
                foreach (KeyValuePair<string, Me2100HeadstageSetting> deviceHeadstageSetting in m_DataSource.Me2100Settings.HeadstageSettings)
                {
                    if (!deviceHeadstageSetting.Value.Selected)
                    {
                        continue;
                    }

                    // The choice is the reverse of the W2100 branch's flag check: without
                    // multi-instance the IDs are limited to this serial number, with
                    // multi-instance all electrode IDs are accepted.
                    List<int> electrodeHardwareIds = !m_DataSource.DeviceID.IsScuMultiInstance() ? rawElectrodeStreamSettings.MeaLayout.GetW2100MultiwellHardwareIDsForSerialNumber(deviceHeadstageSetting.Key) : rawElectrodeStreamSettings.MeaLayout.GetElectrodeHardwareIDs();

                    // Calculate Offset of channelHardwareIDs in case of ME2100
                    // Scu-MultiInstance-HWs physical channels are already arranged so no calculation is needed
                    int offsetOfMe2100ScuChannels;
                    if (!m_DataSource.DeviceID.IsScuMultiInstance())
                    {
                        // The offset is the sum of channel counts on lower connector indices; see
                        // GetOffsetOfMe2100ScuChannels for a worked value.
                        offsetOfMe2100ScuChannels = GetOffsetOfMe2100ScuChannels(m_DataSource.Me2100Settings.HeadstageSettings, deviceHeadstageSetting.Value.HeadstageConnectorIndex);
                    }
                    else
                    {
                        offsetOfMe2100ScuChannels = 0;
                    }

                    for (int channelInHeadstageIndex = 0; channelInHeadstageIndex < deviceHeadstageSetting.Value.ChannelSelection.Count; ++channelInHeadstageIndex)
                    {
                        if (headstageLayoutChange && deviceHeadstageSetting.Key == serialNumber)
                        {
                            deviceHeadstageSetting.Value.ChannelSelection[channelInHeadstageIndex] = true;
                        }

                        var hardwareIdOfChannel = channelInHeadstageIndex + offsetOfMe2100ScuChannels;
                        if (!electrodeHardwareIds.Contains(hardwareIdOfChannel))
                        {
                            continue;
                        }

                        MeaElectrode.EnElectrodeType electrodeType = rawElectrodeStreamSettings.MeaLayout.GetElectrodeFromHardwareID(hardwareIdOfChannel).ElectrodeType;
                        if (electrodeType == MeaElectrode.EnElectrodeType.Recording
                            || electrodeType == MeaElectrode.EnElectrodeType.RecordingStimulation
                            || electrodeType == MeaElectrode.EnElectrodeType.RecordingReference)
                        {
                            // The same state rule applies as for W2100: a selected recording-type
                            // channel is VisibleEnabled, an unselected one is VisibleDisabled.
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
                // No per-channel selection exists here: every layout electrode is entered, enabled
                // if it is a recording type and NotVisible otherwise.
                foreach (int electrodeId in rawElectrodeStreamSettings.MeaLayout.GetElectrodeHardwareIDs())
                {
                    MeaElectrode.EnElectrodeType electrodeType = rawElectrodeStreamSettings.MeaLayout.GetElectrodeFromHardwareID(electrodeId).ElectrodeType;
                    if (electrodeType == MeaElectrode.EnElectrodeType.Recording
                        || electrodeType == MeaElectrode.EnElectrodeType.RecordingStimulation
                        || electrodeType == MeaElectrode.EnElectrodeType.RecordingReference)
                    {
                        channelStateMap.Add(electrodeId, ChannelStateMap.EnChannelState.VisibleEnabled);
                    }
                    else
                    {
                        channelStateMap.Add(electrodeId, ChannelStateMap.EnChannelState.NotVisible);
                    }
                }
            }

            // The group is updated before the map is stored; SetSelectedChannels later reads the
            // enabled flags from this group, not from the map.
            ChangeAdcChannelGroup(channelStateMap, m_DataSource.AdcChannelGroups.ElectrodeChannelGroup);

            rawElectrodeStreamSettings.ChannelStateMap = channelStateMap;

            // Both settings objects now refer to the same map instance assigned just above.
            DataAcquisitionSettings.ElectrodeChannelStateMap = rawElectrodeStreamSettings.ChannelStateMap;

            UpdateStreamSettings(rawElectrodeStreamSettings);
        }

        /// <summary>
        /// Adds up NumberOfElectrodeChannels of every headstage whose connector index is strictly
        /// below connectorIndex. Example: connectors 0, 1 and 2 with 32, 16 and 32 channels give 48
        /// for connectorIndex 2 and 0 for connectorIndex 0. A headstage on the same index is not
        /// counted, and an empty dictionary gives 0.
        /// </summary>
        public int GetOffsetOfMe2100ScuChannels(Dictionary<string, Me2100HeadstageSetting> hs, int connectorIndex)
        {
            List<Me2100HeadstageSetting> allHeadstages = new List<Me2100HeadstageSetting>();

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
        /// Each hardware ID the group offers is enabled only when the map holds it as
        /// VisibleEnabled. VisibleDisabled, NotVisible and missing IDs are all disabled. Map IDs
        /// the group does not offer are ignored.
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

        /// <summary>
        /// For each analog ID the group offers that is also in the analog layout, the stored
        /// auxiliary configuration decides the state. An enabled channel becomes VisibleEnabled; a
        /// disabled one becomes NotVisible rather than VisibleDisabled. IDs outside the layout are
        /// disabled and kept out of the map.
        /// </summary>
        private void UpdateAuxiliaryChannelStateMap()
        {
            List<int> sourceElectrodeIds = analogStreamSettings.MeaLayout.GetElectrodeHardwareIDs();

            analogStreamSettings.ChannelStateMap = new ChannelStateMap();
            foreach (var id in m_DataSource.AdcChannelGroups.AnalogChannelGroup.GetAvailableHardwareIDs())
            {
                if (sourceElectrodeIds.Contains(id))
                {
                    // Precondition: AuxiliaryChannelConfigurations must hold an entry for every ID
                    // that is both available and in the layout.
                    var channelConfig = DataAcquisitionSettings.AuxiliaryChannelsSettings.AuxiliaryChannelConfigurations[id];
                    bool enabled = channelConfig.Enabled;
                    analogStreamSettings.ChannelStateMap.Add(id, enabled ? ChannelStateMap.EnChannelState.VisibleEnabled : ChannelStateMap.EnChannelState.NotVisible);
                    m_DataSource.AdcChannelGroups.AnalogChannelGroup.EnableChannel(id, enabled);
                }
                else
                {
                    m_DataSource.AdcChannelGroups.AnalogChannelGroup.EnableChannel(id, false);
                }
            }
            DataAcquisitionSettings.AuxiliaryChannelStateMap = analogStreamSettings.ChannelStateMap;
        }

        /// <summary>
        /// Digital channels have no user selection: every available ID is entered as VisibleEnabled
        /// and enabled in the group.
        /// </summary>
        private void UpdateDigitalChannelStateMap()
        {
            digitalStreamSettings.ChannelStateMap = new ChannelStateMap();
            foreach (var id in m_DataSource.AdcChannelGroups.DigitalChannelGroup.GetAvailableHardwareIDs())
            {
                digitalStreamSettings.ChannelStateMap.Add(id, ChannelStateMap.EnChannelState.VisibleEnabled);
                m_DataSource.AdcChannelGroups.DigitalChannelGroup.EnableChannel(id, true);
            }
            DataAcquisitionSettings.DigitalChannelStateMap = digitalStreamSettings.ChannelStateMap;
        }

        /// <summary>
        /// Resets the map to Default for every ID the group offers and enables them all; unlike the
        /// update methods it does not copy the map into DataAcquisitionSettings.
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

        /// <summary>
        /// Rewraps the data source's timestamp and message in this instrument's DeviceErrorArgs
        /// before raising the event.
        /// </summary>
        private void OnDeviceError(JaldeVia.DataSource.DeviceErrorArgs e)
        {
            OnEvtDeviceError(new DeviceErrorArgs(e.TimeStamp, e.Message));
        }

        /// <summary>
        /// Collects the channel IDs to acquire in this order: enabled electrodes, enabled analog
        /// channels, then every digital, gyro, acceleration and opto-stimulation ID regardless of
        /// enabled state. The enabled flags come from the ADC groups, so the channel state maps
        /// must already have been applied when this runs.
        /// </summary>
        private void SetSelectedChannels()
        {
            List<int> selectedChannels = new List<int>();

            foreach (var id in m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.GetAvailableHardwareIDs())
            {
                if (!m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.IsChannelEnabled(id))
                {
                    continue;
                }
                selectedChannels.Add(id);
            }

            foreach (var id in m_DataSource.AdcChannelGroups.AnalogChannelGroup.GetAvailableHardwareIDs())
            {
                if (m_DataSource.AdcChannelGroups.AnalogChannelGroup.IsChannelEnabled(id))
                {
                    selectedChannels.Add(id);
                }
            }

            foreach (var id in m_DataSource.AdcChannelGroups.DigitalChannelGroup.GetAvailableHardwareIDs())
            {
                selectedChannels.Add(id);
            }

            foreach (var id in m_DataSource.AdcChannelGroups.GyroChannelGroup.GetAvailableHardwareIDs())
            {
                selectedChannels.Add(id);
            }

            foreach (var id in m_DataSource.AdcChannelGroups.AccChannelGroup.GetAvailableHardwareIDs())
            {
                selectedChannels.Add(id);
            }

            foreach (var id in m_DataSource.AdcChannelGroups.OptoStimChannelGroup.GetAvailableHardwareIDs())
            {
                selectedChannels.Add(id);
            }

            m_DataSource.SetChannels(selectedChannels);
        }

        #endregion Private Methods

        #region Instrument_Implementation

        /// <summary>
        /// Each of the three headstage counters returns 0 when there is no data source and
        /// otherwise asks the data source.
        /// </summary>
        public int GetNumberOfConnectedWpaHeadstages()
        {
            if (m_DataSource != null)
            {
               return m_DataSource.WpaSettings.GetNumberofConnectedHeadstages();
            }

            return 0;
        }

        public int GetNumberOfSelectedW2100Headstages()
        {
            if (m_DataSource != null)
            {
                return m_DataSource.GetNumberOfSelectedW2100Headstages();
            }

            return 0;
        }

        public int GetNumberOfSelectedMe2100Headstages()
        {
            if (m_DataSource != null)
            {
                return m_DataSource.GetNumberOfSelectedMe2100Headstages();
            }

            return 0;
        }
        #endregion

        #region Device_Implementation

        /// <summary>
        /// A failed sample-rate check returns at once, with no status event and no device call.
        /// Otherwise the method raises Initializing with timestamp 0, clears the overview, sends
        /// the channel list and starts the source with the realtime feedback flag. The timer and
        /// the running flag follow the start result.
        /// </summary>
        public ResultTuple StartDataAcquisition()
        {
            ResultTuple resultTuple = CheckSampleRateForDeviceID();
            if (resultTuple.IsOK())
            {
                EvtStatusChanged?.Invoke(new DaqStatusChangedEventArgs(0L, EnDaqStatus.Initializing));

                m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel?.ClearElectrodeData();

                // The device is asked for the channels that are enabled now.
                SetSelectedChannels();
                DeviceResult result = m_DataSource.Start(DataAcquisitionSettings.IsRtFeedbackOn());

                if (result.IsOK())
                {
                    if (m_DataSource.DeviceID.IsWirelessDevice() || m_DataSource.DeviceID.IsW2100Device())
                    {
                        if (DataAcquisitionSettings.IsInstrumentWindowOpen)
                        {
                            timer.Enabled = true;
                        }
                    }

                    // When any selected W2100 headstage stimulates with current, the low current flags are reset to one (false,
                    // false) pair per possible time slot.
                    if (m_DataSource.DeviceID.IsW2100Device() && m_DataSource.W2100Settings.GetSelectedW2100HeadstageSettings().Any(settingsValue => settingsValue.W2100HeadstageType == Branelor.Usb.HeadStageIDType.HeadstageTypeEnum.CURRENT_STIMULATION_HS))
                    {
                        m_certainTimePoint = Enumerable.Repeat(Tuple.Create(false, false), m_DataSource.MaxTimeSlotNrForW2100MultiHeadstageMode).ToList();
                    }

                }
                else
                {
                    timer.Enabled = false;
                }

                // Set on success and failure alike, so the view always matches the outcome of
                // Start.
                m_DataAcquisitionViewModel.IsDataAcquisitionRunning = result.IsOK();

                return new ResultTuple(result.IsOK(), result.Message);
            }

            return resultTuple;
        }
        
        /// <summary>
        /// Raises Finalizing before stopping the source. After the stop returns, every data-out
        /// port is told the acquisition was cancelled manually, and W2100 sources then have their
        /// warning and error timestamps passed to CalculateRatio.
        /// </summary>
        public void StopDataAcquisition()
        {
            Trace.WriteLine("Stopping branelorDataSource");

            // Finalizing carries m_lastBlockCounter, the tick of the last counted segment.
            EvtStatusChanged?.Invoke(new DaqStatusChangedEventArgs(m_lastBlockCounter, EnDaqStatus.Finalizing));

            m_DataSource.SyncStop(DataSource.EnReasonForStop.DacqStopped);

            foreach (DataOutPort port in Ports.GetDataOutPorts())
            {
                port.SendEvtDataAcquisitionCanceled(DataOutPort.EnCancelReason.ManualStop);
            }

            if (IsW2100DataSource())
            {
                CalculateRatio(m_vidiomWarningTimestampsElectrophy, m_vidiomErrorTimestampsElectrophy, true);
            }
        }

        public bool IsConnected()
        {
            return m_DataSource != null && m_DataSource.IsConnected();
        }

        /// <summary>
        /// Only detaches the arrival and removal handlers from the manager; after this, device
        /// events from that manager no longer reach this instance.
        /// </summary>
        public void HandleRemove()
        {
            if (m_ManagerInstance != null)
            {
                m_ManagerInstance.EvtDeviceArrival -= OnDeviceArrival;
                m_ManagerInstance.EvtDeviceRemoval -= OnDeviceRemoval;
            }
        }

        /// <summary>
        /// Unlike IsConnected there is no null check, so m_DataSource must exist when this is
        /// called.
        /// </summary>
        public override string GetInstrumentXmlString()
        {
            return m_DataSource.GetXmlString();
        }

        /// <summary>
        /// Failed XML loading returns that result unchanged. On success the method repairs
        /// realtime-feedback filter values, copies the instrument name and loads the MEA
        /// configuration. It then picks one of three layouts: the wireless one for "Wireless", a
        /// combined ME2100 layout, or a predefined layout by MEA ID.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles, string pathToCustomLayouts)
        {
            ResultTuple result = DataAcquisitionSettings.SettingsXmlHandler.LoadFromXmlString(xmlSettingsNodeString);
            if (result.IsOK())
            {
                // isConfigured is set before any later step, so it stays set even if loading the
                // configuration fails afterwards.
                isConfigured = true;

                // This is an edge case when a project gets loaded which was saved with a HS9 to a system with a HS27
                if (DataAcquisitionSettings.RealtimeFeedbackSettings != null && (DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassCutoffFrequency < DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassFilterCutoffFrequencies.Min()))
                {
                    // The stored cutoff is raised to the smallest offered value, e.g. offered
                    // {100, 200, 300} and stored 50 give 100; values at or above the minimum stay.
                    DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassCutoffFrequency = DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassFilterCutoffFrequencies.Min();
                }

                // In older projects the BandpassFilter property was not mandatory to be defined and therefore null
                if (DataAcquisitionSettings.RealtimeFeedbackSettings != null && DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter == null)
                {
                    // Precondition: BandpassFilters must contain at least one entry, since the
                    // first one is taken.
                    DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter = DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilters[0];
                }
                
                // Set the InstrumentName here because when loading the project this instrument
                // might not be contained in the zip and can not be set when yaxml serializer deserializes it
                UserDefinedInstrumentName = DataAcquisitionSettings.UserDefinedName;

                if (m_DataSource.LoadConfiguration(pathToConfigFiles, pathToCustomLayouts).IsOK())
                {
                    // The saved MEA ID decides only while no device is known; with a DeviceID, the
                    // device type overrides it, so a saved "Me2100" with a non-SCU device takes
                    // the predefined branch.
                    bool newLogic = DataAcquisitionSettings.SelectedMeaID.MeaID == "Me2100";
                    if (m_DataSource.DeviceID != null)
                    {
                        newLogic = m_DataSource.DeviceID.IsScuDevice();
                    }

                    // "Wireless" is tested first, so it wins even when newLogic is true; the
                    // multiwell settings are then replaced by a new default instance.
                    if (DataAcquisitionSettings.SelectedMeaID.MeaID == "Wireless")
                    {
                        rawElectrodeStreamSettings.MeaLayout = SetLayoutWireless(DataAcquisitionSettings.ElectrodeChannelStateMap);
                        DataAcquisitionSettings.MultiwellLayoutSettings = new MultiwellLayoutSettings();
                    }
                    else if (newLogic)
                    {
                        // The headstage channel list from CreateChannelStateMap is turned into a
                        // MultiLinearLayoutInfo returned through the out parameter.
                        MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfoWithVariableOffset(CreateChannelStateMap(), out MultiLinearLayoutInfo mlli);

                        List<string> hsIds = new List<string>();
                        // Headstage MEA IDs are gathered in the dictionary's enumeration order and
                        // passed to CombinePredefined together with the multi-linear info.
                        foreach (MeaLayoutInfo mli in DataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos
                            .Values)
                        {
                            hsIds.Add(mli.Mea.MeaID);
                        }

                        var meaLayout = m_DataSource.MeaConfiguration.CombinePredefined(mlli, false, hsIds, "ME21Combi",
                                "ME21Combi");
                        rawElectrodeStreamSettings.MeaLayout = meaLayout;
                    }
                    else
                    {
                        rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetPredefinedMeaLayoutFromID(DataAcquisitionSettings.SelectedMeaID.MeaID);
                    }

                    // Without a view model the layout is still stored in the stream settings; only
                    // the display initialization is skipped.
                    if (m_DataAcquisitionViewModel != null)
                    {
                        m_DataAcquisitionViewModel.UserDefinedInstrumentName = DataAcquisitionSettings.UserDefinedName;
                        m_DataAcquisitionViewModel.InitializeMultiwellLayout(false, rawElectrodeStreamSettings.MeaLayout, DataAcquisitionSettings.MultiwellLayoutSettings, DataAcquisitionSettings.GetRtFeedbackLayoutSettings(), ButtonPanelViewModel.EnButtonPanelType.ProgressBar);
                    }
                }
                else
                {
                    // Once isConfigured is set, a failed configuration load still leaves it set
                    // while this failure tuple is returned.
                    return ResultTuple.CreateFailTuple(result.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a HeadstageChannelLayoutInfoList with one entry per headstage whose key is a
        /// valid ME2100 serial number; other keys are skipped. Headstages with channels get one
        /// Recording electrode per channel, numbered from that headstage's offset. Headstages
        /// without channels are listed with a count of 0.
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
                    // Precondition: m_DataSource.DeviceID.Me2100Settings must contain every valid
                    // serial from the selected layouts, or this lookup fails.
                    int hsConnectorIndex = m_DataSource.DeviceID.Me2100Settings.HeadstageSettings[kvp.Key].HeadstageConnectorIndex;
                    if (numOfChannels > 0)
                    {
                        Branelor.MeaConfigurations.HeadstageChannelLayoutInfo hcli = new Branelor.MeaConfigurations.HeadstageChannelLayoutInfo(kvp.Key, numOfChannels, hsConnectorIndex);
                        // The offset is taken from m_DataSource.Me2100Settings with the layout's
                        // own connector index, e.g. offset 48 and 32 channels give electrode IDs
                        // 48 to 79.
                        int offsetMe2100ScuChannels = GetOffsetOfMe2100ScuChannels(m_DataSource.Me2100Settings.HeadstageSettings, kvp.Value.HeadstageConnectorIndex);

                        for (int channelInHsIndex = 0; channelInHsIndex < numOfChannels; channelInHsIndex++)
                        {
                            // Every electrode is typed Recording, so all of them pass the
                            // recording-type filter in UpdateElectrodeChannelStateMap.
                            Branelor.MeaConfigurations.HeadstageElectrodeInfo hei = new Branelor.MeaConfigurations.HeadstageElectrodeInfo(channelInHsIndex + offsetMe2100ScuChannels, hsConnectorIndex, Branelor.MeaConfigurations.MeaElectrode.EnElectrodeType.Recording);
                            hcli.HeadstageElectrodeInfos.Add(hei);
                        }
                        hclil.AddHeadstageChannelLayoutInfo(hcli);
                        // Skips the zero-channel entry below, so each headstage is added only
                        // once.
                        continue;
                    }

                    Branelor.MeaConfigurations.HeadstageChannelLayoutInfo hcli1 = new Branelor.MeaConfigurations.HeadstageChannelLayoutInfo(kvp.Key, 0, hsConnectorIndex);
                    hclil.AddHeadstageChannelLayoutInfo(hcli1);
                }
            }
            return hclil;
        }

        #endregion Device_Implementation
    }
}

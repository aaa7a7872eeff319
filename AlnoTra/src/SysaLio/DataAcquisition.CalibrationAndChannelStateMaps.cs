/*
 * Maps calibration values, reference-electrode modes and channel selections onto the acquisition
 * stream settings, the hardware channel groups and the display view model of the DataAcquisition
 * instrument. Public calls write into rawElectrodeStreamSettings and DaqDisplayViewModel, then
 * call ApplySettings or raise layout events so that dependent components pick up the change.
 * SynchronizeLayoutAndSettings replays a whole MEA layout onto settings and view model in a fixed
 * order, ending with the MeaLayoutApplied notification. The nested DacqChannelStateMapHelper works
 * out, per device family, which feedback, sideband, PELTAVIK quality and SCU channel IDs to
 * select. It then rewrites each stream's ChannelStateMap so those IDs become Selected and every
 * other existing ID becomes None. The sideband and SCU ID ranges are counted from the same base
 * (HS1 + HS2 + IF channel counts + 1) that the feedback channel uses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Microsoft.Win32;
using Xceed.Wpf.Toolkit;
using YAXLib;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Label = System.Windows.Controls.Label;
using MessageBox = System.Windows.MessageBox;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using AlnoTra.SysaLio.DaqConfiguration;
using AlnoTra.SysaLio.DigitalOut;


using GalteLio;
using GalteLio.InstrumentManagement;
using GalteLio.Layout;
using GalteLio.Numerics;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using NorneMex.Utilities;

using BranelorUserControls;
using BranelorWpfTools;
using CalibFileHandling;
using Syncfusion.Windows.Tools.Controls;
using Timer = System.Timers.Timer;

namespace AlnoTra.SysaLio
{
    /// <summary>
    ///   Hardware data acquisition and display.
    /// </summary>
    public partial class DataAcquisition : DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        private const decimal DecimalScaleFactor = 10000m;

        public void Me2100ReferenceElectrodeModeChanged(int hsIndex, int hsConnectorIndex, EnMe2100ReferenceElectrodeSwitchPosition newMe2100ReferenceElectrodeSwitchPosition,
            EnMe2100ReferenceElectrodeMode me2100ReferenceElectrodeMode)
        {
            // The helper returns -1 when no hardware ID matches the switch position on this
            // layout. In that case subtraction is reported as off and the method returns before
            // any channel state or layout is touched.
            int hwIDFromMe2100ReferenceElectrodeSwitchPosition =Me2100ReferenceElectrodeHelper.GetHwIDFromMe2100ReferenceElectrodeSwitchPosition(hsIndex, newMe2100ReferenceElectrodeSwitchPosition, rawElectrodeStreamSettings.MeaLayout);
            if (hwIDFromMe2100ReferenceElectrodeSwitchPosition == -1)
            {
                EvtMe2100ReferenceElectrodeSubtractionStatusChanged?.Invoke(new Me2100ReferenceElectrodeSubtractionStatusEventArgs(m_DataSource.DeviceID, hsConnectorIndex, false));
                return;
            }

            // Only Off and SubtractOn change the channel. Any other mode value leaves the channel
            // alone but still falls through to the layout refresh and event below.
            switch (me2100ReferenceElectrodeMode)
            {
                case EnMe2100ReferenceElectrodeMode.Off:
                    {
                        // In Off mode the reference channel goes back to being an ordinary
                        // recorded channel: it is marked Selected in the map and enabled in the
                        // hardware electrode group.
                        rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[hwIDFromMe2100ReferenceElectrodeSwitchPosition] = ChannelStateMap.EnChannelState.Selected;
                        m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(
               hwIDFromMe2100ReferenceElectrodeSwitchPosition, true);
                        EvtMe2100ReferenceElectrodeSubtractionStatusChanged?.Invoke(new Me2100ReferenceElectrodeSubtractionStatusEventArgs(m_DataSource.DeviceID, hsConnectorIndex, false));
                        break;
                    }
                case EnMe2100ReferenceElectrodeMode.SubtractOn:
                    {
                        // In SubtractOn mode the channel is marked Reference and disabled in the
                        // hardware group. It therefore stops being acquired as data, and
                        // IsChannelSelectedForAcquisition returns false for it.
                        rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[hwIDFromMe2100ReferenceElectrodeSwitchPosition] = ChannelStateMap.EnChannelState.Reference;
                        m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hwIDFromMe2100ReferenceElectrodeSwitchPosition, false);
                        EvtMe2100ReferenceElectrodeSubtractionStatusChanged?.Invoke(new Me2100ReferenceElectrodeSubtractionStatusEventArgs(m_DataSource.DeviceID, hsConnectorIndex, true));
                        break;
                    }
            }

            // The state map and the channel group have already been changed at this point, so the
            // layout handling and the event below see the new reference channel.
            HandleIntrinsicMeaLayoutChanges();

            // This passes 0 as the array index, whereas SynchronizeLayoutAndSettings passes
            // m_DataAcquisitionViewModel.SelectedArrayIndex.
            GalteLio.InstrumentManagement.MeaLayoutChangedEventArgs meaLayoutChangedEventArgs = new GalteLio.InstrumentManagement.MeaLayoutChangedEventArgs(m_DataSource.DeviceID, rawElectrodeStreamSettings.MeaLayout, 0);

            this.OnEvtMeaLayoutChanged(meaLayoutChangedEventArgs);

        }

        public void CalcAbsoluteThresholdsFromStatistics(bool calculateRisingThresholds, bool calculateFallingThresholds)
        {
            // Thresholds come from the electrodeStatistics gathered during a pre-recording. Either
            // direction can be skipped through its flag.
            DacqRtFeedback.CalculateDetectionThresholdsFromPreRecording(calculateRisingThresholds, calculateFallingThresholds, electrodeStatistics);
        }

        public void SetGe2100Parameters(string hs, GE2100CalibValues ge2100CalibValues)
        {
            // The values go to the data source first, so the layout update that follows can read
            // them back for this headstage.
            m_DataSource.SetGe2100HwCalibrationValues(hs, ge2100CalibValues);
            UpdateGe2100ParamsInAllMeaLayouts(hs);
        }


        /// <summary>
        /// Retrieves the GE-2100 calibration-settings of the given head-stage.
        /// </summary>
        /// <param name="hs">The head-stage '#1' or '#2'.</param>
        /// <returns></returns>
        public (int adcOnHeadstage, GE2100CalibValues) GetGe2100CalibSettings(string hs)
        {
            // Re-reads the GE-2100 parameters from the data source before the lookup, so the
            // returned tuple reflects the current device values rather than a cached copy.
            m_DataSource.GetGE2100Params();

            return m_DataSource.GE2100CalibSettings.Ge2100Calib[hs];
        }

        /// <summary>
        /// Sets the conversion factors and offsets of the selected channels (in order of locations of CalibFiles on FileSystem).
        /// </summary>
        /// <param name="channelInfos"> List of calibration values </param>
        public void SetConversionFactorAndOffset(List<CalibFileListerDialog.ChannelInfo> channelInfos)
        {
            foreach (var channel in channelInfos)
            {
                // A calibration entry is applied only when its channel ID is currently selected
                // for acquisition and appears exactly once. Entries for unselected or unknown
                // channels are skipped silently.
                var selectedChannelsWithSameId = rawElectrodeStreamSettings.ChannelStateMap.GetSelectedChannelIDs().Where(id => id == channel.ID);
                if (selectedChannelsWithSameId.Count() == 1)
                {
                    Branelor.DataStream.InfoChannel ich = ((Branelor.DataStream.InfoStreamAnalog)rawElectrodeStreamSettings.InfoStream).Entities.GetItem(channel.ID);

                    ich.Offset = channel.OffsetAdc.Value;

                    // The voltage-per-digit mantissa is scaled by 10^(12 + exponent). For example,
                    // 1.23456 with exponent -9 gives 1.23456 × 10^3 = 1234.56.
                    double convFactor = channel.ElectrodeVoltagePerDigit.Value * System.Math.Pow(10, 12 + channel.ElectrodeVoltagePerDigit.Exponent);
                    // Rounds half away from zero before the int cast truncates. 1234.56 + 0.5 =
                    // 1235.06 gives 1235, and -1234.56 - 0.5 = -1235.06 gives -1235.
                    ich.ConversionFactor = (int)(convFactor + 0.5 * Math.Sign(convFactor));
                    // The display keeps the unrounded factor divided by 10^6, so 1234.56 is stored
                    // as 0.00123456, together with the raw ADC offset.
                    m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.CalibrationData[channel.ID] = new ChannelCalibrationData(convFactor / 1000000, channel.OffsetAdc.Value);
                }
            }

            // This is copied after the loop, so the display gets the flag stored in
            // rawElectrodeStreamSettings as well as the new calibration data.
            m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.Ge2100OffsetCorrection = rawElectrodeStreamSettings.Ge2100OffsetCorrection;

            // Called once after every channel is updated, so a single
            // ConversionFactorAndOffsetsChanged notification covers the whole list.
            ApplySettings(EnStreamSettingsChangedAction.ConversionFactorAndOffsetsChanged);
        }

        /// <summary>
        /// Toggles GE-2100 offset correction and moves every existing spike threshold by conversion
        /// factor × offset, so thresholds stay at the same physical level after the shift.
        /// </summary>
        public void SetGe2100OffsetCorrection(bool ge2100OffsetCorrection)
        {
            // The view model flag is written before the loops below, and they read this flag to
            // choose the direction of the shift.
            m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.Ge2100OffsetCorrection = ge2100OffsetCorrection;
            rawElectrodeStreamSettings.Ge2100OffsetCorrection = ge2100OffsetCorrection;
            // Update Thresholds,accordingly
            var fallingKeys = new List<int>(m_DataAcquisitionViewModel.DaqDisplayViewModel.arraySpikeThresholds.FallingThresholdValue.Keys);
            foreach (int key in fallingKeys)
            {
                // With correction now off, factor × offset is added; with it on, the same amount
                // is subtracted. For a factor of 0.1 and an offset of 50, switching on lowers the
                // threshold by 5. Each key must have an entry in CalibrationData.
                m_DataAcquisitionViewModel.DaqDisplayViewModel.arraySpikeThresholds.FallingThresholdValue[key] += !m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.Ge2100OffsetCorrection ? (decimal)m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.CalibrationData[key].ConversionFactor * (decimal)m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.CalibrationData[key].Offset
                                                                                                                     : -(decimal)m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.CalibrationData[key].ConversionFactor * (decimal)m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.CalibrationData[key].Offset;
            }
            var risingKeys = new List<int>(m_DataAcquisitionViewModel.DaqDisplayViewModel.arraySpikeThresholds.RisingThresholdValue.Keys);
            foreach (int key in risingKeys)
            {
                // Rising thresholds get the same per-channel shift as falling thresholds.
                m_DataAcquisitionViewModel.DaqDisplayViewModel.arraySpikeThresholds.RisingThresholdValue[key] += !m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.Ge2100OffsetCorrection ? (decimal)m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.CalibrationData[key].ConversionFactor * (decimal)m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.CalibrationData[key].Offset
                                                                                                                     : -(decimal)m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.CalibrationData[key].ConversionFactor * (decimal)m_DataAcquisitionViewModel.DaqDisplayViewModel.GainValues.CalibrationData[key].Offset;
            }
            // The overview and zoom displays keep their own copies of the thresholds, so both are
            // refreshed before the settings are applied.
            m_DataAcquisitionViewModel.DaqDisplayViewModel.CopySpikeThresholdsToOverview();
            m_DataAcquisitionViewModel.DaqDisplayViewModel.CopySpikeThresholdToZoom();
            ApplySettings(EnStreamSettingsChangedAction.Ge2100OffsetCorrectionChanged);
        }
        #region Private Methods

        /// <summary>
        ///     Gets the MEA electrode array index.
        /// </summary>
        /// <param name="electrode">The electrode.</param>
        /// <returns>The array index.</returns>
        private int GetArrayIndex(MeaElectrode electrode)
        {
            // Looks up the array through the electrode's hardware ID in the current MEA layout.
            return rawElectrodeStreamSettings.MeaLayout.GetArrayID(electrode.HardwareID);
        }

        /// <summary>
        /// Pushes the current MEA layout through settings, view model and hardware in a fixed
        /// sequence. Early steps set the MEA ID, regions of interest and array selection that the
        /// multiwell layout initialisation and the later ApplySettings calls depend on.
        /// </summary>
        private void SynchronizeLayoutAndSettings()
        {
            EnStreamSettingsChangedAction changedAction = EnStreamSettingsChangedAction.ArraySettingsChanged;
            // Listeners are told about the array settings change before any of the derived state
            // below is rebuilt.
            NotifyStreamSettingsChanged(changedAction);

            DataAcquisitionSettings.SelectedMeaID = new MeaIdentifier(rawElectrodeStreamSettings.MeaLayout.MeaID, rawElectrodeStreamSettings.MeaLayout.MeaName);
            LoadRegionsOfInterest(null, false);
            UpdateElectrodeArraySelection();

            // The first argument is true while the instrument is not yet configured. The layout,
            // multiwell settings and RT-feedback layout settings all come from the current
            // DataAcquisitionSettings.
            m_DataAcquisitionViewModel.InitializeMultiwellLayout(!isConfigured, rawElectrodeStreamSettings.MeaLayout, DataAcquisitionSettings.MultiwellLayoutSettings, DataAcquisitionSettings.GetRtFeedbackLayoutSettings(), default(ButtonPanelViewModel.EnButtonPanelType));
            // SCU channel setup runs after the multiwell layout exists and before highlights and
            // layout are redrawn.
            if (m_DataSource.DeviceID.IsScuDevice())
            {
                InitializeScuChannels();
            }

            UpdateElectrodeHighlights(false);
            DoLayout();
            UpdateGroundElectrodes();

            // The three applies run in this order: channel states, then regions of interest, then
            // the channel set itself.
            ApplySettings(EnStreamSettingsChangedAction.ChannelStatesChanged);
            ApplySettings(EnStreamSettingsChangedAction.RoiChanged);
            ApplySettings(EnStreamSettingsChangedAction.ChannelsChanged);
            // Auxiliary channel settings are refreshed only for the USB-ME64, USB-ME128 and
            // USB-ME256 device checks.
            if (m_DataSource.DeviceID.IsUsbMe64Device() || m_DataSource.DeviceID.IsUsbMe128Device() ||
                m_DataSource.DeviceID.IsUsbMe256Device())
            {
                UpdateAuxiliaryChannelSettings(true);
            }

            // Audio and PELTAVIK channels are added only for headstage index 0 or a virtual device, so
            // a multi-headstage setup adds them once.
            if ((m_DataSource.DeviceID.IsMea21Device() || m_DataSource.DeviceID.IsMea21LiteDevice() || m_DataSource.DeviceID.IsMea21_256Device() ||
                 IsW2100DataSource() || m_DataSource.DeviceID.IsUsbMeDevice() || m_DataSource.DeviceID.IsScuDevice()) && m_DataSource.DeviceID.GetHeadstageIndexOrVirtualDevice() == 0)
            {
                m_DataAcquisitionViewModel.InitializeAndAddAudioChannels();
                InitPeltavikChannels();
            }

            // Unlike Me2100ReferenceElectrodeModeChanged, this event carries the array index
            // currently selected in the view model.
            OnEvtMeaLayoutChanged(new GalteLio.InstrumentManagement.MeaLayoutChangedEventArgs(m_DataSource.DeviceID, rawElectrodeStreamSettings.MeaLayout, m_DataAcquisitionViewModel.SelectedArrayIndex));

            // Sent last, so listeners see a layout whose channels, displays and events are all
            // already in place.
            NotifyStreamSettingsChanged(EnStreamSettingsChangedAction.MeaLayoutApplied);
        }

        /// <summary>
        /// Counts headstages whose key does not contain "?" and whose channel selection has exactly
        /// 120 entries. The result is true while at most two such headstages exist, so three fully
        /// selected headstages give false.
        /// </summary>
        private bool HasHsAndAudioHasMaxThreeSelectedChannelsLinesEtc()
        {
            // When isMe2100MultiInstance is set, the headstage count below is skipped and the
            // method returns true.
            if (isMe2100MultiInstance)
            {
                return true;
            }
            int numberOfFullySelectedHs = 0;
            foreach (var hsSettings in m_DataSource.DeviceID.Me2100Settings.HeadstageSettings)
            {
                if (!hsSettings.Key.Contains("?"))
                {
                    if (hsSettings.Value.ChannelSelection.Count == 120)
                    {
                        numberOfFullySelectedHs++;
                    }
                }
            }
            return numberOfFullySelectedHs <= 2;
        }
        private void OffCenterSCUElectrode()
        {
            // Routing is updated before the instruments are refreshed from the digital-out
            // selection, because that refresh reads the new routing.
            UpdateScuDigitalOutRoutingAndInstruments();
            UpdateInstrumentsFromDigitalOutSelection();
        }

        /// <summary>
        /// Empties the display and clears the offline-zoom and both pause flags, so electrode and
        /// analog data show live again after a reset.
        /// </summary>
        private void ResetDisplay()
        {
            BranelorDisplayControls.DaqDisplay.DaqDisplayViewModel daqDisplayViewModel = m_DataAcquisitionViewModel.DaqDisplayViewModel;
            daqDisplayViewModel.Clear();
            m_DataAcquisitionViewModel.DaqDisplayViewModel.ZoomOffline = false;
            m_DataAcquisitionViewModel.DaqDisplayViewModel.IsElectrodeDataDisplayPaused = false;

            m_DataAcquisitionViewModel.DaqDisplayViewModel.IsAnalogDataDisplayPaused = false;
        }

        /// <summary>
        /// Gets a value indicating whether to selected or not.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns><c>true</c> if selected; otherwise, <c>false</c>.
        /// </returns>
        private bool IsChannelSelectedForAcquisition(int channel)
        {
            // Only the Selected state counts. Channels marked Reference or None return false.
            return rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[channel] == ChannelStateMap.EnChannelState.Selected;
        }

        /// <summary>
        ///     Helper class used to set up the channel state map for data acquisition tasks
        /// </summary>
        private partial class DacqChannelStateMapHelper
        {
            /// <summary>
            /// Captured once in the constructor from the data source's DeviceID.
            /// </summary>
            private readonly DeviceID m_deviceId;
            private readonly JaldeVia.DataSource m_dataSource;

            public DacqChannelStateMapHelper(JaldeVia.DataSource dataSource)
            {
                m_dataSource = dataSource;
                m_deviceId = m_dataSource.DeviceID;
            }

            /// <summary>
            /// Sets the feedback channel state map of Ip1 in/out streams or returns where the in/out channels are located for further setting, when m_streamReadIndex is 0.
            /// Sets the m_feedbackInStreamToStore and m_feedbackOutStreamToStore that are used to store communication data in a file
            /// </summary>
            internal void SetFeedbackChannelStateMap(SampledDataStreamSettings feedbackDataStreamSettings)
            {
                // Without realtime feedback the map is replaced by an empty one, so the stream has
                // no feedback channels at all.
                if (m_dataSource.DeviceID.IsRealtimeFeedbackAvailable())
                {
                    var selectedChannelsForInStream = new List<int>();
                    if (m_deviceId.IsW2100Device())
                    {
                        // A W2100 device has a single feedback channel, at the offset the data
                        // source reports.
                        selectedChannelsForInStream.Add(m_dataSource.GetW2100FeedbackChannelOffset());
                    }
                    else if (m_dataSource.DeviceID.IsScuDevice())
                    {
                        int feedbackChannelId = 0;
                        // In multi-instance mode, only the headstage whose serial number matches
                        // the selected instance and that is connected counts. The first such match
                        // is used.
                        if (m_dataSource.DeviceID.Me2100Settings.IsMe2100MultiInstanceMode)
                        {
                            bool isSelectedHeadstageConnected = false;
                            int numberOfElectrodeChannels = 0;
                            foreach (var hsSettings in m_dataSource.DeviceID.Me2100Settings.HeadstageSettings)
                            {
                                if (m_dataSource.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber == hsSettings.Value.SerialNumber && hsSettings.Value.Connected)
                                {
                                    isSelectedHeadstageConnected = true;
                                    numberOfElectrodeChannels = hsSettings.Value.NumberOfElectrodeChannels;
                                    break;
                                }
                            }

                            if (isSelectedHeadstageConnected)
                            {
                                // The feedback ID follows that headstage's electrode channels and
                                // the IF channels. For example, 60 electrode and 4 IF channels
                                // give ID 65.
                                feedbackChannelId = numberOfElectrodeChannels + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1;
                            }
                            else
                            {
                                // If no matching connected headstage is found, both configured
                                // headstage channel counts are used instead of a measured one.
                                feedbackChannelId = m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1;
                            }
                        }
                        else
                        {
                            // Outside multi-instance mode, the electrode channels of every
                            // connected headstage are summed before the IF channels and 1 are
                            // added.
                            int numberOfConnectedElectrodeChannels = 0;
                            foreach (var hsSettings in m_dataSource.DeviceID.Me2100Settings.HeadstageSettings)
                            {
                                if (hsSettings.Value.Connected)
                                {
                                    numberOfConnectedElectrodeChannels += hsSettings.Value.NumberOfElectrodeChannels;
                                }
                            }
                            feedbackChannelId = numberOfConnectedElectrodeChannels + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1;
                        }
                        selectedChannelsForInStream.Add(feedbackChannelId);
                    }
                    else if (m_dataSource.DeviceID.IsMea21Device())
                    {
                        // For MEA21 the feedback channel sits right after HS1 + HS2 + IF.
                        // SetSidebandChannelStateMap relies on this position when it shifts its
                        // own range by one.
                        selectedChannelsForInStream.Add(m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1);
                    }
                    else if (m_dataSource.DeviceID.IsMea21LiteDevice())
                    {
                        feedbackDataStreamSettings.ChannelStateMap = new ChannelStateMap();// clear the channelStateMap, because no rt feedback in this configuration
                    }
                    else if (m_dataSource.DeviceID.IsMea21_256Device())
                    {
                        selectedChannelsForInStream.Add(m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1);
                    }
                    else
                    {
                        feedbackDataStreamSettings.ChannelStateMap = new ChannelStateMap();// clear the channelStateMap of unknown devices
                    }
                    // Every ID already in the map starts as false. IDs computed above but absent
                    // from the map are never added, so the map's keys limit what can be selected.
                    var availableFeedbackChannels = new Dictionary<int, bool>();
                    foreach (var channelID in feedbackDataStreamSettings.ChannelStateMap.ChannelIDs.Keys)
                    {
                        availableFeedbackChannels.Add(channelID, false);
                    }
                    if (feedbackDataStreamSettings.ChannelStateMap is not null)
                    {
                        foreach (var channelID in feedbackDataStreamSettings.ChannelStateMap.ChannelIDs.Keys.ToList())
                        {
                            if (selectedChannelsForInStream.Contains(channelID))
                            {
                                availableFeedbackChannels[channelID] = true;
                            }
                        }
                    }
                    else
                    {
                        Trace.TraceInformation("SetFeedbackChannelStateMap: feedbackDataStreamSettings.ChannelStateMap is null");
                    }

                    // Every existing ID ends as either Selected or None, so selections from an
                    // earlier call are cleared. For a cleared map this loop does nothing.
                    foreach (KeyValuePair<int, bool> availableFeedbackChannel in availableFeedbackChannels)
                    {
                        if (availableFeedbackChannel.Value == true)
                        {
                            feedbackDataStreamSettings.ChannelStateMap.ChannelIDs[availableFeedbackChannel.Key] = ChannelStateMap.EnChannelState.Selected;
                        }
                        else
                        {
                            feedbackDataStreamSettings.ChannelStateMap.ChannelIDs[availableFeedbackChannel.Key] = ChannelStateMap.EnChannelState.None;
                        }
                    }
                }
                else
                {
                    feedbackDataStreamSettings.ChannelStateMap = new ChannelStateMap(); // clear the channelStateMap of unknown devices
                }
            }

            /// <summary>
            /// Sets the sideband channel state map of Ip1 in/out streams or returns where the in/out channels are located for further setting, when m_streamReadIndex is 0.
            /// </summary>
            /// <remarks>
            /// <para>Note: This function must be called after SetFeedbackChannelStateMap(), because it relies on its internal updates.</para>
            /// </remarks>
            internal void SetSidebandChannelStateMap(SampledDataStreamSettings sidebandDataStreamSettings,int numberOfWells)
            {
                // Collects the sideband IDs to select for the current device. For any device
                // family not matched below the list stays empty and every sideband channel ends up
                // None.
                var selectedChannelsForInStream = new List<int>();
                if (m_deviceId.IsW2100Device())
                {
                    foreach (var stgInfo in m_dataSource.W2100Settings.GetW2100StgInfos())
                    {
                        // Only stimulator timeslots of type Voltage or Current contribute a
                        // sideband channel.
                        if (stgInfo.StimulationType != EnW2100StimulationType.Voltage && stgInfo.StimulationType != EnW2100StimulationType.Current)
                        {
                            continue;
                        }

                        // ID = sideband offset + timeslot number. The offset depends on whether
                        // realtime feedback is available; for example, an offset of 200 and
                        // timeslot 3 give 203.
                        selectedChannelsForInStream.Add(m_dataSource.GetW2100SidebandChannelOffset(m_dataSource.DeviceID.IsRealtimeFeedbackAvailable()) + stgInfo.TimeslotNumber);
                    }
                }
                else if (m_dataSource.DeviceID.IsScuDevice())
                {
                    // SCU devices get eight consecutive sideband IDs starting after HS1 + HS2 + IF
                    // + 1 plus the SCU offset. SetScuChannelStateMap starts its own range right
                    // after these eight.
                    selectedChannelsForInStream = Enumerable.Range(m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1 + GetScuOffset(), 8).ToList();
                }
                else if (m_dataSource.DeviceID.IsMea21Device() || m_dataSource.DeviceID.IsMea21LiteDevice())
                {
                    if (m_dataSource.DeviceID.IsRealtimeFeedbackAvailable())
                    {
                        // With realtime feedback the three sideband IDs start one higher, skipping
                        // the feedback channel placed at HS1 + HS2 + IF + 1.
                        selectedChannelsForInStream = Enumerable.Range(m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1 + 1, 3).ToList();
                    }
                    else
                    {
                        selectedChannelsForInStream = Enumerable.Range(m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1, 3).ToList();
                    }
                }
                else if (m_dataSource.DeviceID.IsMea21_256Device())
                {
                    // The digital-out channel count follows the well count: 1 well gives 2, 6 give
                    // 12, 9 give 18, and any other count keeps the default of 2.
                    int numberOfDigOutChannels = 2;
                    if (numberOfWells == 1)
                    {
                        numberOfDigOutChannels = 2;
                    }
                    else if (numberOfWells == 6)
                    {
                        numberOfDigOutChannels = 12;
                    }
                    else if (numberOfWells == 9)
                    {
                        numberOfDigOutChannels = 18;
                    }
                    // The start shifts by one when realtime feedback occupies the first slot. For
                    // example, with HS1 + HS2 + IF = 128, feedback available and 6 wells, IDs 130
                    // to 141 are selected.
                    selectedChannelsForInStream = Enumerable.Range(m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1 + (m_dataSource.DeviceID.IsRealtimeFeedbackAvailable() ? 1 : 0), numberOfDigOutChannels).ToList();
                }


                // This key snapshot lets the marking loop below write into the dictionary without
                // iterating the live map.
                var availableSidebandChannels = sidebandDataStreamSettings.ChannelStateMap.ChannelIDs.Keys.ToList();

                var sidebandChannelsToSelect = new Dictionary<int, bool>();
                foreach (var availableSidebandChannel in sidebandDataStreamSettings.ChannelStateMap.ChannelIDs.Keys)
                {
                    sidebandChannelsToSelect.Add(availableSidebandChannel, false);
                }

                foreach (var availableSidebandChannel in availableSidebandChannels)
                {
                    if (selectedChannelsForInStream.Contains(availableSidebandChannel))
                    {
                        sidebandChannelsToSelect[availableSidebandChannel] = true;
                    }
                }

                // As for feedback, every existing sideband ID is rewritten to Selected or None;
                // nothing is added or removed.
                foreach (KeyValuePair<int, bool> setSidebandChannelActive in sidebandChannelsToSelect)
                {
                    if (setSidebandChannelActive.Value == true)
                    {
                        sidebandDataStreamSettings.ChannelStateMap.ChannelIDs[setSidebandChannelActive.Key] = ChannelStateMap.EnChannelState.Selected;
                    }
                    else
                    {
                        sidebandDataStreamSettings.ChannelStateMap.ChannelIDs[setSidebandChannelActive.Key] = ChannelStateMap.EnChannelState.None;
                    }
                }
            }

            /// <summary>
            /// Sets the PELTAVIK Quality channel state map from the output IDs defined in the Transfer File.
            /// </summary>
            internal void SetPeltavikQualityChannelStateMap(SampledDataStreamSettings peltavikQualityDataStreamSettings)
            {
                // Starts from an empty map, so any earlier quality channel states are discarded.
                peltavikQualityDataStreamSettings.ChannelStateMap = new ChannelStateMap();

                // Every available hardware ID is both selected in the map and enabled in the
                // hardware group, keeping the two in step.
                foreach (int channelID in m_dataSource.AdcChannelGroups.PeltavikQualityChannelGroup.GetAvailableHardwareIDs())
                {
                    peltavikQualityDataStreamSettings.ChannelStateMap.Add(channelID, ChannelStateMap.EnChannelState.Selected);
                    m_dataSource.AdcChannelGroups.PeltavikQualityChannelGroup.EnableChannel(channelID, true);
                }
            }

            /// <summary>
            /// Sets the Scu channel state map of Ip1 in/out streams or returns where the in/out channels are located for further setting, when m_streamReadIndex is 0.
            /// </summary>
            /// <remarks>
            /// <para>Note: This function must be called after and SetSidebandChannelStateMap(), because it relies on its internal updates.</para>
            /// </remarks>
            internal void SetScuChannelStateMap(SampledDataStreamSettings scuDataStreamSettings)
            {
                var scuSelectedChannelsForInStream = new List<int>();
                // Non-SCU devices leave this list empty, so every existing SCU channel is set to
                // None.
                if (m_dataSource.DeviceID.IsScuDevice())
                {
                    // Four SCU IDs follow directly after the eight SCU sideband IDs (start + 8).
                    // For example, a start of 129 selects 137 to 140.
                    scuSelectedChannelsForInStream = Enumerable.Range(m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS1 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountHS2 + m_dataSource.DeviceID.PropDeviceConfig.ChannelCountIF + 1 + GetScuOffset() + 8, 4).ToList();
                }

                var availableScuChannelIds = new Dictionary<int, bool>();
                // A null settings object is skipped entirely. A null map is only replaced by an
                // empty one, leaving nothing to mark.
                if (scuDataStreamSettings is not null)
                {
                    if (scuDataStreamSettings.ChannelStateMap is not null)
                    {
                        foreach (var channelID in scuDataStreamSettings.ChannelStateMap.ChannelIDs.Keys)
                        {
                            availableScuChannelIds.Add(channelID, false);
                        }

                        foreach (var channelID in scuDataStreamSettings.ChannelStateMap.ChannelIDs.Keys.ToList())
                        {
                            if (scuSelectedChannelsForInStream.Contains(channelID))
                            {
                                availableScuChannelIds[channelID] = true;
                            }
                        }
                    }
                    else
                    {
                        Trace.TraceInformation("SetScuChannelStateMap: scuDataStreamSettings.ChannelStateMap is null");
                        scuDataStreamSettings.ChannelStateMap = new ChannelStateMap();
                    }
                }

                if (scuDataStreamSettings is not null)
                {
                    // Each ID present in the map is rewritten as Selected when it is in the SCU
                    // range, and as None otherwise.
                    foreach (KeyValuePair<int, bool> scuAvailableChannel in availableScuChannelIds)
                    {
                        if (scuAvailableChannel.Value == true)
                        {
                            scuDataStreamSettings.ChannelStateMap.ChannelIDs[scuAvailableChannel.Key] = ChannelStateMap.EnChannelState.Selected;
                        }
                        else
                        {
                            scuDataStreamSettings.ChannelStateMap.ChannelIDs[scuAvailableChannel.Key] = ChannelStateMap.EnChannelState.None;
                        }
                    }
                }
            }
        }
        #endregion

    }
}

/*
 * Manages channel selection, array selection, sample-rate propagation, audio routing and the
 * shared timer for the data-acquisition instrument. Channel changes are written to
 * rawElectrodeStreamSettings.ChannelStateMap and to the matching hardware channel enables on
 * m_DataSource, followed by ConfigureInfoStream and a port notification. Array selection goes
 * through SetSelectedElectrodeArray: the display layout is rebuilt first, then the index is stored
 * in the settings and view models, then the port is notified and an event is raised. Per-channel
 * statistics build up in electrodeStatistics, and the DacqRtFeedback flag set by
 * RemeasureStatisticalValues chooses which channels count. The timer's enabled state is read and
 * written by the headstage handler, the RF timer accessors and the firmware upload, which saves
 * and restores it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Branelor.DataStream;
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.DigitalEventTool;
using Branelor.MeaConfigurations;
using AlnoTra.Common2100Stimulator;
using AlnoTra.SysaLio.DaqConfiguration;
using JaldeVia;
using WelraTra.Helper;
using BranelorDisplayControls;
using BranelorDisplayControls.Common;
using GalteLio.InstrumentManagement;
using GalteLio.IPC.VideoSync;
using GalteLio.Numerics;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using BranelorUserControls;
using BranelorWpfTools;
using Xceed.Wpf.Toolkit;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : DataProcessingInstrument, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        /// <summary>
        /// Adds one packet's samples to a DescriptiveStatistics object per hardware channel. If the
        /// flag is true, every channel in the map that is not Deselected is included. Otherwise
        /// only hardware IDs of the selected array that are not Deselected are included. Example
        /// with the flag false: the array has IDs {0,1,2} and 1 is Deselected, so the list is
        /// {0,2}. A packet with channels 0, 1 and 5 then adds data only for channel 0.
        /// </summary>
        protected void CalculateStatisticalValues(RawDataPacket<int> data)
        {
            // The ID list is rebuilt on every packet, so a selection or array change takes effect
            // on the next packet.
            var hardwareIdsForMeaLayout = DacqRtFeedback.RemeasureStatisticalValuesforAllArrays
                ? rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs.Where(x => x.Value != ChannelStateMap.EnChannelState.Deselected).Select(x => x.Key).ToList()
                : rawElectrodeStreamSettings.MeaLayout.GetHardwareIDsForArray(rawElectrodeStreamSettings.SelectedArrayIndex).Where(x => rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[x] != ChannelStateMap.EnChannelState.Deselected).ToList();

            foreach (KeyValuePair<int, Branelor.DataStream.DataChunk<int>> channelWithAnalogValues in data.Data)
            {
                if (!hardwareIdsForMeaLayout.Contains(channelWithAnalogValues.Key))
                {
                    continue;
                }

                // An accumulator is created the first time data arrives for a channel. Later
                // packets add to the same object, so the values accumulate across calls.
                if (!electrodeStatistics.ContainsKey(channelWithAnalogValues.Key))
                {
                    electrodeStatistics[channelWithAnalogValues.Key] = new DescriptiveStatistics();
                }

                electrodeStatistics[channelWithAnalogValues.Key].Add(channelWithAnalogValues.Value.Data);
            }
        }

        /// <summary>
        /// The in-port settings change is ignored, and notifyOutPort is always false, so nothing is
        /// forwarded to the out-port from here.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs streamSettingsChangedEventArgs, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            notifyOutPort = false;
        }

        /// <summary>
        /// connectorIndex -1 means no connector was given, and the realtime feedback view then
        /// selects by array index. buttonPanelAlreadyUpdated skips the topology display refresh
        /// when the caller has already done it. The event is raised last, so listeners see the
        /// stored index, the updated view models and the notified port.
        /// </summary>
        public void SetSelectedElectrodeArray(int arrayIndex, int connectorIndex, bool fromArraySelector, bool buttonPanelAlreadyUpdated)
        {
            // The layout is updated with the new index before SelectedArrayIndex is stored, so
            // code inside it that reads rawElectrodeStreamSettings.SelectedArrayIndex still sees
            // the previous array.
            UpdateMeaChangedDataAndLayout(arrayIndex);
            rawElectrodeStreamSettings.SelectedArrayIndex = arrayIndex;
            DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex = arrayIndex;
            // Only the first realtime-feedback layout entry receives the new index.
            DataAcquisitionSettings.GetRtFeedbackLayoutSettings()[0].SelectedArrayIndex = arrayIndex;
            m_DataAcquisitionViewModel.ArrayIndex(arrayIndex, fromArraySelector);
            m_DataAcquisitionViewModel.MultiwellLayoutViewModel.SetSelectedArrayIndex(arrayIndex);
            m_DataAcquisitionViewModel.FeedbackMultiwellLayoutViewModel.SetSelectedArrayIndex(arrayIndex);
            if (m_DataAcquisitionViewModel.RealtimeFeedbackViewModel != null)
            {
                if (connectorIndex != -1)
                {
                    m_DataAcquisitionViewModel.RealtimeFeedbackViewModel.SetSelectedItem(connectorIndex);
                }
                else
                {
                    m_DataAcquisitionViewModel.RealtimeFeedbackViewModel.SetSelectedItem(arrayIndex);
                }
            }
            // Skipping this refresh when the caller has already updated the button panel avoids a
            // second display update.
            if (!buttonPanelAlreadyUpdated)
            {
                DoMeaConfigCtrlTopologyDisplayLayoutSelection(false);
            }
            // The notification comes after SelectedArrayIndex is stored, so downstream handlers
            // that read the settings get the new array.
            NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, EnStreamSettingsChangedAction.MeaArrayChanged);
            // The event args carry the SCU multi-instance flag, the current layout, the array
            // index and the raw connectorIndex, which may be -1.
            MeaArrayChangedEventArgs meaArrayChangedEventArgs = new MeaArrayChangedEventArgs(m_DataSource.DeviceID.IsScuMultiInstance(), rawElectrodeStreamSettings.MeaLayout, arrayIndex, connectorIndex);
            OnEvtMeaArrayIndexChanged(meaArrayChangedEventArgs);
        }

        /// <summary>
        /// Builds the display name as MeaName, a space and the array name. For example, MeaName "X"
        /// and array "A1" give "X A1". The postfix starts as the array name.
        /// </summary>
        private void UpdateMeaChangedDataAndLayout(int arrayIndex)
        {
            string arrayName = rawElectrodeStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
            string meaNamePostFix = arrayName;
            string meaName = rawElectrodeStreamSettings.MeaLayout.MeaName + " " + meaNamePostFix;
            // meaName has already been built from the array name at this point, so the serial
            // number replaces only the postfix.
            if (m_DataSource.DeviceID.IsScuDevice() && isMe2100MultiInstance)
            {
                meaNamePostFix = m_DataSource.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber;
            }

            // When no layout exists yet, a GE2100 device first gets its calibration parameters.
            // The layout for the index is then passed straight to UpdateDisplayLayoutTo, and this
            // branch does not assign the field itself.
            if (this.m_DisplayElectrodeArrayLayout == null)
            {
                if (m_DataSource.DeviceID.IsGe2100Device())
                {
                    GE2100CalibSettings calibSettings = GetGe2100CalibSettings();
                    m_DataSource.SetGe2100HwCalibrationParams(calibSettings);
                }
                UpdateDisplayLayoutTo(rawElectrodeStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(
                    arrayIndex), meaName, meaNamePostFix);
            }
            else
            {
                // When a layout already exists, the field is replaced with a new layout for the
                // index, and ChangeArrayIndex is applied before the display is updated.
                this.m_DisplayElectrodeArrayLayout = rawElectrodeStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex);
                this.m_DisplayElectrodeArrayLayout.ChangeArrayIndex(arrayIndex, rawElectrodeStreamSettings.MeaLayout);
                UpdateDisplayLayoutTo(this.m_DisplayElectrodeArrayLayout, meaName, meaNamePostFix);
            }

            // The overview display view model is optional. The null-conditional call skips it when
            // it has not been created.
            m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel?.SetLayout(m_DataSource.DeviceID, rawElectrodeStreamSettings.MeaLayout, arrayIndex);
        }

        /// <summary>
        /// Reapplies the layout for the current SelectedArrayIndex without changing the index.
        /// Unlike SetSelectedElectrodeArray, it neither notifies the port nor raises the
        /// array-changed event.
        /// </summary>
        public void HandleIntrinsicMeaLayoutChanges()
        {
            UpdateMeaChangedDataAndLayout(rawElectrodeStreamSettings.SelectedArrayIndex);
            DoMeaConfigCtrlTopologyDisplayLayoutSelection(false);
        }

        /// <summary>
        /// Every stream settings object is reconfigured before its SampleRateChanged notification,
        /// so listeners read the new stream info.
        /// </summary>
        public void UpdateSampleRate()
        {
            // electrodes
            ConfigureAuxiliaryStreamInfos(rawElectrodeStreamSettings);
            NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            // aux analog
            ConfigureAuxiliaryStreamInfos(analogStreamSettings);
            NotifyPortAboutStreamSettingsChanged(analogStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            ConfigureAuxiliaryStreamInfos(digitalStreamSettings);
            NotifyPortAboutStreamSettingsChanged(digitalStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            // realtime feedback
            ConfigureAuxiliaryStreamInfos(feedbackStreamSettings);
            NotifyPortAboutStreamSettingsChanged(feedbackStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            // Feedback setup runs after the feedback stream has been reconfigured, because it
            // reads that stream's InfoStream. The cast to InfoStreamAnalog throws
            // InvalidCastException if the info stream is a different type.
            if (m_DataSource.DeviceID.IsRealtimeFeedbackAvailable())
            {
                InitializeFeedbackSettings((InfoStreamAnalog)feedbackStreamSettings.InfoStream);
                PopulateDigitalEventsForTrigger();
                HandleModels(feedbackStreamSettings);
            }

            // stimulation
            ConfigureAuxiliaryStreamInfos(stimulusSidebandDataStreamSettings);
            NotifyPortAboutStreamSettingsChanged(stimulusSidebandDataStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);
            // The stimulator sideband event detector is set up from the sideband layout and its
            // info stream, which was reconfigured just before.
            M2100StimulatorBase.SetupDigitalEventTool(stgSidebandEventDetector, stimulusSidebandDataStreamSettings.MeaLayout, (InfoStreamAnalog)stimulusSidebandDataStreamSettings.InfoStream, false);

            // digital out
            ConfigureAuxiliaryStreamInfos(scuSidebandDataStreamSettings);
            NotifyPortAboutStreamSettingsChanged(scuSidebandDataStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            // aux to analog out
            ConfigureAuxiliaryStreamInfos(qualitySidebandDataStreamSettings);
            NotifyPortAboutStreamSettingsChanged(qualitySidebandDataStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            // events
            ConfigureAuxiliaryStreamInfos(acceleroDataStreamSettings);
            NotifyPortAboutStreamSettingsChanged(acceleroDataStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            // mea net
            ConfigureAuxiliaryStreamInfos(gyroDataStreamSettings);
            NotifyPortAboutStreamSettingsChanged(gyroDataStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            // feedback realtime (out)
            ConfigureAuxiliaryStreamInfos(opticalCurrentDataStreamSettings);
            NotifyPortAboutStreamSettingsChanged(opticalCurrentDataStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            // digital input
            ConfigureAuxiliaryStreamInfos(peltavikQualityDataStreamSettings);
            NotifyPortAboutStreamSettingsChanged(peltavikQualityDataStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);

            // set sample rate labels
            m_DataAcquisitionViewModel.DaqDisplayViewModel.ElectrodeSampleRate = rawElectrodeStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();

            if (m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel != null)
            {
                m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel.ElectrodeSampleRate = rawElectrodeStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
            }

            // The auxiliary sample-rate label is updated only when the analog stream has channels.
            // With none, the label keeps its previous value.
            if (analogStreamSettings.ChannelStateMap.ChannelIDs.Count > 0)
            {
                m_DataAcquisitionViewModel.DaqDisplayViewModel.AnalogDisplayViewModel.AuxSampleRate = analogStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
            }

            // Raised after all streams and labels are updated, with the view model's SampleRate
            // and the device tick length in microseconds.
            OnEvtSampleRateChanged(new SampleRateChangedEventArgs(m_DataAcquisitionViewModel.SampleRate, m_DataSource.Property.TickInMicroSec));
        }

        /// <summary>
        /// Pushes the user gain to the hardware, recomputes the physical unit info and rebuilds the
        /// electrode display layout for the selected array. The port is then notified with the
        /// SampleRateChanged action. The result is the conversion factor divided by 1,000,000 as a
        /// decimal; for example, a factor of 500 returns 0.0005.
        /// </summary>
        public decimal UpdateUserDefinedGainAndCalculateStepFactor()
        {
            m_DataSource.SetUserDefinedGainForElectrodes(m_DataAcquisitionViewModel.UserDefinedGain);
            SetPhysicalUnitInfos(rawElectrodeStreamSettings);
            WelraTra.Helper.IChannelLayoutDescription channelLayout = BranelorDisplayControls.Common.ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(rawElectrodeStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(rawElectrodeStreamSettings.SelectedArrayIndex));
            InitializeElectrodeDisplayLayout(channelLayout, null);
            NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, EnStreamSettingsChangedAction.SampleRateChanged);
            return rawElectrodeStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
        }

        /// <summary>
        /// Returns false and changes nothing when deselecting while exactly one channel is
        /// selected. The guard checks only the count, not which channel that is. For example, if
        /// channel 5 is the only selected channel, deselecting channel 7 is also refused. Selecting
        /// always proceeds and returns true.
        /// </summary>
        public bool UpdateChannelSelected(int hardwareID, bool selected)
        {
            if (!selected)
            {
                if (rawElectrodeStreamSettings.ChannelStateMap.GetNumberOfSelectedChannels() == 1)
                {
                    return false;
                }
            }
            // The map state and the hardware enable are set together so they agree.
            // ConfigureInfoStream must run before the notification so listeners see the new
            // channel set.
            rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[hardwareID] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Deselected;
            m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hardwareID, selected);
            ConfigureInfoStream(rawElectrodeStreamSettings);
            NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, EnStreamSettingsChangedAction.ChannelSelectionChanged);
            return true;
        }

        /// <summary>
        /// Any button state other than Selected counts as deselection. This path has no
        /// last-channel guard, so every channel can end up deselected. An empty list still
        /// reconfigures the stream and notifies the port.
        /// </summary>
        public void UpdateManyChannelsSelected(List<ButtonChangedEventArgs> changedButtons)
        {
            foreach (var changedButton in changedButtons)
            {
                bool selected = changedButton.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected;
                rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[changedButton.HardwareID] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Deselected;
                m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(changedButton.HardwareID, selected);
            }
            ConfigureInfoStream(rawElectrodeStreamSettings);
            NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, EnStreamSettingsChangedAction.ChannelSelectionChanged);
        }

        /// <summary>
        /// Only channels that are currently Selected can change state. Any other channel keeps its
        /// map state and is disabled in hardware whatever was requested. For example, channel 3
        /// Deselected with a request (3, true) stays Deselected and gets EnableChannel(3, false).
        /// Channel 4 Selected with a request (4, false) becomes Deselected and is disabled.
        /// </summary>
        public void UpdateChannelsSelected(List<(int, bool)> hardwareIDWithOffsetFromIndexAndSelection, bool headstageLayoutChange)
        {
            foreach (var (hardwareIDWithOffsetFromIndex, selected) in hardwareIDWithOffsetFromIndexAndSelection)
            {
                bool isChannelEnabled = false;
                if (rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[hardwareIDWithOffsetFromIndex] == ChannelStateMap.EnChannelState.Selected)
                {
                    rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[hardwareIDWithOffsetFromIndex] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Deselected;
                    isChannelEnabled = selected;
                }
                m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hardwareIDWithOffsetFromIndex, isChannelEnabled);
            }
            ConfigureInfoStream(rawElectrodeStreamSettings);
            // A headstage layout change is reported as a channel selection change. Otherwise the
            // same update is reported as an array change.
            if (headstageLayoutChange)
            {
                NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, EnStreamSettingsChangedAction.ChannelSelectionChanged);
            }
            else
            {
                NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, EnStreamSettingsChangedAction.MeaArrayChanged);
            }
        }

        /// <summary>
        /// The hardware enable is applied to every key in the map with the same flag, whatever
        /// state each key had before. There is no last-channel guard.
        /// </summary>
        public void UpdateAllChannelsSelected(bool selected)
        {
            rawElectrodeStreamSettings.ChannelStateMap.SetAllChannelsSelected(selected);
            foreach (int hardwareID in rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs.Keys)
            {
                m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hardwareID, selected);
            }
            ConfigureInfoStream(rawElectrodeStreamSettings);
            NotifyPortAboutStreamSettingsChanged(rawElectrodeStreamSettings, EnStreamSettingsChangedAction.ChannelSelectionChanged);
        }

        /// <summary>
        /// During initialization the auxiliary state map and channel selection are not rebuilt, and
        /// only the display, stream and notification steps run. The visible layout is always taken
        /// from array index 0 of DisplayMeaLayout.
        /// </summary>
        public void UpdateAuxiliaryChannelSettings(bool fromInitialize)
        {
            if (!fromInitialize)
            {
                UpdateAuxiliaryChannelStateMap();
                SetSelectedChannels();
            }
            WelraTra.Helper.IChannelLayoutDescription visibleChannelLayout = BranelorDisplayControls.Common.ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(analogStreamSettings.DisplayMeaLayout.GetDisplayElectrodeArrayLayout(0));
            UpdateAnalogDisplayLayout(m_DataAcquisitionViewModel.DaqDisplayViewModel, visibleChannelLayout);
            ConfigureInfoStream(analogStreamSettings);
            SetAuxiliaryAnalogLayout(m_DataAcquisitionViewModel.DaqDisplayViewModel);
            // Notified last, after the display layout, info stream and auxiliary layout are all
            // updated.
            NotifyPortAboutStreamSettingsChanged(analogStreamSettings, EnStreamSettingsChangedAction.AuxChanSelectionAndArrangementChanged);
        }

        public void HandleWpaHeadstagesChanged(int numberOfConnectedHeadstages, bool notifyOtherInstances)
        {
            // The timer is changed only while the instrument window is open, and is enabled only
            // with at least one headstage connected and m_hideStreams set.
            if (DataAcquisitionSettings.IsInstrumentWindowOpen)
            {
                timer.Enabled = numberOfConnectedHeadstages > 0 && m_hideStreams;
            }

            // The event is raised whether or not the window is open, carrying the device ID and
            // whether other instances should be told.
            OnEvtConnectedWpaHeadstagesChanged(new ConnectedHeadstageChangedEventArgs(numberOfConnectedHeadstages, m_DataSource.DeviceID, notifyOtherInstances));
        }

        public void HandleMe2100HeadstagesChanged(int numberOfConnectedHeadstages, bool notifyOtherInstances)
        {
            OnEvtConnectedMe2100HeadstagesChanged(new ConnectedHeadstageChangedEventArgs(numberOfConnectedHeadstages, m_DataSource.DeviceID, notifyOtherInstances));
        }

        public void SetAudioChannels(int leftElectrodeID, int leftVolume, int rightElectrodeID, int rightVolume)
        {
            m_DataSource.SetAudioChannels(leftElectrodeID, leftVolume, rightElectrodeID, rightVolume);
        }

        /// <summary>
        /// Each of the four lists holds the right channel at index 0 and the left at index 1, so
        /// they must stay parallel. For example, right electrode 12 at amplitude 50 and left
        /// electrode 7 at 30 give electrodeIDs [12,7] and amplitudes [50,30].
        /// </summary>
        public void SetW2100AudioConfig(int leftElectrodeID, int amplLeft, int rightElectrodeID, int amplRight,
            W2100AudioSource selectedW2100AudioSourceLeft, W2100AudioSource selectedW2100AudioSourceRight)
        {
            List<int> receivers = new List<int> { selectedW2100AudioSourceRight.Receiver, selectedW2100AudioSourceLeft.Receiver };
            List<int> headstageIndexes = new List<int> { selectedW2100AudioSourceRight.HeadstageIndex, selectedW2100AudioSourceLeft.HeadstageIndex };
            List<int> electrodeIDs = new List<int> { rightElectrodeID, leftElectrodeID };
            List<int> amplitudes = new List<int> { amplRight, amplLeft };

            m_DataSource.SetW2100AudioConfig(receivers, headstageIndexes, electrodeIDs, amplitudes);
        }

        /// <summary>
        /// This timer is the same one that the headstage handler switches and that the firmware
        /// upload pauses and restores.
        /// </summary>
        public void SetRfTimer(bool enabled)
        {
            timer.Enabled = enabled;
        }

        public bool GetRfTimer()
        {
            return timer.Enabled;
        }

        public void AudioSettingsActivated()
        {
            OnEvtW2100AudioSettingsChanged(new W2100AudioSettingsChangedEventArgs());
        }

        /// <summary>
        /// Only stores the flag in the settings, and does not touch the timer itself.
        /// </summary>
        public void AllowTimer(bool allow)
        {
            DataAcquisitionSettings.IsTimerAllowed = allow;
        }

        /// <summary>
        /// The event is invoked synchronously on the caller's thread. With no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        internal void SendEvtExperimentTimerChanged(EnExperimentTimer experimentTimer, bool activated)
        {
            EvtTimerActivated?.Invoke(new ExperimentTimerChangedEventArgs(experimentTimer, activated));
        }

        /// <summary>
        /// The timer is disabled during the upload and restored to its earlier state in finally,
        /// even if the call throws. The result starts as a failure, so a throwing upload still
        /// shows "Firmware upload failed." before the exception propagates, and the return is never
        /// reached.
        /// </summary>
        public bool UploadFeedbackFirmwareIfNecessary(string firmwarePath)
        {
            bool stimulatorTimerEnabled = timer.Enabled;
            timer.Enabled = false;
            DeviceResult result = DeviceResult.CreateFailResult("Firmware upload failed.");
            try
            {
                // The wait cursor is set inside try so that finally always clears it.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                result = m_DataSource.DataSourceFeedbackFunctions.UploadFeedbackFirmwareIfNecessary(firmwarePath);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                if (!result.IsOK())
                {
                    System.Windows.MessageBox.Show(result.Message);
                }
                timer.Enabled = stimulatorTimerEnabled;
            }
            return result.IsOK();
        }

        /// <summary>
        /// Each guard is checked in turn: feedback support, an existing view model, a connected
        /// acquisition and uploaded feedback firmware. If any one fails, nothing is sent.
        /// </summary>
        public void StopFeedbackIfAvailable()
        {
            if (GetDeviceID().IsRealtimeFeedbackAvailable())
            {
                if (m_DataAcquisitionViewModel != null)
                {
                    if (m_DataAcquisitionViewModel.IsDataAcquisitionConnected)
                    {
                        if (m_DataSource.DataSourceFeedbackFunctions.IsFeedbackFirmwareUploaded())
                        {
                            m_DataSource.DataSourceFeedbackFunctions.FeedbackSetFeedback((byte)0, (ushort)0, (ushort)0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the scope flag that CalculateStatisticalValues reads on its next packet, to
        /// include either all arrays or only the selected one. The first-beat and first-block
        /// fields are also reset here.
        /// </summary>
        public void RemeasureStatisticalValues(bool remeasureStatisticsforAllArrays)
        {
            m_firstBeatCheckAfterAcquisitionStart = true;
            m_firstBlockCounter = null;
            DacqRtFeedback.RemeasureStatisticalValuesforAllArrays = remeasureStatisticsforAllArrays;
        }

        #region IDaqW2100Stimulator

        public List<GalteLio.Parameter.BitInfo> GetBitInfos()
        {
            return DataAcquisitionSettings.DigitalOutSettings.BitInfos;
        }

        /// <summary>
        /// These IDaqW2100Stimulator members forward their arguments to the view model without
        /// changing state in this class.
        /// </summary>
        public void SetIsStimulatorRunning(bool atLeastOneStimulatorIsRunning)
        {
            m_DataAcquisitionViewModel.IsStimulatorRunning = atLeastOneStimulatorIsRunning;
        }

        public void SetRemoteVideoSync(RemoteVideoSync remote)
        {
            m_DataAcquisitionViewModel.SetRemoteVideoSync(remote);
        }

        public void SetW2100StimulatorAdded(bool isW2100StimulatorAdded)
        {
            m_DataAcquisitionViewModel.SetW2100StimulatorAdded(isW2100StimulatorAdded);
        }

        public void SetIsRecorderRunning(bool isRecorderRunning)
        {
            m_DataAcquisitionViewModel.SetIsRecorderRecording(isRecorderRunning);
        }

        public void SetStimulationToolColors(int numberOfStimulatorsPerHeadstage, Dictionary<int, Color> stimulationToolColors)
        {
            this.m_DataAcquisitionViewModel.DaqDisplayViewModel.StimulatorEventViewModel.SetStimulationToolColors(numberOfStimulatorsPerHeadstage, stimulationToolColors);
        }

        public void ClearStimulationToolColors()
        {
            this.m_DataAcquisitionViewModel.DaqDisplayViewModel.StimulatorEventViewModel.ClearStimulationToolColors();
        }

        /// <summary>
        /// -1 from the helper means no hardware channel matches the switch position. In that case
        /// the channel update is skipped, but the layout refresh and the layout-changed event still
        /// happen.
        /// </summary>
        public void ReferenceElectrodeSwitchPositionChanged(int hsIndex, EnMe2100ReferenceElectrodeSwitchPosition me2100ReferenceElectrodeSwitchPosition, EnMe2100ReferenceElectrodeMode me2100ReferenceElectrodeMode, bool selectAsReference)
        {
            int hwID = Me2100ReferenceElectrodeHelper.GetHwIDFromMe2100ReferenceElectrodeSwitchPosition(hsIndex, me2100ReferenceElectrodeSwitchPosition, this.rawElectrodeStreamSettings.MeaLayout);
            if (hwID != -1)
            {
                UpdateLayoutAndChannelSelectionForMe2100ReferenceElectrode(me2100ReferenceElectrodeMode, selectAsReference, hwID);
            }
            // Runs after the channel state changes, so the refreshed layout and topology display
            // include the reference electrode update.
            HandleIntrinsicMeaLayoutChanges();

            MeaLayoutChangedEventArgs e = new MeaLayoutChangedEventArgs(m_DataSource.DeviceID, rawElectrodeStreamSettings.MeaLayout, hsIndex);
            OnEvtMeaLayoutChanged(e);
        }

        /// <summary>
        /// Marks the electrode as reference or not on the layout. When selecting as reference, mode
        /// Off keeps the channel Selected and enabled, and SubtractOn sets it Disabled and
        /// disabled. Any other mode leaves the channel state unchanged. Unselecting always restores
        /// Selected and enabled. No info stream reconfiguration or port notification happens in
        /// this method.
        /// </summary>
        private void UpdateLayoutAndChannelSelectionForMe2100ReferenceElectrode(EnMe2100ReferenceElectrodeMode me2100ReferenceElectrodeMode, bool selectAsReference, int hwID)
        {
            MeaElectrode electrodeFromHardwareID = this.rawElectrodeStreamSettings.MeaLayout.GetElectrodeFromHardwareID(hwID);
            electrodeFromHardwareID.SetMe2100ReferenceElectrode(selectAsReference);
            if (selectAsReference)
            {
                if (me2100ReferenceElectrodeMode == EnMe2100ReferenceElectrodeMode.Off)
                {
                    this.rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[hwID] = ChannelStateMap.EnChannelState.Selected;
                    this.m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hwID, true);
                }
                else if (me2100ReferenceElectrodeMode == EnMe2100ReferenceElectrodeMode.SubtractOn)
                {
                    this.rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[hwID] = ChannelStateMap.EnChannelState.Disabled;
                    this.m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hwID, false);
                }
            }
            else
            {
                this.rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs[hwID] = ChannelStateMap.EnChannelState.Selected;
                this.m_DataSource.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hwID, true);
            }
        }
        #endregion
    }
}

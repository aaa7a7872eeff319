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
using AlnoTra.SysaLio.DataAcquisitionDisplay;
using JaldeVia;
using WelraTra.Helper;
using BranelorDisplayControls;
using BranelorDisplayControls.Common;
using GalteLio.InstrumentManagement;
using GalteLio.IPC.VideoSync;
using GalteLio.Numerics;
using BranelorInstrumentBase.Settings;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using BranelorUserControls;
using BranelorWpfTools;
using BranelorWpfTools.Helper;
using MEA_Tools;
using Xceed.Wpf.Toolkit;

namespace AlnoTra.SysaLio
{
    public partial class DataAcquisition : DataProcessingInstrument, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        protected void CalculateStatisticalValues(RawDataPacket<int> data)
        {
            // With RemeasureStatisticalValuesforAllArrays set, every channel that is not
            // Deselected is measured; otherwise only the non-deselected hardware IDs of the
            // selected array are. Disabled channels count as not deselected in both cases.
            var hardwareIdsForMeaLayout = DacqRtFeedback.RemeasureStatisticalValuesforAllArrays
                ? su.ChannelStateMap.ChannelIDs.Where(x => x.Value != ChannelStateMap.EnChannelState.Deselected).Select(x => x.Key).ToList()
                : su.MeaLayout.GetHardwareIDsForArray(su.SelectedArrayIndex).Where(x => su.ChannelStateMap.ChannelIDs[x] != ChannelStateMap.EnChannelState.Deselected).ToList();

            foreach (KeyValuePair<int, Branelor.DataStream.DataChunk<int>> channelWithAnalogValues in data.Data)
            {
                // Packets carry every channel, so anything outside the measured set is skipped and
                // gets no statistics entry.
                if (!hardwareIdsForMeaLayout.Contains(channelWithAnalogValues.Key))
                {
                    continue;
                }

                // Statistics are created lazily per hardware ID and accumulate across packets
                // until they are reset elsewhere.
                if (!sm.ContainsKey(channelWithAnalogValues.Key))
                {
                    sm[channelWithAnalogValues.Key] = new DescriptiveStatistics();
                }

                sm[channelWithAnalogValues.Key].Add(channelWithAnalogValues.Value.Data);
            }
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs streamSettingsChangedEventArgs, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            notifyOutPort = false;
        }

        public void SetSelectedElectrodeArray(int arrayIndex, int connectorIndex, bool fromArraySelector, bool buttonPanelAlreadyUpdated)
        {
            // The layout is updated with the new index before SelectedArrayIndex is stored, so
            // code inside it that reads su.SelectedArrayIndex still sees the previous array.
            UpdateMeaChangedDataAndLayout(arrayIndex);
            su.SelectedArrayIndex = arrayIndex;
            DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex = arrayIndex;
            DataAcquisitionSettings.GetRtFeedbackLayoutSettings()[0].SelectedArrayIndex = arrayIndex;
            ti.SetMeaDisplaysArrayIndexFromOptionsWindow(arrayIndex, fromArraySelector);
            ti.MultiwellLayoutViewModel.SetSelectedArrayIndex(arrayIndex);
            ti.FeedbackMultiwellLayoutViewModel.SetSelectedArrayIndex(arrayIndex);
            if (ti.RealtimeFeedbackViewModel != null)
            {
                // A connector index of -1 means none was given, and the feedback view falls back
                // to selecting by array index.
                if (connectorIndex != -1)
                {
                    ti.RealtimeFeedbackViewModel.SetSelectedItem(connectorIndex);
                }
                else
                {
                    ti.RealtimeFeedbackViewModel.SetSelectedItem(arrayIndex);
                }
            }
            // The button panel is refreshed only when the caller has not already done it, to avoid
            // a second redraw.
            if (!buttonPanelAlreadyUpdated)
            {
                zh(false);
            }
            // Consumers are told about the stream change before the array-changed event is raised.
            xw(EnStreamSettingsChangedAction.MeaArrayChanged);
            MeaArrayChangedEventArgs meaArrayChangedEventArgs = new MeaArrayChangedEventArgs(tg.DeviceID.IsScuMultiInstance(), su.MeaLayout, arrayIndex, connectorIndex);
            OnEvtMeaArrayIndexChanged(meaArrayChangedEventArgs);
        }

        private void UpdateMeaChangedDataAndLayout(int arrayIndex)
        {
            string arrayName = su.MeaLayout.GetArrayNameFromArrayIndex(arrayIndex);
            string meaNamePostFix = arrayName;
            string meaName = su.MeaLayout.MeaName + " " + meaNamePostFix;
            // On a multi-instance SCU device the display postfix becomes the selected serial
            // number; meaName has already been built from the array name and keeps it.
            if (tg.DeviceID.IsScuDevice() && uk)
            {
                meaNamePostFix = tg.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber;
            }

            // On the first call there is no cached layout yet, so it is not stored here; GE2100
            // calibration is only pushed on this path.
            if (this.tq == null)
            {
                if (tg.DeviceID.IsGe2100Device())
                {
                    GE2100CalibSettings calibSettings = CreateCalibSettingsFromInstrumentSettings();
                    tg.SetGe2100HwCalibrationParams(calibSettings);
                }
                UpdateDisplayLayoutTo(su.MeaLayout.GetDisplayElectrodeArrayLayout(
                    arrayIndex), meaName, meaNamePostFix);
            }
            else
            {
                // Later calls refresh the cached layout for the new array and switch its array
                // index before it is displayed.
                this.tq = su.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex);
                this.tq.ChangeArrayIndex(arrayIndex, su.MeaLayout);
                UpdateDisplayLayoutTo(this.tq, meaName, meaNamePostFix);
            }

            ti.DaqOverviewDisplayViewModel?.SetLayout(tg.DeviceID, su.MeaLayout, arrayIndex);
        }

        public void HandleIntrinsicMeaLayoutChanges()
        {
            UpdateMeaChangedDataAndLayout(su.SelectedArrayIndex);
            zh(false);
        }

        /// <summary>
        /// Each stream group is reconfigured and then notified in turn; the stimulation digital
        /// event tool is rebuilt after its stream has been updated.
        /// </summary>
        public void UpdateSampleRate()
        {
            // electrodes
            vx(su);
            xw(EnStreamSettingsChangedAction.SampleRateChanged);

            // aux analog
            vx(sv);
            xx(EnStreamSettingsChangedAction.SampleRateChanged);

            vx(sw);
            xy(EnStreamSettingsChangedAction.SampleRateChanged);

            // realtime feedback
            vx(sx);
            xz(EnStreamSettingsChangedAction.SampleRateChanged);

            // Feedback stream setup only runs on hardware that supports real-time feedback.
            if (tg.DeviceID.IsRealtimeFeedbackAvailable())
            {
                vg((InfoStreamAnalog)sx.InfoStream);
                vi();
                vh(sx);
            }

            // stimulation
            vx(tc);
            ya(EnStreamSettingsChangedAction.SampleRateChanged);
            M2100StimulatorBase.SetupDigitalEventTool(sd, tc.MeaLayout, (InfoStreamAnalog)tc.InfoStream, false);

            // digital out
            vx(td);
            yb(EnStreamSettingsChangedAction.SampleRateChanged);

            // aux to analog out
            vx(te);
            yc(EnStreamSettingsChangedAction.SampleRateChanged);

            // events
            vx(sz);
            ye(EnStreamSettingsChangedAction.SampleRateChanged);

            // mea net
            vx(ta);
            yf(EnStreamSettingsChangedAction.SampleRateChanged);

            // feedback realtime (out)
            vx(tb);
            yg(EnStreamSettingsChangedAction.SampleRateChanged);

            // digital input
            vx(tf);
            yd(EnStreamSettingsChangedAction.SampleRateChanged);

            // set sample rate labels
            ti.DaqDisplayViewModel.ElectrodeSampleRate = su.PhysicalUnitInfoHandler.GetSampleRate();

            if (ti.DaqOverviewDisplayViewModel != null)
            {
                ti.DaqOverviewDisplayViewModel.ElectrodeSampleRate = su.PhysicalUnitInfoHandler.GetSampleRate();
            }

            // The aux sample rate label is only set when aux channels exist.
            if (sv.ChannelStateMap.ChannelIDs.Count > 0)
            {
                ti.DaqDisplayViewModel.AnalogDisplayViewModel.AuxSampleRate = sv.PhysicalUnitInfoHandler.GetSampleRate();
            }

            OnEvtSampleRateChanged(new SampleRateChangedEventArgs(ti.SampleRate, tg.Property.TickInMicroSec));
        }

        public decimal UpdateUserDefinedGainAndCalculateStepFactor()
        {
            tg.SetUserDefinedGainForElectrodes(ti.UserDefinedGain);
            vw(su);
            WelraTra.Helper.IChannelLayoutDescription channelLayout = BranelorDisplayControls.Common.ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(su.MeaLayout.GetDisplayElectrodeArrayLayout(su.SelectedArrayIndex));
            zj(channelLayout, null);
            // Gain changes are sent to consumers with the sample rate action.
            xw(EnStreamSettingsChangedAction.SampleRateChanged);
            // Example: a conversion factor of 2,500,000 gives a step factor of 2.5.
            return su.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
        }

        public bool UpdateChannelSelected(int hardwareID, bool selected)
        {
            if (!selected)
            {
                // Deselecting the last selected electrode is refused and returns false without
                // touching the state map or the ADC group, so at least one channel always stays
                // selected.
                if (su.ChannelStateMap.GetNumberOfSelectedChannels() == 1)
                {
                    return false;
                }
            }
            su.ChannelStateMap.ChannelIDs[hardwareID] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Deselected;
            tg.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hardwareID, selected);
            vy(su);
            xw(EnStreamSettingsChangedAction.ChannelSelectionChanged);
            return true;
        }

        public void UpdateManyChannelsSelected(List<ButtonChangedEventArgs> changedButtons)
        {
            foreach (var changedButton in changedButtons)
            {
                bool selected = changedButton.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected;
                su.ChannelStateMap.ChannelIDs[changedButton.HardwareID] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Deselected;
                tg.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(changedButton.HardwareID, selected);
            }
            vy(su);
            xw(EnStreamSettingsChangedAction.ChannelSelectionChanged);
        }

        public void UpdateChannelsSelected(List<(int, bool)> hardwareIDWithOffsetFromIndexAndSelection, bool headstageLayoutChange)
        {
            foreach (var (hardwareIDWithOffsetFromIndex, selected) in hardwareIDWithOffsetFromIndexAndSelection)
            {
                bool isChannelEnabled = false;
                // Only channels that are currently Selected can change state; Deselected or
                // Disabled channels are left as they are in the map and are always disabled in the
                // ADC group, whatever the requested selection.
                if (su.ChannelStateMap.ChannelIDs[hardwareIDWithOffsetFromIndex] == ChannelStateMap.EnChannelState.Selected)
                {
                    su.ChannelStateMap.ChannelIDs[hardwareIDWithOffsetFromIndex] = selected ? ChannelStateMap.EnChannelState.Selected : ChannelStateMap.EnChannelState.Deselected;
                    isChannelEnabled = selected;
                }
                tg.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hardwareIDWithOffsetFromIndex, isChannelEnabled);
            }
            vy(su);
            // A headstage layout change is reported as a channel selection change; every other
            // caller is treated as an array change, so consumers rebuild their layout.
            if (headstageLayoutChange)
            {
                xw(EnStreamSettingsChangedAction.ChannelSelectionChanged);
            }
            else
            {
                xw(EnStreamSettingsChangedAction.MeaArrayChanged);
            }
        }

        public void UpdateAllChannelsSelected(bool selected)
        {
            su.ChannelStateMap.SetAllChannelsSelected(selected);
            foreach (int hardwareID in su.ChannelStateMap.ChannelIDs.Keys)
            {
                tg.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hardwareID, selected);
            }
            vy(su);
            xw(EnStreamSettingsChangedAction.ChannelSelectionChanged);
        }

        public void UpdateAuxiliaryChannelSettings(bool fromInitialize)
        {
            // During initialization the channel setup and the following call are skipped, and only
            // the display layout is built.
            if (!fromInitialize)
            {
                vv();
                yo();
            }
            // Aux channels use the single layout at index 0.
            WelraTra.Helper.IChannelLayoutDescription visibleChannelLayout = BranelorDisplayControls.Common.ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(sv.DisplayMeaLayout.GetDisplayElectrodeArrayLayout(0));
            zi(ti.DaqDisplayViewModel, visibleChannelLayout);
            vy(sv);
            zm(ti.DaqDisplayViewModel);
            xx(EnStreamSettingsChangedAction.AuxChanSelectionAndArrangementChanged);
        }

        public void HandleWpaHeadstagesChanged(int numberOfConnectedHeadstages, bool notifyOtherInstances)
        {
            // The timer is changed only while the instrument window is open, and is enabled only
            // with at least one headstage connected and the tr flag set.
            if (DataAcquisitionSettings.IsInstrumentWindowOpen)
            {
                to.Enabled = numberOfConnectedHeadstages > 0 && tr;
            }

            OnEvtConnectedWpaHeadstagesChanged(new ConnectedHeadstageChangedEventArgs(numberOfConnectedHeadstages, tg.DeviceID, notifyOtherInstances));
        }

        public void HandleMe2100HeadstagesChanged(int numberOfConnectedHeadstages, bool notifyOtherInstances)
        {
            OnEvtConnectedMe2100HeadstagesChanged(new ConnectedHeadstageChangedEventArgs(numberOfConnectedHeadstages, tg.DeviceID, notifyOtherInstances));
        }

        public void SetAudioChannels(int leftElectrodeID, int leftVolume, int rightElectrodeID, int rightVolume)
        {
            tg.SetAudioChannels(leftElectrodeID, leftVolume, rightElectrodeID, rightVolume);
        }

        public void SetW2100AudioConfig(int leftElectrodeID, int amplLeft, int rightElectrodeID, int amplRight,
            W2100AudioSource selectedW2100AudioSourceLeft, W2100AudioSource selectedW2100AudioSourceRight)
        {
            // All four lists are built in right-then-left order, and the device call pairs them by
            // position.
            List<int> receivers = new List<int> { selectedW2100AudioSourceRight.Receiver, selectedW2100AudioSourceLeft.Receiver };
            List<int> headstageIndexes = new List<int> { selectedW2100AudioSourceRight.HeadstageIndex, selectedW2100AudioSourceLeft.HeadstageIndex };
            List<int> electrodeIDs = new List<int> { rightElectrodeID, leftElectrodeID };
            List<int> amplitudes = new List<int> { amplRight, amplLeft };

            tg.SetW2100AudioConfig(receivers, headstageIndexes, electrodeIDs, amplitudes);
        }

        public void SetRfTimer(bool enabled)
        {
            to.Enabled = enabled;
        }

        public bool GetRfTimer()
        {
            return to.Enabled;
        }

        public void AudioSettingsActivated()
        {
            OnEvtW2100AudioSettingsChanged(new W2100AudioSettingsChangedEventArgs());
        }

        public void AllowTimer(bool allow)
        {
            DataAcquisitionSettings.IsTimerAllowed = allow;
        }

        internal void SendEvtExperimentTimerChanged(EnExperimentTimer experimentTimer, bool activated)
        {
            ve?.Invoke(new ExperimentTimerChangedEventArgs(experimentTimer, activated));
        }

        public bool UploadFeedbackFirmwareIfNecessary(string firmwarePath)
        {
            // The timer is paused for the upload and restored in the finally block to its earlier
            // state, so a failed or throwing upload still leaves it as it was.
            bool stimulatorTimerEnabled = to.Enabled;
            to.Enabled = false;
            // Starts as a failure, so if the upload call throws, the finally block still shows a
            // message and the method cannot report success.
            DeviceResult result = DeviceResult.CreateFailResult("Firmware upload failed.");
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                result = tg.DataSourceFeedbackFunctions.UploadFeedbackFirmwareIfNecessary(DataAcquisitionSettings.FirmwareFilePath);
            }
            finally
            {
                Mouse.OverrideCursor = null;
                if (!result.IsOK())
                {
                    System.Windows.MessageBox.Show(result.Message);
                }
                to.Enabled = stimulatorTimerEnabled;
            }
            return result.IsOK();
        }

        public void StopFeedbackIfAvailable()
        {
            // The feedback reset is sent only when feedback is available, the view exists, the
            // device is connected and the firmware is loaded; otherwise nothing happens.
            if (GetDeviceID().IsRealtimeFeedbackAvailable())
            {
                if (ti != null)
                {
                    if (ti.IsDataAcquisitionConnected)
                    {
                        if (tg.DataSourceFeedbackFunctions.IsFeedbackFirmwareUploaded())
                        {
                            tg.DataSourceFeedbackFunctions.FeedbackSetFeedback((byte)0, (ushort)0, (ushort)0);
                        }
                    }
                }
            }
        }

        public void RemeasureStatisticalValues(bool remeasureStatisticsforAllArrays)
        {
            // Only sets flags; the remeasurement itself happens as later packets arrive.
            sn = true;
            so = null;
            DacqRtFeedback.RemeasureStatisticalValuesforAllArrays = remeasureStatisticsforAllArrays;
        }

        #region IDaqW2100Stimulator

        public List<GalteLio.Parameter.BitInfo> GetBitInfos()
        {
            return DataAcquisitionSettings.DigitalOutSettings.BitInfos;
        }

        public void SetIsStimulatorRunning(bool atLeastOneStimulatorIsRunning)
        {
            ti.IsStimulatorRunning = atLeastOneStimulatorIsRunning;
        }

        public void SetRemoteVideoSync(RemoteVideoSync remote)
        {
            ti.SetRemoteVideoSync(remote);
        }

        public void SetW2100StimulatorAdded(bool isW2100StimulatorAdded)
        {
            ti.SetW2100StimulatorAdded(isW2100StimulatorAdded);
        }

        public void SetIsRecorderRunning(bool isRecorderRunning)
        {
            ti.SetIsRecorderRunning(isRecorderRunning);
        }

        public void SetStimulationToolColors(int numberOfStimulatorsPerHeadstage, Dictionary<int, Color> stimulationToolColors)
        {
            this.ti.DaqDisplayViewModel.StimulatorEventViewModel.SetStimulationToolColors(numberOfStimulatorsPerHeadstage, stimulationToolColors);
        }

        public void ClearStimulationToolColors()
        {
            this.ti.DaqDisplayViewModel.StimulatorEventViewModel.ClearStimulationToolColors();
        }

        public void ReferenceElectrodeSwitchPositionChanged(int hsIndex, EnMe2100ReferenceElectrodeSwitchPosition me2100ReferenceElectrodeSwitchPosition, EnMe2100ReferenceElectrodeMode me2100ReferenceElectrodeMode, bool selectAsReference)
        {
            int hwID = Me2100ReferenceElectrodeHelper.GetHwIDFromMe2100ReferenceElectrodeSwitchPosition(hsIndex, me2100ReferenceElectrodeSwitchPosition, this.su.MeaLayout);
            // A result of -1 means the switch position maps to no electrode; the layout is still
            // refreshed and the event still raised.
            if (hwID != -1)
            {
                UpdateLayoutAndChannelSelectionForMe2100ReferenceElectrode(me2100ReferenceElectrodeMode, selectAsReference, hwID);
            }
            HandleIntrinsicMeaLayoutChanges();

            MeaLayoutChangedEventArgs e = new MeaLayoutChangedEventArgs(tg.DeviceID, su.MeaLayout, hsIndex);
            OnEvtMeaLayoutChanged(e);
        }

        private void UpdateLayoutAndChannelSelectionForMe2100ReferenceElectrode(EnMe2100ReferenceElectrodeMode me2100ReferenceElectrodeMode, bool selectAsReference, int hwID)
        {
            MeaElectrode electrodeFromHardwareID = this.su.MeaLayout.GetElectrodeFromHardwareID(hwID);
            electrodeFromHardwareID.SetMe2100ReferenceElectrode(selectAsReference);
            // A reference in Off mode stays a selected, recorded channel; in bypass mode it is
            // Disabled and removed from acquisition. Other modes only mark the electrode.
            if (selectAsReference)
            {
                if (me2100ReferenceElectrodeMode == EnMe2100ReferenceElectrodeMode.Off)
                {
                    this.su.ChannelStateMap.ChannelIDs[hwID] = ChannelStateMap.EnChannelState.Selected;
                    this.tg.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hwID, true);
                }
                else if (me2100ReferenceElectrodeMode == EnMe2100ReferenceElectrodeMode.ByPassReferenceSignal)
                {
                    this.su.ChannelStateMap.ChannelIDs[hwID] = ChannelStateMap.EnChannelState.Disabled;
                    this.tg.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hwID, false);
                }
            }
            else
            {
                // Releasing a reference always selects and enables the channel again, whatever its
                // state was before.
                this.su.ChannelStateMap.ChannelIDs[hwID] = ChannelStateMap.EnChannelState.Selected;
                this.tg.AdcChannelGroups.ElectrodeChannelGroup.EnableChannel(hwID, true);
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using AlnoTra.SysaLio.DaqConfiguration;
using BranelorDisplayControls;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.DaqDisplay;
using WelraTra.Helper;
using GalteLio;
using GalteLio.InstrumentManagement;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using BranelorUserControls;

namespace AlnoTra.SysaLio {

    public partial class DataAcquisition : DataProcessingInstrument, IDevice, IDataAcquisition, IHardwareDataAcquisition, ICapableOfLayoutChange, IDaqW2100Stimulator, IExperimentTimer
    {
        #region Data Aquisition

        /// <summary>
        /// Applies the reference electrode stored for the current array. Multi-instance SCU devices
        /// always use the first electrode array of the multiwell info.
        /// </summary>
        private void DoLayout()
        {
            string arrayName;
            if (tg.DeviceID.IsScuMultiInstance())
                arrayName = su.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayName;
            else
                arrayName = su.MeaLayout.GetArrayNameFromArrayIndex(su.SelectedArrayIndex);

            MeaLayoutInfo meaLayout;
            if (DataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.TryGetValue(arrayName, out meaLayout))
            {
                int refElectrodeIdForMe2100 = Me2100ReferenceElectrodeHelper.GetHwIDFromMe2100ReferenceElectrodeSwitchPosition(su.SelectedArrayIndex, meaLayout.Me2100ReferenceElectrodeSwitchPosition, su.MeaLayout);
                // -1 means the stored switch position gave no hardware ID, so the reference
                // electrodes stay unchanged.
                if (refElectrodeIdForMe2100 != -1)
                {
                    SetMeaReferenceElectrodes(meaLayout.Me2100ReferenceElectrodeMode, true, refElectrodeIdForMe2100);
                }
            }
        }

        #endregion Data Aquisition

        #region General

        #region Interface IHardwareDataAcquisition

        /// <summary>
        /// Tries to keep the focused channel across a layout change by mapping the old slot to a
        /// channel in the new layout. When no mapping exists or the layout is null, focus is reset.
        /// </summary>
        public void UpdateDisplayLayoutTo(Branelor.MeaConfigurations.DisplayElectrodeArrayLayout displayLayout, string arrayName, string hsSerial)
        {
            this.tq = displayLayout;

            IChannelLayoutDescription channelLayoutDescription = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(displayLayout);

            // Keep previous value and check if it is contained in the new channel display layout
            int? newElectrodeID = null;
            // The old layout description must be read before InitializeElectrodeDisplayLayout
            // replaces it.
            if (channelLayoutDescription != null && (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).FocusedChannel.HasValue)
            {
                int oldElectrodeID = (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).FocusedChannel.Value;
                newElectrodeID = OverviewZoomDisplayViewModel.GetNewChannelForOldSlotOrValidChannel(
                                                (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).ChannelLayoutDescription,
                                                oldElectrodeID,
                                                channelLayoutDescription);
            }

            if (channelLayoutDescription != null)
            {
                InitializeElectrodeDisplayLayout(channelLayoutDescription, hsSerial);

                if (newElectrodeID.HasValue)
                    (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).FocusedChannel = newElectrodeID.Value;
                else
                    (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).ResetFocusedChannel();
            }
            else
            {
                (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).ResetFocusedChannel();
            }
            // Opto-stimulation channel state refers to the old layout and is always cleared.
            ti.DaqDisplayViewModel.OptoStimCurrentChannelViewModel.Clear();
        }


        #endregion Interface IHardwareDataAcquisition

        /// <summary>
        /// Returns null when no view model exists. The flag is set at the end only after the UI is
        /// fully built.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            if (ti == null)
                return null;

            ty = new SysaLioUI();

            // Clearing the context first forces bindings to refresh even if the same view model is
            // assigned again.
            ty.DataContext = null;
            ty.DataContext = ti;

            var experimentSourceMeaConfiguration = tg.MeaConfiguration;
            var layoutUsage = DataSourceMeaConfiguration.EnLayoutUsage.DisplayLayoutInRepository;
            if (experimentSourceMeaConfiguration != null)
            {
                // USB-ME devices choose between linear and layout MEA IDs. Other devices may widen
                // or narrow the layout usage in test mode or for the listed vendor.
                if (tg.DeviceID.IsUsbMe64Device() || tg.DeviceID.IsUsbMe128Device() || tg.DeviceID.IsUsbMe256Device())
                {
                    if (tw)
                        ti.InitMeaIDs(tg.MeaConfiguration.GetAvailableLinearMeaIDs(layoutUsage));
                    else
                        ti.InitMeaIDs(tg.MeaConfiguration.GetAvailableLayoutMeaIDs(layoutUsage));
                }
                else
                {
                    if (GlobalEnvironment.TestMode)
                        layoutUsage = DataSourceMeaConfiguration.EnLayoutUsage.AllLayoutsFromFiles;
                    else if (GlobalEnvironment.ThirdPartyVendor.GetVendorList().Contains("NMI"))
                        layoutUsage = DataSourceMeaConfiguration.EnLayoutUsage.DisplayLayoutOnly;
                    ti.InitMeaIDs(tg.MeaConfiguration.GetAvailableMeaIDs(layoutUsage));
                }
            }
            ty.Display.DataContext = ti.DaqDisplayViewModel;
            ti.DaqDisplayViewModel.DaqDisplayView = ty.Display;


            ty.InitDataContext(tg.DeviceID, ty.MeaConfigCtrl.Mea6WellArraySelector, ty.MeaConfigCtrl.Mea9WellArraySelector,
                ty.MeaConfigCtrl.Mea24WellArraySelector);
            
            if (tj)
            {
                ti.InitSampleRates(tg.Property.SampleRates);
            
                if (tg.DeviceID.IsIfb2() || tg.DeviceID.IsUsb3Ifb())
                    ti.SetDigitalIOVoltageString(GetIfbIOVoltage());
                else
                    ti.SetDigitalIOVoltageString("3.3 V)");
            }

            if (su.MeaLayout != null)
            {
                IChannelLayoutDescription channelLayoutDescription =
                    ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(
                        su.MeaLayout.GetDisplayElectrodeArrayLayout(su.SelectedArrayIndex));

                if (channelLayoutDescription != null)
                {
                    // SCU devices skip this step; their electrode layout is set elsewhere.
                    if (!tg.DeviceID.IsScuDevice())
                    {
                        string arrayName = su.MeaLayout.GetArrayNameFromArrayIndex(su.SelectedArrayIndex);
                        InitializeElectrodeDisplayLayout(channelLayoutDescription, arrayName);
                    }
                }
                //Set also the mea array index to the MeaConfigCtrlViewModel
                if (tn)
                {
                    MeaConfigCtrlViewModel meaConfigCtrlVm = ti.DaqViewModel as MeaConfigCtrlViewModel;
                    if (meaConfigCtrlVm != null)
                    {
                        meaConfigCtrlVm.SelectedArrayIndex = su.SelectedArrayIndex;
                    }
                }
            }

            if (sv.DisplayMeaLayout != null)
            {
                IChannelLayoutDescription channelLayoutDescription =
                    ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(
                        sv.DisplayMeaLayout.GetDisplayElectrodeArrayLayout(0));
                UpdateAnalogDisplayLayout(ti.DaqDisplayViewModel, channelLayoutDescription);
            }

            tr = true;

            return ty;
        }

        /// <summary>
        /// With several arrays, the MEA name is combined with the array name. Multi-instance SCU
        /// devices use the selected serial number instead, and the bare MEA name is the fallback.
        /// </summary>
        private string GetArrayName()
        {
            int arrayCount = su.MeaLayout.GetNumberOfArrays();

            if (arrayCount > 1)
            {                
                // There are more than one configured arrays
                return su.MeaLayout.MeaName + " " + su.MeaLayout.GetArrayNameFromArrayIndex(su.SelectedArrayIndex);
            }
            
            if (tg.DeviceID != null)
            {
                if (tg.DeviceID.IsScuMultiInstance())
                {
                    if (tg.DeviceID.Me2100Settings != null)
                    {
                        return tg.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber;
                    }
                }
            }
            return su.MeaLayout.MeaName;
        }

        #region Audio Channels
        /// <summary>
        /// Audio is set up only for headstage index 0. W2100 sources get volume but mono output,
        /// with the right channel hidden once the UI exists.
        /// </summary>
        private void InitAuxAudioSettings()
        {
            int headstageIndex = tg.DeviceID.GetHeadstageIndexOrVirtualDevice();
            if (headstageIndex == 0)
            {
                if (tg.DeviceID.IsMea21Device() || tg.DeviceID.IsMea21LiteDevice() || tg.DeviceID.IsMea21_256Device() || tg.DeviceID.IsUsbMeDevice() || tg.DeviceID.IsScuDevice())
                {
                    ti.InitializeVolume();
                    ti.InitializeAndAddAudioChannels();
                    ti.Stereo = true;
                }
                else if (IsW2100DataSource() && tg.DeviceID.GetHeadstageIndexOrVirtualDevice() == 0)
                {
                    //hide audio channels
                    ti.InitializeVolume();
                    ti.Stereo = false;
                    if (ty != null)
                    {
                        ty.SetRightChannelVisibility(false);
                    }
                }
            }
        }
        #endregion

        #region TIMER

        /// <summary>
        /// The timer is enabled only for wireless or W2100 devices that are connected and have a
        /// headstage attached.
        /// </summary>
        protected override void DoOpenUI()
        {
            if (tg != null && tg.DeviceID != null)
            {
                if ((tg.DeviceID.IsWirelessDevice() || tg.DeviceID.IsW2100Device()) && ti.IsDataAcquisitionConnected)
                {
                    if (tg.DeviceID.IsHeadstageConnected() == true)
                    {
                        to.Enabled = true;
                    }
                }
            }
        }

        protected override void DoHandleRemove()
        {
            if (to != null)
            {
                to.Enabled = false;
            }
            
            // Only these device types used the shared memory instance, so only they close it and
            // unsubscribe.
            if (tg.DeviceID.IsMea21Device() || tg.DeviceID.IsMea21LiteDevice() || tg.DeviceID.IsMea21_256Device() || tg.DeviceID.IsW2100Device())
            {
                sf?.CloseDownInstance();
                if (sf != null)
                    sf.EvtSharedMemoryChanged -= Whs_EvtSharedMemoryChanged;
            }

            StopFeedbackIfAvailable();
        }

        #endregion

        #region THEME

        /// <summary>
        /// Changes the theme of the ui.
        /// </summary>       
        public override void ThemeChanged(Theme oldTheme, Theme newTheme)
        {
            ti.ThemeChanged(oldTheme, newTheme);
        }

        #endregion

        #endregion General

        private void DoMeaConfigCtrlTopologyDisplayLayoutSelection(bool initButtonStates)
        {
            ButtonPanelSettings buttonPanelSetting = new ButtonPanelSettings(su.MeaLayout, su.SelectedArrayIndex, su.MeaLayout.IsSingleWellFromMultiWell);

            // A single well taken from a multiwell layout is always shown at index 0 of the
            // display array; otherwise the selected array index is used directly.
            if (buttonPanelSetting.IsSingleWellFromMultiwell)
                buttonPanelSetting.MultiwellArrayIndexInDisplayArray = 0; //multiwell array always at the index 0 of the display array!
            else
                buttonPanelSetting.MultiwellArrayIndexInDisplayArray = su.SelectedArrayIndex;

            ti.SetMultiwellButtonPanelStates(initButtonStates, su.MeaLayout, DataAcquisitionSettings.MultiwellLayoutSettings, DataAcquisitionSettings.GetRtFeedbackLayoutSettings(),
                                                            buttonPanelSetting.MultiwellArrayIndexInDisplayArray);

            ti.MeaLayoutTitle = su.MeaLayout.GetArrayNameFromArrayIndex(su.SelectedArrayIndex);

            buttonPanelSetting.MultiwellArrayIndexForSingleArrayOfMultiwellMea = su.MeaLayout.ArrayIndexOfSingleWellFromMultiWell;

            // Get the button panel electrode states

            Dictionary<int, MeaButtonStateInfo> buttonPanelElectrodeIDStates = DataAcquisitionSettings.MultiwellLayoutSettings.GetMeaButtonElectrodeIDStatesForArrayCatchException(buttonPanelSetting.MultiwellArrayIndexInDisplayArray);                       

            // A null state map, for example after an exception inside the lookup, leaves the
            // button panel unchanged.
            if (buttonPanelElectrodeIDStates != null)
            {
                ti.InitializeMultiwellButtonPanelViewModel(buttonPanelSetting, buttonPanelElectrodeIDStates, ButtonPanelViewModel.EnButtonPanelType.Recording);

            }
        }

        #region Cleanup

        /// <summary>
        /// Assumes the timer exists whenever the UI window can close.
        /// </summary>
        protected override void UiWindowClosing()
        {
            to.Enabled = false;
        }
        #endregion

        #region Electrode Display

        /// <summary>
        /// Without unit information, defaults are 10000 Hz and a step factor of 1. Otherwise the
        /// factor is divided by 1,000,000, e.g. 59605 becomes 0.059605.
        /// </summary>
        private void UpdateAnalogDisplayLayout(DaqDisplayViewModel daqDisplayVM, IChannelLayoutDescription channelLayoutDescription)
        {
            if (channelLayoutDescription == null)
                return;

            if (sv.PhysicalUnitInfoHandler == null)
            {
                daqDisplayVM.AnalogDisplayViewModel.AuxSampleRate = 10000;
                daqDisplayVM.AnalogDisplayViewModel.AuxAdcStepFactor = 1;
                return;
            }
            daqDisplayVM.AnalogDisplayViewModel.AuxSampleRate = sv.PhysicalUnitInfoHandler.GetSampleRate();
            daqDisplayVM.AnalogDisplayViewModel.AuxAdcStepFactor = sv.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
        }

        /// <summary>
        /// The layout is set before the handler check, so a missing handler still updates the
        /// layout but skips gains and sample rates.
        /// </summary>
        private void InitializeElectrodeDisplayLayout(IChannelLayoutDescription channelLayoutDescription, string hsSerial)
        {
            ti.DaqDisplayViewModel.SetChannelLayout(channelLayoutDescription, sa, sb, sc);

            if (su.PhysicalUnitInfoHandler == null) return;

            (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).ElectrodeSampleRate = su.PhysicalUnitInfoHandler.GetSampleRate();
            if (su.ChannelStateMap != null)
            {
                (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).GainValues = new ElectrodeGains();
                // Calibration is stored only for active channels, scaled the same way as the step
                // factor and keeping the raw offset.
                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channel in su.ChannelStateMap.ChannelIDs)
                {
                    if (channel.Value == ChannelStateMap.EnChannelState.Active)
                    {
                        var infoStreamAnalog = su.InfoStream as InfoStreamAnalog;
                        (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).GainValues.CalibrationData[channel.Key] = new ChannelCalibrationData(
                            infoStreamAnalog.Entities[channel.Key].ConversionFactor 
                            / 1000000, infoStreamAnalog.Entities[channel.Key].Offset);
                    }
                }

                // In graphene test mode, the headstage values are loaded and GE2100 offset
                // correction is switched off both in the view model and in the settings.
                if (IsGrapheneTest)
                {
                    InitializeGe2100ChannelOffsets(hsSerial);
                    ti.DisableGe2100OffsetCorrection();
                    su.Ge2100OffsetCorrection = false;
                }

                // The overview display shares the same gains instance rather than holding its own.
                if (ti.DaqOverviewDisplayViewModel != null)
                {
                    ti.DaqOverviewDisplayViewModel.GainValues = (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).GainValues;
                }                    
            }

            UpdateMeaDisplayLayout();
            SetAuxiliaryAnalogLayout(ti.DaqDisplayViewModel);
        }

        /// <summary>
        /// Throws if the serial number has no calibration entry. The FG offset always starts at
        /// zero.
        /// </summary>
        private void InitializeGe2100ChannelOffsets(string hsSerial)
        {
            tg.GetGE2100Params();
            GE2100CalibValues graphene_sbk_values = tg.GE2100CalibSettings.Ge2100Calib[hsSerial].Item2;
            var vgs = graphene_sbk_values.Vgs;
            var vds = graphene_sbk_values.Vds;
            var resistance = graphene_sbk_values.Resistance;
            double fgOffset = 0;

            (ti.DaqDisplayViewModel as OverviewZoomDisplayViewModel).GainValues.GrapheneHeadstageData = new GrapheneHeadstageData(vgs, vds, fgOffset, resistance);
        }

        /// <summary>
        /// Same defaults as the auxiliary path: 10000 Hz and a factor of 1 when no unit info
        /// exists.
        /// </summary>
        private void UpdateMeaDisplayLayout()
        {
            PhysicalUnitInfoHandler puiMea = su.PhysicalUnitInfoHandler;
            if (puiMea != null)
            {
                ti.SetMeaSampleRate(su.PhysicalUnitInfoHandler.GetSampleRate());
                ti.SetMeaAdcStepFactor(su.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000);
            }
            else
            {
                ti.SetMeaSampleRate(10000);
                ti.SetMeaAdcStepFactor(1);
            }
        }

        /// <summary>
        /// Builds the auxiliary layout from the active channels only. Without a layout, an empty
        /// dictionary still yields an empty linear layout.
        /// </summary>
        private void SetAuxiliaryAnalogLayout(DaqDisplayViewModel daqDisplayVM)
        {
            Dictionary<int, Tuple<bool, string>> analogChannels = new Dictionary<int, Tuple<bool, string>>();

            if (sv != null && sv.MeaLayout != null)
            {
                foreach (MeaElectrode electorde in sv.MeaLayout.electrodes)
                {
                    // Throws if an electrode hardware ID is missing from the channel state map.
                    if (sv.ChannelStateMap.ChannelIDs[electorde.HardwareID] == ChannelStateMap.EnChannelState.Active)
                    {
                        analogChannels.Add(electorde.HardwareID, Tuple.Create(true, electorde.Name));
                    }
                }
            }

            MeaLayout meaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(analogChannels);
            daqDisplayVM.SetAnalogLayout(meaLayout);
        }

        #endregion

        /// <summary>
        /// Packets are only queued here; per the existing note, processing continues on the
        /// dispatcher rather than the acquisition thread.
        /// </summary>
        private void Handle_EvtAcquisition(StreamID streamID, PhysicalUnitInfoHandler physicalUnitInfoHandler, JaldeVia.DataSource.DataIEventArgs dataEventArgs)
        {
            DataPacketEventArgs dpea = new DataPacketEventArgs(streamID, dataEventArgs.DataPacket);
            AddExtendedInformationToDataPacketEventArgs(dpea);
            ContinuousWorkItems.Add(dpea);
        }

        private void MeaAnalogSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            //continue in Dispatcher!
            Handle_EvtAcquisition(su.StreamID, su.PhysicalUnitInfoHandler, arg);
        }


        #region GE2100 offset corretion

        public void StartAnalogDataOffsetCorrection()
        {
            lock (uf)
            {
                // The flag is set and the old baseline cleared in one locked step, so the next
                // auxiliary packet computes a fresh baseline.
                ue = true;
                ud.Clear();
            }
            DataAcquisitionSettings.AuxiliaryChannelsSettings.SetOffsetCorrectionOnOfAll(true);
        }

        public void ResetAnalogDataOffsetCorrection()
        {
            // The flag is cleared before taking the lock, so a packet already being handled may
            // still be corrected with the old baseline.
            ue = false;
            DataAcquisitionSettings.AuxiliaryChannelsSettings.SetOffsetCorrectionOnOfAll(false);
            lock (uf)
            {
                ud.Clear();
            }
        }


        public void StartElectrodeDataOffsetCorrection()
        {
            lock (ui)
            {
                uh = true;
                ug.Clear();
            }
        }

        public void ResetElectrodeDataOffsetCorrection()
        {
            // The flag is cleared outside the lock, matching the auxiliary reset order.
            uh = false;
            lock (ui)
            {
                ug.Clear();
            }
        }
        #endregion GE2100 offset corretion
        
        /// <summary>
        /// Correction runs under the same lock that start and reset use to clear the averages, so a
        /// baseline is never half-built while being cleared.
        /// </summary>
        private void auxAnalogSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            lock (uf)
            {
                CalculateOffsetCorrectionTemperature(
                    ue,
                    arg.DataPacket,
                    ud,
                    DataAcquisitionSettings.AuxiliaryChannelsSettings.SetOffsetValue
                );
                OffsetCorrectTemperature(
                    ue,
                    ud,
                    sv.PhysicalUnitInfoHandler.NumberOfAdcBits,
                    arg.DataPacket);
            }
            //continue in Dispatcher!
            Handle_EvtAcquisition(sv.StreamID, sv.PhysicalUnitInfoHandler, arg);
        }

        /// <summary>
        /// Computes per-channel means only once per run: when correction is on and no averages
        /// exist yet, the first packet becomes the baseline; later packets reuse it until a start
        /// or reset clears the dictionary.
        /// </summary>
        private static void CalculateOffsetCorrectionTemperature(bool offsetCorrectionOn, RawDataPacket<int> rawDataPacket, Dictionary<int, int> averages, Action<int, long>  action)
        {
            if (offsetCorrectionOn && averages.Count == 0)
            {
                foreach(KeyValuePair<int, DataChunk<int>> channelValues in rawDataPacket.Data)
                {
                    long average = 0;
                    foreach (int value in channelValues.Value.Data)
                    {
                        average += value;
                    }

                    // Integer division truncates toward zero, e.g. samples 3, 4, 4 sum to 11 and
                    // give a mean of 3. A packet whose chunk has zero samples would throw here.
                    average = average / channelValues.Value.Data.Length;

                    // Add throws on a repeated channel key, so each packet must carry each channel
                    // at most once while the dictionary is being filled.
                    averages.Add(channelValues.Key, (int)average);
                    action?.Invoke(channelValues.Key, average);
                }
            }
        }

        /// <summary>
        /// Subtracts the stored baseline from every sample in place, so the packet that is
        /// dispatched afterwards already carries the corrected values.
        /// </summary>
        private void OffsetCorrectTemperature(bool offsetCorrectionOn, Dictionary<int, int> averages, int numberOfAdcBits, RawDataPacket<int> rawDataPacket)
        {
            if (offsetCorrectionOn)
            {
                foreach (KeyValuePair<int, DataChunk<int>> channelValues in rawDataPacket.Data)
                {
                    for (int i = 0; i < channelValues.Value.Data.Length; i++)
                    {
                        // Throws if a channel appears that was not in the packet used to compute
                        // the baselines.
                        long value = channelValues.Value.Data[i]- averages[channelValues.Key];
                        // Clamps to the signed ADC range. For 16 ADC bits the limits are -32768
                        // and +32768; the upper bound is one above the largest signed 16-bit
                        // value.
                        if(value < -(1 << numberOfAdcBits - 1))
                        {
                            value = -(1 << numberOfAdcBits - 1);
                        }
                        else if (value > (1 << numberOfAdcBits - 1))
                        {
                            value = (1 << numberOfAdcBits - 1);
                        }
                        channelValues.Value.Data[i] = (int)value;
                    }
                }
            }
            
        }

        private void DigitalEventSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            Handle_EvtAcquisition(sw.StreamID, sw.PhysicalUnitInfoHandler, arg);
        }

        private void MeaAnalogOverviewSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            Handle_EvtAcquisition(sx.StreamID, sx.PhysicalUnitInfoHandler, arg);
        }

        private void AuxAnalogOverviewSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            Handle_EvtAcquisition(tc.StreamID, tc.PhysicalUnitInfoHandler, arg);
        }
    }
}

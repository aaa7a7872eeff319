/*
 * Builds the acquisition instrument's WPF user interface and keeps its display layouts in step
 * with the data source, then routes incoming data packets into a shared work queue. LoadUI creates
 * the control and view-model bindings, fills MEA IDs, sample rates and the electrode and analog
 * display layouts from the raw electrode and analog stream settings. UpdateDisplayLayoutTo and
 * DoLayout later swap layouts, trying to keep the focused channel. Each stream's acquisition
 * handler wraps its packet in DataPacketEventArgs and adds it to ContinuousWorkItems. The
 * auxiliary handler first applies an optional offset correction, whose averages it shares with the
 * Start and Reset methods under auxOffsetCorrectionLock.
 */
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
        /// Resolves the current array name, looks up the saved layout for it, and applies ME2100
        /// reference electrode mode when the layout's switch position maps to a hardware ID.
        /// </summary>
        private void DoLayout()
        {
            string arrayName;
            // Multi-instance SCU devices always take the name of the first array in the multiwell
            // info, not the one at SelectedArrayIndex.
            if (m_DataSource.DeviceID.IsScuMultiInstance())
                arrayName = rawElectrodeStreamSettings.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayName;
            else
                arrayName = rawElectrodeStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(rawElectrodeStreamSettings.SelectedArrayIndex);

            MeaLayoutInfo meaLayout;
            // With no saved layout for this array name, the layout and channel selection are left
            // unchanged.
            if (DataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.TryGetValue(arrayName, out meaLayout))
            {
                int refElectrodeIdForMe2100 = Me2100ReferenceElectrodeHelper.GetHwIDFromMe2100ReferenceElectrodeSwitchPosition(rawElectrodeStreamSettings.SelectedArrayIndex, meaLayout.Me2100ReferenceElectrodeSwitchPosition, rawElectrodeStreamSettings.MeaLayout);
                // A result of -1 skips the update.
                if (refElectrodeIdForMe2100 != -1)
                {
                    UpdateLayoutAndChannelSelectionForMe2100ReferenceElectrode(meaLayout.Me2100ReferenceElectrodeMode, true, refElectrodeIdForMe2100);
                }
            }
        }

        #endregion Data Aquisition

        #region General

        #region Interface IHardwareDataAcquisition

        /// <summary>
        /// Stores the layout, converts it to a channel layout description and then carries the
        /// focused channel into the new layout where possible. A null description (no convertible
        /// layout) still stores the layout but resets the focus.
        /// </summary>
        public void UpdateDisplayLayoutTo(Branelor.MeaConfigurations.DisplayElectrodeArrayLayout displayLayout, string arrayName, string hsSerial)
        {
            this.m_DisplayElectrodeArrayLayout = displayLayout;

            IChannelLayoutDescription channelLayoutDescription = ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(displayLayout);

            // Keep previous value and check if it is contained in the new channel display layout
            int? newElectrodeID = null;
            // Precondition: DaqDisplayViewModel must be an OverviewZoomDisplayViewModel, because
            // every cast result in this method is dereferenced without a null check.
            if (channelLayoutDescription != null && (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).FocusedChannel.HasValue)
            {
                int oldElectrodeID = (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).FocusedChannel.Value;
                // The mapping reads the old ChannelLayoutDescription, so it must run before
                // InitializeElectrodeDisplayLayout below replaces it.
                newElectrodeID = OverviewZoomDisplayViewModel.GetNewChannelForOldSlotOrValidChannel(
                                                (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).ChannelLayoutDescription,
                                                oldElectrodeID,
                                                channelLayoutDescription);
            }

            if (channelLayoutDescription != null)
            {
                // hsSerial is passed on because InitializeElectrodeDisplayLayout uses it as the
                // key for the graphene calibration lookup.
                InitializeElectrodeDisplayLayout(channelLayoutDescription, hsSerial);

                // When no channel survives the layout change, the focus is reset rather than left
                // pointing at a channel the new layout may not have.
                if (newElectrodeID.HasValue)
                    (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).FocusedChannel = newElectrodeID.Value;
                else
                    (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).ResetFocusedChannel();
            }
            else
            {
                (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).ResetFocusedChannel();
            }
            // Opto-stimulation channel state is cleared on every call, including when the layout
            // could not be converted.
            m_DataAcquisitionViewModel.DaqDisplayViewModel.OptoStimCurrentChannelViewModel.Clear();
        }


        #endregion Interface IHardwareDataAcquisition

        /// <summary>
        /// Returns null when there is no view model. Otherwise it builds the control, binds it,
        /// initializes MEA IDs, sample rates and the electrode and analog layouts, and returns the
        /// control.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            if (m_DataAcquisitionViewModel == null)
                return null;

            m_acquisitionUIControl = new SysaLioUI();

            // Clearing DataContext before assigning it makes WPF raise a change even when the same
            // view model instance is assigned again, so all bindings re-evaluate.
            m_acquisitionUIControl.DataContext = null;
            m_acquisitionUIControl.DataContext = m_DataAcquisitionViewModel;

            var experimentSourceMeaConfiguration = m_DataSource.MeaConfiguration;
            // Default usage. Only the non-USB-ME branch below can replace it.
            var layoutUsage = DataSourceMeaConfiguration.EnLayoutUsage.DisplayLayoutInRepository;
            if (experimentSourceMeaConfiguration != null)
            {
                // For these USB-ME devices the ID list depends on m_personImplantCheckRunning:
                // linear layouts while it runs, layout IDs otherwise. Both use the repository
                // display-layout usage.
                if (m_DataSource.DeviceID.IsUsbMe64Device() || m_DataSource.DeviceID.IsUsbMe128Device() || m_DataSource.DeviceID.IsUsbMe256Device())
                {
                    if (m_personImplantCheckRunning)
                        m_DataAcquisitionViewModel.InitMeaIDs(m_DataSource.MeaConfiguration.GetAvailableLinearMeaIDs(layoutUsage));
                    else
                        m_DataAcquisitionViewModel.InitMeaIDs(m_DataSource.MeaConfiguration.GetAvailableLayoutMeaIDs(layoutUsage));
                }
                else
                {
                    // Test mode wins over the vendor check. An "NMI" vendor entry switches to
                    // display layouts only.
                    if (GlobalEnvironment.TestMode)
                        layoutUsage = DataSourceMeaConfiguration.EnLayoutUsage.AllLayoutsFromFiles;
                    else if (GlobalEnvironment.ThirdPartyVendor.GetVendorList().Contains("NMI"))
                        layoutUsage = DataSourceMeaConfiguration.EnLayoutUsage.DisplayLayoutOnly;
                    m_DataAcquisitionViewModel.InitMeaIDs(m_DataSource.MeaConfiguration.GetAvailableMeaIDs(layoutUsage));
                }
            }
            // The display gets its own data context, and the display view model is given a
            // reference back to the view.
            m_acquisitionUIControl.Display.DataContext = m_DataAcquisitionViewModel.DaqDisplayViewModel;
            m_DataAcquisitionViewModel.DaqDisplayViewModel.DaqDisplayView = m_acquisitionUIControl.Display;


            m_acquisitionUIControl.InitDataContext(m_DataSource.DeviceID, m_acquisitionUIControl.MeaConfigCtrl.Mea6WellArraySelector, m_acquisitionUIControl.MeaConfigCtrl.Mea9WellArraySelector,
                m_acquisitionUIControl.MeaConfigCtrl.Mea24WellArraySelector);
            
            // Sample rates and the digital I/O voltage label are set only when hardware is
            // present.
            if (m_hardwareAvailable)
            {
                m_DataAcquisitionViewModel.InitSampleRates(m_DataSource.Property.SampleRates);
            
                // IFB2 and USB3 IFB devices read the voltage through GetIfbIOVoltage. Every other
                // device gets a fixed label.
                if (m_DataSource.DeviceID.IsIfb2() || m_DataSource.DeviceID.IsUsb3Ifb())
                    m_DataAcquisitionViewModel.SetDigitalIOVoltageString(GetIfbIOVoltage());
                else
                    m_DataAcquisitionViewModel.SetDigitalIOVoltageString("3.3 V)");
            }

            // The electrode display is built from the display layout of the currently selected
            // array.
            if (rawElectrodeStreamSettings.MeaLayout != null)
            {
                IChannelLayoutDescription channelLayoutDescription =
                    ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(
                        rawElectrodeStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(rawElectrodeStreamSettings.SelectedArrayIndex));

                if (channelLayoutDescription != null)
                {
                    // SCU devices skip the display layout initialization here.
                    if (!m_DataSource.DeviceID.IsScuDevice())
                    {
                        string arrayName = rawElectrodeStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(rawElectrodeStreamSettings.SelectedArrayIndex);
                        // Here the array name fills the hsSerial parameter, so a graphene
                        // calibration lookup would use it as its key.
                        InitializeElectrodeDisplayLayout(channelLayoutDescription, arrayName);
                    }
                }
                //Set also the mea array index to the MeaConfigCtrlViewModel
                if (isConfigured)
                {
                    // The array index is copied only after configuration and only when
                    // DaqViewModel is a MeaConfigCtrlViewModel.
                    MeaConfigCtrlViewModel meaConfigCtrlVm = m_DataAcquisitionViewModel.DaqViewModel as MeaConfigCtrlViewModel;
                    if (meaConfigCtrlVm != null)
                    {
                        meaConfigCtrlVm.SelectedArrayIndex = rawElectrodeStreamSettings.SelectedArrayIndex;
                    }
                }
            }

            // The analog display always uses array index 0 of its layout.
            if (analogStreamSettings.DisplayMeaLayout != null)
            {
                IChannelLayoutDescription channelLayoutDescription =
                    ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(
                        analogStreamSettings.DisplayMeaLayout.GetDisplayElectrodeArrayLayout(0));
                UpdateAnalogDisplayLayout(m_DataAcquisitionViewModel.DaqDisplayViewModel, channelLayoutDescription);
            }

            m_hideStreams = true;

            return m_acquisitionUIControl;
        }

        /// <summary>
        /// Builds the label for the current array. Example: MeaName "M" with two arrays and
        /// selected array "B" gives "M B". With one array on a multi-instance SCU that has
        /// Me2100Settings, it returns the selected serial number. Otherwise it returns MeaName.
        /// </summary>
        private string GetArrayName()
        {
            int arrayCount = rawElectrodeStreamSettings.MeaLayout.GetNumberOfArrays();

            // A count of 0 or 1 falls through to the device checks below.
            if (arrayCount > 1)
            {                
                // There are more than one configured arrays
                return rawElectrodeStreamSettings.MeaLayout.MeaName + " " + rawElectrodeStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(rawElectrodeStreamSettings.SelectedArrayIndex);
            }
            
            if (m_DataSource.DeviceID != null)
            {
                if (m_DataSource.DeviceID.IsScuMultiInstance())
                {
                    if (m_DataSource.DeviceID.Me2100Settings != null)
                    {
                        return m_DataSource.DeviceID.Me2100Settings.SelectedMultiInstanceSerialNumber;
                    }
                }
            }
            return rawElectrodeStreamSettings.MeaLayout.MeaName;
        }

        #region Audio Channels
        /// <summary>
        /// Audio is set up only for headstage index 0. Other indices leave the audio settings
        /// untouched.
        /// </summary>
        private void InitAuxAudioSettings()
        {
            int headstageIndex = m_DataSource.DeviceID.GetHeadstageIndexOrVirtualDevice();
            if (headstageIndex == 0)
            {
                // These device families get volume, audio channels and stereo output.
                if (m_DataSource.DeviceID.IsMea21Device() || m_DataSource.DeviceID.IsMea21LiteDevice() || m_DataSource.DeviceID.IsMea21_256Device() || m_DataSource.DeviceID.IsUsbMeDevice() || m_DataSource.DeviceID.IsScuDevice())
                {
                    m_DataAcquisitionViewModel.InitializeVolume();
                    m_DataAcquisitionViewModel.InitializeAndAddAudioChannels();
                    m_DataAcquisitionViewModel.Stereo = true;
                }
                else if (IsW2100DataSource() && m_DataSource.DeviceID.GetHeadstageIndexOrVirtualDevice() == 0)
                {
                    //hide audio channels
                    m_DataAcquisitionViewModel.InitializeVolume();
                    // W2100 sources get volume but no audio channels, and output is mono.
                    m_DataAcquisitionViewModel.Stereo = false;
                    // The control exists only after LoadUI has run, so the right channel is hidden
                    // only when the UI is already built.
                    if (m_acquisitionUIControl != null)
                    {
                        m_acquisitionUIControl.SetRightChannelVisibility(false);
                    }
                }
            }
        }
        #endregion

        #region TIMER

        /// <summary>
        /// Starts the timer only for wireless or W2100 devices whose acquisition is connected and
        /// whose headstage reports connected.
        /// </summary>
        protected override void DoOpenUI()
        {
            if (m_DataSource != null && m_DataSource.DeviceID != null)
            {
                if ((m_DataSource.DeviceID.IsWirelessDevice() || m_DataSource.DeviceID.IsW2100Device()) && m_DataAcquisitionViewModel.IsDataAcquisitionConnected)
                {
                    if (m_DataSource.DeviceID.IsHeadstageConnected() == true)
                    {
                        timer.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the timer and releases the digital-out control for the MEA21 family and W2100. It
        /// then stops feedback.
        /// </summary>
        protected override void DoHandleRemove()
        {
            if (timer != null)
            {
                timer.Enabled = false;
            }
            
            if (m_DataSource.DeviceID.IsMea21Device() || m_DataSource.DeviceID.IsMea21LiteDevice() || m_DataSource.DeviceID.IsMea21_256Device() || m_DataSource.DeviceID.IsW2100Device())
            {
                // The instance is closed down first and its event then detached, so no
                // shared-memory callback reaches this object afterwards.
                m_dacqDigitalOutControl?.CloseDownInstance();
                if (m_dacqDigitalOutControl != null)
                    m_dacqDigitalOutControl.EvtSharedMemoryChanged -= OnEvtSharedMemoryForDigitalOutChanged;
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
            m_DataAcquisitionViewModel.ThemeChanged(oldTheme, newTheme);
        }

        #endregion

        #endregion General

        /// <summary>
        /// Builds the multiwell button panel for the selected array. initButtonStates is passed on
        /// to SetMultiwellButtonPanelStates.
        /// </summary>
        private void DoMeaConfigCtrlTopologyDisplayLayoutSelection(bool initButtonStates)
        {
            ButtonPanelSettings buttonPanelSetting = new ButtonPanelSettings(rawElectrodeStreamSettings.MeaLayout, rawElectrodeStreamSettings.SelectedArrayIndex, rawElectrodeStreamSettings.MeaLayout.IsSingleWellFromMultiWell);

            // Example: a single well taken from a multiwell MEA with SelectedArrayIndex 3 still
            // uses display index 0. A normal layout uses 3.
            if (buttonPanelSetting.IsSingleWellFromMultiwell)
                buttonPanelSetting.MultiwellArrayIndexInDisplayArray = 0; //multiwell array always at the index 0 of the display array!
            else
                buttonPanelSetting.MultiwellArrayIndexInDisplayArray = rawElectrodeStreamSettings.SelectedArrayIndex;

            m_DataAcquisitionViewModel.SetMultiwellButtonPanelStates(initButtonStates, rawElectrodeStreamSettings.MeaLayout, DataAcquisitionSettings.MultiwellLayoutSettings, DataAcquisitionSettings.GetRtFeedbackLayoutSettings(),
                                                            buttonPanelSetting.MultiwellArrayIndexInDisplayArray);

            m_DataAcquisitionViewModel.MeaLayoutTitle = rawElectrodeStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(rawElectrodeStreamSettings.SelectedArrayIndex);

            // Set after the button states are applied. Of the code here, only the panel view model
            // initialization below receives it.
            buttonPanelSetting.MultiwellArrayIndexForSingleArrayOfMultiwellMea = rawElectrodeStreamSettings.MeaLayout.ArrayIndexOfSingleWellFromMultiWell;

            // Get the button panel electrode states

            Dictionary<int, MeaButtonStateInfo> buttonPanelElectrodeIDStates = DataAcquisitionSettings.MultiwellLayoutSettings.GetMeaButtonElectrodeIDStatesForArrayCatchException(buttonPanelSetting.MultiwellArrayIndexInDisplayArray);                       

            // When no electrode states come back, the panel view model is not reinitialized.
            if (buttonPanelElectrodeIDStates != null)
            {
                m_DataAcquisitionViewModel.InitializeMultiwellButtonPanelViewModel(buttonPanelSetting, buttonPanelElectrodeIDStates, ButtonPanelViewModel.EnButtonPanelType.Recording);

            }
        }

        #region Cleanup

        /// <summary>
        /// Unlike DoHandleRemove there is no null check, so the timer must exist when the window
        /// closes.
        /// </summary>
        protected override void UiWindowClosing()
        {
            timer.Enabled = false;
        }
        #endregion

        #region Electrode Display

        /// <summary>
        /// Sets the auxiliary display's sample rate and ADC step factor. Without a physical unit
        /// handler, fixed fallbacks of 10000 and 1 are used.
        /// </summary>
        private void UpdateAnalogDisplayLayout(DaqDisplayViewModel daqDisplayVM, IChannelLayoutDescription channelLayoutDescription)
        {
            // A null layout leaves the auxiliary settings unchanged.
            if (channelLayoutDescription == null)
                return;

            if (analogStreamSettings.PhysicalUnitInfoHandler == null)
            {
                daqDisplayVM.AnalogDisplayViewModel.AuxSampleRate = 10000;
                daqDisplayVM.AnalogDisplayViewModel.AuxAdcStepFactor = 1;
                return;
            }
            daqDisplayVM.AnalogDisplayViewModel.AuxSampleRate = analogStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
            // The conversion factor is divided by 1,000,000. For example, 5,000,000 gives a step
            // factor of 5.
            daqDisplayVM.AnalogDisplayViewModel.AuxAdcStepFactor = analogStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;
        }

        /// <summary>
        /// Applies the channel layout, then builds per-channel gains from the raw electrode stream,
        /// handles the graphene test case, and updates sample rates and the auxiliary layout.
        /// </summary>
        private void InitializeElectrodeDisplayLayout(IChannelLayoutDescription channelLayoutDescription, string hsSerial)
        {
            // The layout and impedance flags are always applied, even when the method returns
            // early on the next line.
            m_DataAcquisitionViewModel.DaqDisplayViewModel.SetChannelLayout(channelLayoutDescription, m_TestImpedance, m_TestImpedanceDetail, m_TestImpedanceWithSpecificTimePoint);

            // Without a physical unit handler, gains, sample rates and the auxiliary layout are
            // all skipped.
            if (rawElectrodeStreamSettings.PhysicalUnitInfoHandler == null) return;

            (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).ElectrodeSampleRate = rawElectrodeStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
            // A fresh ElectrodeGains replaces the old one on each call. Only channels marked
            // Active get calibration entries.
            if (rawElectrodeStreamSettings.ChannelStateMap != null)
            {
                (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).GainValues = new ElectrodeGains();
                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channel in rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs)
                {
                    if (channel.Value == ChannelStateMap.EnChannelState.Active)
                    {
                        // Precondition: InfoStream must be an InfoStreamAnalog whose Entities
                        // contain every active channel ID. Each entry stores the conversion factor
                        // divided by 1,000,000 and the channel offset.
                        var infoStreamAnalog = rawElectrodeStreamSettings.InfoStream as InfoStreamAnalog;
                        (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).GainValues.CalibrationData[channel.Key] = new ChannelCalibrationData(
                            infoStreamAnalog.Entities[channel.Key].ConversionFactor 
                            / 1000000, infoStreamAnalog.Entities[channel.Key].Offset);
                    }
                }

                // In graphene test mode, calibration offsets are loaded for hsSerial and offset
                // correction is switched off in both the view model and the stream settings.
                if (IsGrapheneTest)
                {
                    InitializeGe2100ChannelOffsets(hsSerial);
                    m_DataAcquisitionViewModel.DisableGe2100OffsetCorrection();
                    rawElectrodeStreamSettings.Ge2100OffsetCorrection = false;
                }

                // The overview display receives the same ElectrodeGains instance, so both displays
                // share one calibration set.
                if (m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel != null)
                {
                    m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel.GainValues = (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).GainValues;
                }                    
            }

            UpdateMeaDisplayLayout();
            SetAuxiliaryAnalogLayout(m_DataAcquisitionViewModel.DaqDisplayViewModel);
        }

        /// <summary>
        /// Refreshes the GE2100 parameters and takes Vgs, Vds and Resistance from the calibration
        /// entry for hsSerial. The fg offset is fixed at 0.
        /// </summary>
        private void InitializeGe2100ChannelOffsets(string hsSerial)
        {
            m_DataSource.GetGE2100Params();
            GE2100CalibValues graphene_sbk_values = m_DataSource.GE2100CalibSettings.Ge2100Calib[hsSerial].Item2;
            var vgs = graphene_sbk_values.Vgs;
            var vds = graphene_sbk_values.Vds;
            var resistance = graphene_sbk_values.Resistance;
            double fgOffset = 0;

            (m_DataAcquisitionViewModel.DaqDisplayViewModel as OverviewZoomDisplayViewModel).GainValues.GrapheneHeadstageData = new GrapheneHeadstageData(vgs, vds, fgOffset, resistance);
        }

        /// <summary>
        /// Pushes the electrode sample rate and AD unit factor to the view model. It falls back to
        /// 10000 and 1 when there is no handler.
        /// </summary>
        private void UpdateMeaDisplayLayout()
        {
            PhysicalUnitInfoHandler puiMea = rawElectrodeStreamSettings.PhysicalUnitInfoHandler;
            if (puiMea != null)
            {
                m_DataAcquisitionViewModel.SetElectrodeSampleRate(rawElectrodeStreamSettings.PhysicalUnitInfoHandler.GetSampleRate());
                m_DataAcquisitionViewModel.SetElectrodeADUnit_Factor(rawElectrodeStreamSettings.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000);
            }
            else
            {
                m_DataAcquisitionViewModel.SetElectrodeSampleRate(10000);
                m_DataAcquisitionViewModel.SetElectrodeADUnit_Factor(1);
            }
        }

        /// <summary>
        /// Builds a linear auxiliary layout keyed by hardware ID, holding each active channel's
        /// name. With no analog settings or layout, an empty map still produces and sets a layout.
        /// </summary>
        private void SetAuxiliaryAnalogLayout(DaqDisplayViewModel daqDisplayVM)
        {
            Dictionary<int, Tuple<bool, string>> analogChannels = new Dictionary<int, Tuple<bool, string>>();

            if (analogStreamSettings != null && analogStreamSettings.MeaLayout != null)
            {
                foreach (MeaElectrode electorde in analogStreamSettings.MeaLayout.electrodes)
                {
                    // Precondition: every electrode's HardwareID must be present in
                    // ChannelStateMap.ChannelIDs.
                    if (analogStreamSettings.ChannelStateMap.ChannelIDs[electorde.HardwareID] == ChannelStateMap.EnChannelState.Active)
                    {
                        // Dictionary.Add throws ArgumentException if two electrodes share a
                        // hardware ID.
                        analogChannels.Add(electorde.HardwareID, Tuple.Create(true, electorde.Name));
                    }
                }
            }

            MeaLayout meaLayout = MeaLayout.GetAuxiliaryChannelsLinearLayout(analogChannels);
            daqDisplayVM.SetAnalogLayout(meaLayout);
        }

        #endregion

        /// <summary>
        /// Wraps the packet with its stream ID, adds extended information, then enqueues it on
        /// ContinuousWorkItems for later processing.
        /// </summary>
        private void Handle_EvtAcquisition(StreamID streamID, PhysicalUnitInfoHandler physicalUnitInfoHandler, JaldeVia.DataSource.DataIEventArgs dataEventArgs)
        {
            DataPacketEventArgs dpea = new DataPacketEventArgs(streamID, dataEventArgs.DataPacket);
            AddExtendedInformationToDataPacketEventArgs(dpea);
            ContinuousWorkItems.Add(dpea);
        }

        /// <summary>
        /// Electrode packets are tagged with the raw electrode stream's ID.
        /// </summary>
        private void MeaAnalogSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            //continue in Dispatcher!
            Handle_EvtAcquisition(rawElectrodeStreamSettings.StreamID, rawElectrodeStreamSettings.PhysicalUnitInfoHandler, arg);
        }


        #region GE2100 offset corretion

        /// <summary>
        /// Under the lock, sets the flag and clears the averages so that the next auxiliary packet
        /// becomes the new baseline. Afterwards it switches on offset correction for all auxiliary
        /// channels in the settings.
        /// </summary>
        public void StartAnalogDataOffsetCorrection()
        {
            lock (auxOffsetCorrectionLock)
            {
                isAuxOffsetCorrectionActive = true;
                auxOffsetAverages.Clear();
            }
            DataAcquisitionSettings.AuxiliaryChannelsSettings.SetOffsetCorrectionOnOfAll(true);
        }

        /// <summary>
        /// The flag is cleared before the lock is taken. Only clearing the averages is synchronized
        /// with the acquisition handler.
        /// </summary>
        public void ResetAnalogDataOffsetCorrection()
        {
            isAuxOffsetCorrectionActive = false;
            DataAcquisitionSettings.AuxiliaryChannelsSettings.SetOffsetCorrectionOnOfAll(false);
            lock (auxOffsetCorrectionLock)
            {
                auxOffsetAverages.Clear();
            }
        }


        /// <summary>
        /// Same arming pattern as the auxiliary version, using the electrode lock and averages.
        /// </summary>
        public void StartElectrodeDataOffsetCorrection()
        {
            lock (electrodeOffsetCorrectionLock)
            {
                isElectrodeOffsetCorrectionActive = true;
                electrodeOffsetAverages.Clear();
            }
        }

        public void ResetElectrodeDataOffsetCorrection()
        {
            isElectrodeOffsetCorrectionActive = false;
            lock (electrodeOffsetCorrectionLock)
            {
                electrodeOffsetAverages.Clear();
            }
        }
        #endregion GE2100 offset corretion
        
        /// <summary>
        /// Runs under auxOffsetCorrectionLock, so Start and Reset cannot clear the averages while a
        /// packet is measured or corrected. Baseline calculation must come first, because
        /// correction looks up every channel's average.
        /// </summary>
        private void auxAnalogSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            lock (auxOffsetCorrectionLock)
            {
                CalculateOffsetCorrectionTemperature(
                    isAuxOffsetCorrectionActive,
                    arg.DataPacket,
                    auxOffsetAverages,
                    DataAcquisitionSettings.AuxiliaryChannelsSettings.SetOffsetValue
                );
                OffsetCorrectTemperature(
                    isAuxOffsetCorrectionActive,
                    auxOffsetAverages,
                    analogStreamSettings.PhysicalUnitInfoHandler.NumberOfAdcBits,
                    arg.DataPacket);
            }
            //continue in Dispatcher!
            Handle_EvtAcquisition(analogStreamSettings.StreamID, analogStreamSettings.PhysicalUnitInfoHandler, arg);
        }

        /// <summary>
        /// Computes a baseline only when correction is on and no averages exist yet, that is, on
        /// the first packet after a start. Each channel's integer mean is stored and reported
        /// through action. Example: samples 10, 11, 13 sum to 34, and 34/3 gives 11.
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

                    // Long division truncates toward zero, so -7/2 gives -3. Each chunk must hold
                    // at least one sample.
                    average = average / channelValues.Value.Data.Length;

                    averages.Add(channelValues.Key, (int)average);
                    // The action receives the untruncated long average. A null action is skipped.
                    action?.Invoke(channelValues.Key, average);
                }
            }
        }

        /// <summary>
        /// Subtracts each channel's baseline from every sample in place and clamps the result to a
        /// range set by the ADC bit count.
        /// </summary>
        private void OffsetCorrectTemperature(bool offsetCorrectionOn, Dictionary<int, int> averages, int numberOfAdcBits, RawDataPacket<int> rawDataPacket)
        {
            if (offsetCorrectionOn)
            {
                foreach (KeyValuePair<int, DataChunk<int>> channelValues in rawDataPacket.Data)
                {
                    for (int i = 0; i < channelValues.Value.Data.Length; i++)
                    {
                        // Precondition: every channel in later packets must have been present in
                        // the baseline packet, or the averages lookup throws KeyNotFoundException.
                        long value = channelValues.Value.Data[i]- averages[channelValues.Key];
                        // Subtraction binds tighter than shift, so the bound is 1 <<
                        // (numberOfAdcBits - 1). With 16 bits this is 32768: -40000 becomes -32768
                        // and 40000 becomes 32768.
                        if(value < -(1 << numberOfAdcBits - 1))
                        {
                            value = -(1 << numberOfAdcBits - 1);
                        }
                        else if (value > (1 << numberOfAdcBits - 1))
                        {
                            value = (1 << numberOfAdcBits - 1);
                        }
                        // Written back into the packet itself, so the packet that is enqueued
                        // afterwards carries the corrected values.
                        channelValues.Value.Data[i] = (int)value;
                    }
                }
            }
            
        }

        /// <summary>
        /// Digital event packets are tagged with the digital stream's ID.
        /// </summary>
        private void DigitalEventSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            Handle_EvtAcquisition(digitalStreamSettings.StreamID, digitalStreamSettings.PhysicalUnitInfoHandler, arg);
        }

        /// <summary>
        /// Packets from this handler are tagged with the feedback stream's ID.
        /// </summary>
        private void MeaAnalogOverviewSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            Handle_EvtAcquisition(feedbackStreamSettings.StreamID, feedbackStreamSettings.PhysicalUnitInfoHandler, arg);
        }

        /// <summary>
        /// Packets from this handler are tagged with the stimulus sideband data stream's ID.
        /// </summary>
        private void AuxAnalogOverviewSettings_EvtAcquisition(object sender, JaldeVia.DataSource.DataIEventArgs arg)
        {
            Handle_EvtAcquisition(stimulusSidebandDataStreamSettings.StreamID, stimulusSidebandDataStreamSettings.PhysicalUnitInfoHandler, arg);
        }
    }
}

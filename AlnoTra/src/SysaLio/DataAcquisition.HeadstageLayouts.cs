
/*
 * Builds the electrode layout for the connected amplifier, applies it to the acquisition streams
 * and pushes it into the view models. Each public Set…Layout method picks or combines predefined
 * MEA layouts, for one headstage, several W2100 headstages, an SCU or a plain MEA device, and
 * stores the result in rawElectrodeStreamSettings.MeaLayout. Each then calls
 * UpdateLayoutAndViewModels, which re-initializes the streams when headstages were rescanned or
 * changed, syncs the selected array index, refreshes displays and applies the layout. The methods
 * share rawElectrodeStreamSettings, DataAcquisitionSettings, m_DataSource and
 * m_DataAcquisitionViewModel, so the layout must be stored before the update and the channel
 * selection is applied after it.
 */
using Branelor.MeaConfigurations;





using JaldeVia;


using BranelorDisplayControls.DaqOverviewDisplay;

using GalteLio.InstrumentManagement;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AlnoTra.SysaLio
{
    using MeaLayout = Branelor.MeaConfigurations.MeaLayout;

    public partial class DataAcquisition
    {
        /// <summary>
        /// Builds a dynamic wireless layout by turning each selected headstage layout entry into a
        /// (name, channel count, electrode types) tuple and handing the list to
        /// MultiLinearLayoutInfo to compute hardware ID offsets.
        /// </summary>
        private MeaLayout SetLayoutWireless(ChannelStateMap channelStateMap)
        {
            MultiLinearLayoutInfo multiLinearLayoutInfoHwIDsWithOffset = null;
            var layoutForHeadstages = new List<(string headstageLayoutName, int channelCount, List<MeaElectrode.EnElectrodeType> electrodeTypes)>();
            // The keys of the channel state map are matched against a running headstage index to
            // count the channels that belong to each headstage.
            var headstageIndexList = channelStateMap.ChannelIDs.Keys.ToList();
            int headstageIndex = 0;
            // Entries are ordered by key, so a headstage's position in this sorted order is the
            // index its channels are matched against.
            foreach (var meaLayoutInfoPerHeadstage in DataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.OrderBy(layout => layout.Key))
            {
                // Settings deserialized from a version below 3 take every layout entry whatever
                // its Selected flag; newer versions take only selected entries.
                bool takeMeaLayoutInfo = DataAcquisitionSettings.VersionDeserialized < 3;
                if (takeMeaLayoutInfo || meaLayoutInfoPerHeadstage.Value.Selected)
                {
                    // The count of matching keys becomes the channel count, and one Normal
                    // electrode type is added per matched key.
                    var headstageIndexesInHwIDList = headstageIndexList.Where(index => index == headstageIndex).ToList();
                    string headstageLayoutName = meaLayoutInfoPerHeadstage.Key;
                    var electrodeTypes = new List<MeaElectrode.EnElectrodeType>();
                    for (int i = 0; i < headstageIndexesInHwIDList.Count; i++)
                        electrodeTypes.Add(MeaElectrode.EnElectrodeType.Normal);
                    // A headstage with no matching keys adds no tuple, but headstageIndex still
                    // advances, so the headstages after it keep their index.
                    if (headstageIndexesInHwIDList.Count > 0)
                        layoutForHeadstages.Add(new ValueTuple<string, int, List<MeaElectrode.EnElectrodeType>>(headstageLayoutName, headstageIndexesInHwIDList.Count, electrodeTypes));
                    headstageIndex++;
                }
            }

            // calculate offset of headtsages, need 32 bit for default Headstage
            MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfo(layoutForHeadstages,
                out multiLinearLayoutInfoHwIDsWithOffset, 32);

            // The computed multi-linear info carries the per-headstage hardware ID offsets;
            // m_DualHeadstage is passed through to the layout factory.
            var layout = DataSourceMeaConfiguration.GetDynamicWirelessLayout(true, "Wireless", "Wireless_MultiHeadstage", multiLinearLayoutInfoHwIDsWithOffset, m_DualHeadstage);
            return layout;
        }

        /// <summary>
        /// Replaces m_DataSource with a new instance and fills it from XML; a parse exception is
        /// returned as a failed result carrying only its message. The new instance stays assigned
        /// even when parsing fails.
        /// </summary>
        public override Branelor.Tools.ResultTuple SetDataFromXmlString(string instrumentDataString)
        {
            m_DataSource = new JaldeVia.DataSource();
            try
            {
                m_DataSource.FromXmlString(instrumentDataString);
            }
            catch (Exception e)
            {
                return Branelor.Tools.ResultTuple.CreateFailTuple(e.Message);
            }
            return Branelor.Tools.ResultTuple.CreateOkTuple();
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            // The null-conditional assignment skips the update while no view model exists yet.
            m_DataAcquisitionViewModel?.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }

        /// <summary>
        /// Sets the layout for an SCU device: a single predefined layout when the SCU runs as a
        /// multi-instance, otherwise a combined layout with one MEA ID per headstage slot.
        /// Afterwards it copies every channel state into the multiwell button states.
        /// </summary>
        public void SetSelectedScuHeadstageLayout(Branelor.MeaConfigurations.HeadstageChannelLayoutInfoList channelLayout, string serialNumber)
        {
            // The as-cast yields null when the current DAQ view model is of another type.
            var daqViewModel = m_DataAcquisitionViewModel.DaqViewModel as AlnoTra.SysaLio.DaqConfiguration.Me2100ConfigCtrlViewModel;
            if (m_DataSource.DeviceID.IsScuMultiInstance())
            {
                var meaIdentifier = DataAcquisitionSettings.GetSelectedMeaIDForCurrentSelectedHeadstage(serialNumber);
                // Get MeaArray for the SelectedMeaID
                rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetPredefinedMeaLayoutFromID(meaIdentifier.MeaID);
                // The first array is renamed to the headstage serial number, and SelectedMeaID is
                // rebuilt from the loaded layout's own ID and name so both agree.
                rawElectrodeStreamSettings.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayName = serialNumber;
                DataAcquisitionSettings.SelectedMeaID = new GalteLio.Layout.MeaIdentifier(rawElectrodeStreamSettings.MeaLayout.MeaID, rawElectrodeStreamSettings.MeaLayout.MeaName);
            }
            else
            {
                Branelor.MeaConfigurations.MultiLinearLayoutInfo multiLinearLayout = null;
                // Offsets here come from each headstage's channel layout (variable offset), unlike
                // the fixed 32-channel step used for W2100 headstages.
                Branelor.MeaConfigurations.MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfoWithVariableOffset(channelLayout, out multiLinearLayout);

                var meaIDPerHeadstage = new List<string>();
                foreach (var headstageInfo in channelLayout)
                {
                    // Empty slots add string.Empty so meaIDPerHeadstage stays index-aligned with
                    // channelLayout.
                    if (headstageInfo.IsEmpty)
                    {
                        meaIDPerHeadstage.Add(string.Empty);
                        continue;
                    }
                    var meaIdentifier = DataAcquisitionSettings.GetSelectedMeaIDForCurrentSelectedHeadstage(headstageInfo.SerialNumber);
                    meaIDPerHeadstage.Add(meaIdentifier.MeaID);
                }

                var layoutEx = m_DataSource.MeaConfiguration.CombinePredefined(multiLinearLayout,
                    false, meaIDPerHeadstage,
                    "ME21Combi",
                    "ME21Combi");
                layoutEx.IsW2100Multiwell = true;

                rawElectrodeStreamSettings.MeaLayout = layoutEx;
            }

            // Passing headstageLayoutChange = true forces stream re-initialization, even though
            // fromScan is false.
            UpdateLayoutAndViewModels(serialNumber, false, true);
            // The button panel refresh sits inside this loop, so it runs once per channel entry
            // and each run itself walks all channels again.
            foreach (var channelID in rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs)
            {
                var elemState = channelID.Value;
                var array = rawElectrodeStreamSettings.MeaLayout.GetArrayFromHardwareID(channelID.Key);
                var electrodeID = rawElectrodeStreamSettings.MeaLayout.GetElectrodeFromHardwareID(channelID.Key).ID;

                DataAcquisitionSettings.MultiwellLayoutSettings.SetMeaButtonState(array, electrodeID, elemState);
                //update MeaButtonViewModel
                UpdateMultiwellButtonPanelViewModelButtonState(daqViewModel);
            }
        }

        /// <summary>
        /// For plain MEA devices: loads the predefined layout for the given ID and refreshes with a
        /// null serial number, which on SCU devices triggers SetMultiwellSelectionToOwnScu.
        /// </summary>
        public void SetSelectedMeaDeviceMeaLayout(GalteLio.Layout.MeaIdentifier meaID)
        {
            var daqViewModel = m_DataAcquisitionViewModel.DaqViewModel as AlnoTra.SysaLio.DaqConfiguration.MeaConfigCtrlViewModel;
            // Get MeaArray for the SelectedMeaID
            rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetPredefinedMeaLayoutFromID(meaID.MeaID);
            UpdateLayoutAndViewModels(null, false, true);

            UpdateMultiwellButtonPanelViewModelButtonState(daqViewModel);
        }

        public void SetSelectedW2100HeadstageLayoutSingle(string serialNumber, bool fromScan, bool headstageLayoutChange)
        {
            var daqViewModel = m_DataAcquisitionViewModel.DaqViewModel as AlnoTra.SysaLio.DaqConfiguration.W2100ConfigCtrlViewModel;

            // After a scan the MEA ID stored for this headstage's serial is used; otherwise the
            // currently selected MEA ID is kept.
            var meaIdentifier = fromScan
                ? DataAcquisitionSettings.GetSelectedMeaIDForCurrentSelectedHeadstage(serialNumber)
                : DataAcquisitionSettings.SelectedMeaID;

            // Get MeaArray for the SelectedMeaID
            rawElectrodeStreamSettings.MeaLayout = m_DataSource.MeaConfiguration.GetPredefinedMeaLayoutFromID(meaIdentifier.MeaID);
            rawElectrodeStreamSettings.MeaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayName = serialNumber;
            DataAcquisitionSettings.SelectedMeaID = new GalteLio.Layout.MeaIdentifier(rawElectrodeStreamSettings.MeaLayout.MeaID, rawElectrodeStreamSettings.MeaLayout.MeaName);

            //1. ApplyLayout for singlewell changes
            UpdateLayoutAndViewModels(serialNumber, fromScan, headstageLayoutChange);
            // Channel selection is taken from this headstage's WPA settings and applied without an
            // offset, so hardware IDs run from 0 to the number of entries minus one.
            var wpaSettings = m_DataSource.W2100Settings.Settings[serialNumber];
            SetSelectedChannels(daqViewModel.MeaLayout, wpaSettings.ChannelSelection, false, 0, headstageLayoutChange);

            UpdateMultiwellButtonPanelViewModelButtonState(daqViewModel);
        }

        /// <summary>
        /// Combines the layouts of several W2100 headstages into one multi-linear layout with a
        /// 32-channel step per headstage. On a rescan it applies every headstage's selection;
        /// otherwise it applies only the selection of the given serial, at that headstage's offset.
        /// </summary>
        public void SetSelectedW2100HeadstageLayoutMulti(Branelor.MeaConfigurations.HeadstageChannelLayoutInfoList channelLayout, string serialNumber, bool fromScan, bool headstageLayoutChange)
        {
            var daqViewModel = m_DataAcquisitionViewModel.DaqViewModel as AlnoTra.SysaLio.DaqConfiguration.W2100ConfigCtrlViewModel;
            var currentSelectedID = DataAcquisitionSettings.SelectedMeaID;
            Branelor.MeaConfigurations.MultiLinearLayoutInfo multiLinearLayout = null;
            Branelor.MeaConfigurations.MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfoNew(channelLayout, out multiLinearLayout, 32);

            var meaIDPerHeadstage = new List<string>();
            foreach (var headstageInfo in channelLayout)
            {
                if (headstageInfo.IsEmpty)
                {
                    meaIDPerHeadstage.Add(String.Empty);
                    continue;
                }

                var meaIdentifierTemp = DataAcquisitionSettings.GetSelectedMeaIDForCurrentSelectedHeadstage(headstageInfo.SerialNumber);
                meaIDPerHeadstage.Add(meaIdentifierTemp.MeaID);
            }

            // With dual headstages the combined layout is named "Linear"; otherwise it keeps the
            // name of the currently selected MEA.
            string meaLayoutName = m_DualHeadstage ? "Linear" : currentSelectedID.MeaName;

            var layoutEx = m_DataSource.MeaConfiguration.CombinePredefined(multiLinearLayout, true, meaIDPerHeadstage,
                meaLayoutName, "Linear");
            layoutEx.IsW2100Multiwell = m_DualHeadstage;

            rawElectrodeStreamSettings.MeaLayout = layoutEx;

            // Initialize MultiWellLayout for the SelectedMeaID
            m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel.SetLayout(m_DataSource.DeviceID, rawElectrodeStreamSettings.MeaLayout, 0);

            // When m_ResetDisplay is set, all multiwell button states are re-initialized from the
            // new layout.
            if (m_ResetDisplay)
            {
                DataAcquisitionSettings.MultiwellLayoutSettings
                    .InitButtonStates(rawElectrodeStreamSettings.MeaLayout);
            }

            if (fromScan)
            {
                //1.1 rescan all
                UpdateLayoutAndViewModels(null, true, headstageLayoutChange);
                SetSelectedChannelsToTrue(layoutEx);
                UpdateMultiwellButtonPanelViewModelButtonState(daqViewModel);
            }
            else
            {
                //1.2 apply  layout for single headstage changes
                UpdateLayoutAndViewModels(serialNumber, false, headstageLayoutChange);
                var wpaSettings = m_DataSource.W2100Settings.Settings[serialNumber];
                // The multi-linear index of this serial selects which block of hardware IDs the
                // headstage's channel selection maps onto.
                var offset = layoutEx.GetMultiLinearIndexFromSerialNumber(serialNumber);
                SetSelectedChannels(layoutEx, wpaSettings.ChannelSelection, true, offset, headstageLayoutChange);

                // During a headstage layout change the button panel refresh is skipped here.
                if (!headstageLayoutChange)
                    UpdateMultiwellButtonPanelViewModelButtonState(daqViewModel);
            }
        }


        /// <summary>
        /// Mirrors the channel state map onto the multiwell settings and the button panel, only for
        /// channels whose array equals the selected array index.
        /// </summary>
        private void UpdateMultiwellButtonPanelViewModelButtonState(DaqViewModel viewModel)
        {
            foreach (var channelID in rawElectrodeStreamSettings.ChannelStateMap.ChannelIDs)
            {
                var elemState = channelID.Value;

                var arrayIndex = rawElectrodeStreamSettings.MeaLayout.GetArrayFromHardwareID(channelID.Key);
                if (arrayIndex != DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex)
                    continue;
                var electrodeID = rawElectrodeStreamSettings.MeaLayout.GetElectrodeFromHardwareID(channelID.Key).ID;

                DataAcquisitionSettings.MultiwellLayoutSettings.SetMeaButtonState(arrayIndex, electrodeID, elemState);

                //update MeaButtonViewModel
                var electrode = viewModel.MeaLayout.GetElectrodeFromHardwareID(channelID.Key);

                // The channel state is cast numerically to the button state, so both enums must
                // share their numeric values.
                var state = (BranelorUserControls.ButtonPanelItem.EnMeaButtonState)elemState;
                // Ground, Hide and NotUsed electrodes always show as Selected, whatever their
                // channel state; e.g. a Ground channel whose state is off is still drawn Selected.
                if (electrode.ElectrodeType == Branelor.MeaConfigurations.MeaElectrode.EnElectrodeType.Ground
                    || electrode.ElectrodeType == Branelor.MeaConfigurations.MeaElectrode.EnElectrodeType.Hide
                    || electrode.ElectrodeType == Branelor.MeaConfigurations.MeaElectrode.EnElectrodeType.NotUsed)
                    state = BranelorUserControls.ButtonPanelItem.EnMeaButtonState.Selected;

                viewModel.MultiwellButtonPanelViewModel.SetButtonSelected(electrode,state);
            }
        }

        /// <summary>
        /// Clamps a headstage's channel selection to what the layout allows, writes the result back
        /// into channelSel, and passes (hardware ID, selected) pairs to UpdateChannelsSelected.
        /// Example: selection [true,false,true] over Normal, Normal, Ground gives
        /// [true,false,false]; with headstageLayoutChange it gives [true,true,false].
        /// </summary>
        private void SetSelectedChannels(Branelor.MeaConfigurations.MeaLayout layout, List<bool> channelSel, bool withOffset, int index, bool headstageLayoutChange)
        {
            var selectedChannelList = new List<(int HwID, bool Selected)>();

            for (int i = 0; i < channelSel.Count; i++)
            {
                // set electrode without offset (for wp6 & wp8, or for linear headstages)
                int hwID = (withOffset)
                    ? layout.GetMultiLinearLayoutInfo().GetHardwareIDWithOffsetFromIndex(index, i)
                    : i;


                // The electrode type at the hardware ID decides whether the channel may stay
                // selected.
                var electrode = layout.GetElectrodeFromHardwareID(hwID);

                switch (electrode.ElectrodeType)
                {
                    case MeaElectrode.EnElectrodeType.Ground:
                        // whole headstage disaabled in mea (available layouts = speed specific, linear, center, left, right, bottom, top and combined  )
                        channelSel[i] = false;
                        break;
                    case MeaElectrode.EnElectrodeType.Normal:
                    // for dummies
                    case MeaElectrode.EnElectrodeType.Preset:
                    case MeaElectrode.EnElectrodeType.Preset_RetSig:
                        // Without a headstage layout change, usable electrodes keep the selection
                        // already stored.
                        if (headstageLayoutChange)
                        {
                            // for "combined" or other -> follow headstage channel selection
                            channelSel[i] = true;
                        }

                        break;
                    case MeaElectrode.EnElectrodeType.NotUsed:
                        channelSel[i] = false;
                        break;
                    // Any electrode type not listed, such as Hide, is deselected.
                    default:
                        channelSel[i] = false;
                        break;

                }
                selectedChannelList.Add(new ValueTuple<int, bool>(hwID, channelSel[i]));
            }
            UpdateChannelsSelected(selectedChannelList, headstageLayoutChange);
        }

        /// <summary>
        /// Applies each WPA headstage's stored selection at its multi-linear offset, passing
        /// headstageLayoutChange = false so usable channels keep their stored values.
        /// </summary>
        private void SetSelectedChannelsToTrue(Branelor.MeaConfigurations.MeaLayout layout)
        {

            foreach (KeyValuePair<string, JaldeVia.WpaSetting> wpaSetting in m_DataSource.W2100Settings.Settings)
            {
                var offset = layout.GetMultiLinearIndexFromSerialNumber(wpaSetting.Value.SerialNumber);
                var wpa = m_DataSource.W2100Settings.Settings[wpaSetting.Value.SerialNumber];
                // A negative index means the headstage is not part of this layout, so it is
                // skipped.
                if (offset >= 0)
                    SetSelectedChannels(layout, wpa.ChannelSelection, true, offset, false);
            }
        }

        /// <summary>
        /// Performs the Layout update and the view model updates
        /// </summary>
        private void UpdateLayoutAndViewModels(string serialNumber, bool fromScan, bool headstageLayoutChange)
        {
            // A rescan or a headstage layout change both require re-initializing the amplifier
            // board and remapping the stream settings before anything else reads the layout.
            var doReInit = fromScan || headstageLayoutChange;
            if (doReInit)
            {
                InitializeInAmpBoardConnected(EnStreamSettingsChangedAction.LayoutChanged | EnStreamSettingsChangedAction.ReInitializationNecessary);
                ReconfigureStreamSettingsMapping();
            }


            if (m_DataSource.DeviceID.IsMea21_256Device())
            {
                // The MEA21 256 device sets up stimulation per array before the channel state maps
                // and stimulation units are updated.
                m_DataSource.SetStimulationLayoutConfiguration(rawElectrodeStreamSettings.MeaLayout.GetNumberOfArrays());
                UpdateAllChannelStateMapsForDisplayControls();
                SetStimLayoutForAllUnits(m_ModeSettingsOld);
                SetSelectedChannels();
            }
            else if (m_DataSource.DeviceID.IsW2100Device())
            {
                // A W2100 lays out its sideband, quality, motion and opto streams for the
                // headstages selected now.
                UpdateAllChannelStateMapsForDisplayControls();
            }


            // The selected array index must be copied into the stream settings before the
            // electrode channel state map is rebuilt.
            if (fromScan || headstageLayoutChange)
            {
                rawElectrodeStreamSettings.SelectedArrayIndex = DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex;
                UpdateElectrodeChannelStateMap(serialNumber, headstageLayoutChange);
                UpdateArrayIndexViewModelsFromArray();
            }

            // Non-SCU devices take the array index from the multiwell settings; SCU devices change
            // it only when no serial number is given.
            if (!m_DataSource.DeviceID.IsScuDevice())
            {
                rawElectrodeStreamSettings.SelectedArrayIndex = DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex;
                m_DataAcquisitionViewModel.SelectedArrayIndex = DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex;
            }
            else if (serialNumber == null)
            {
                
                SetMultiwellSelectionToOwnScu();
            }


            // The multiwell layout is initialized after the array index is synced, so it shows the
            // right array.
            m_DataAcquisitionViewModel.InitializeMultiwellLayout(true, rawElectrodeStreamSettings.MeaLayout, DataAcquisitionSettings.MultiwellLayoutSettings, DataAcquisitionSettings.GetRtFeedbackLayoutSettings(), BranelorUserControls.ButtonPanelViewModel.EnButtonPanelType.MeaButtonBoard);

            //set headstage
            if (m_DataSource.DeviceID.IsScuDevice())
                SetDisplayLayoutFromScu();

      
            // Order matters: display layout, then view layout, then feedback reset, then the
            // stream layout is applied.
            ApplyDisplayLayout(false);
            SetDisplayLayout(headstageLayoutChange);
            ResetRealtimeFeedback();

            // LayoutChanged is applied only after re-initialization; MultiwellSelectionChanged is
            // applied on every call.
            if (fromScan || headstageLayoutChange)
            {
                ApplyLayout(EnStreamSettingsChangedAction.LayoutChanged);
            }
            ApplyLayout(EnStreamSettingsChangedAction.MultiwellSelectionChanged);

            if (m_DataSource.DeviceID.IsUsbMe64Device() || m_DataSource.DeviceID.IsUsbMe128Device() || m_DataSource.DeviceID.IsUsbMe256Device())
            {
                // auxHandling for UsbMe:
                UpdateAuxiliaryChannelSettings(false);
            }

            if (m_DataSource.DeviceID.IsMea21Device() || m_DataSource.DeviceID.IsMea21LiteDevice() || m_DataSource.DeviceID.IsMea21_256Device() || IsW2100DataSource() || m_DataSource.DeviceID.IsUsbMeDevice() || m_DataSource.DeviceID.IsScuDevice())
            {
                // Audio channels are added only when the headstage index (or virtual device) is 0.
                if (m_DataSource.DeviceID.GetHeadstageIndexOrVirtualDevice() == 0) // Only audio channels on the "Focus" headstage.
                {
                    m_DataAcquisitionViewModel.InitializeAndAddAudioChannels();
                    UpdateAudioDataSettingsUI();
                }
            }

            // The event carries the view model's selected array index, which is final only at this
            // point.
            OnEvtMeaLayoutChanged(new GalteLio.InstrumentManagement.MeaLayoutChangedEventArgs(m_DataSource.DeviceID, rawElectrodeStreamSettings.MeaLayout, m_DataAcquisitionViewModel.SelectedArrayIndex));
            if (fromScan || headstageLayoutChange)
            {
                // BehavioralDataAcquisition
                InitializeInAmpBoardConnected(EnStreamSettingsChangedAction.InitializeWpaBehavioralData);

                // On Ge2100 devices the photo tag settings are applied again after the behavioral
                // data re-initialization.
                if (this.m_DataSource != null && m_DataSource.DeviceID.IsGe2100Device())
                    ApplyLayout(EnStreamSettingsChangedAction.PhotoTagChanged);
            }
        }

        /// <summary>
        /// Picks the array an SCU should show: a multi-instance always shows array 0 and returns
        /// early, leaving the stored settings untouched. Otherwise it uses the connector of the
        /// first selected MEA layout and writes that index to the view model, the multiwell
        /// settings and the first realtime feedback layout entry.
        /// </summary>
        private void SetMultiwellSelectionToOwnScu()
        {
            if (m_DataSource.DeviceID.IsScuMultiInstance())
            {
                m_DataAcquisitionViewModel.SelectedArrayIndex = 0;
                return;
            }
            else
            {
                rawElectrodeStreamSettings.SelectedArrayIndex = DataAcquisitionSettings.GetConnectorIndexOfFirstFoundSelectedMeaLayout();
                m_DataAcquisitionViewModel.ArrayIndex(rawElectrodeStreamSettings.SelectedArrayIndex, false);
            }
            DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex = rawElectrodeStreamSettings.SelectedArrayIndex;
            //update rt feedback layout settings
            DataAcquisitionSettings.GetRtFeedbackLayoutSettings()[0].SelectedArrayIndex = rawElectrodeStreamSettings.SelectedArrayIndex  ;
        }

        /// <summary>
        ///  initializes the display layout based on the mea layout and on the arrayIndex that was choosen
        /// </summary>
        private void SetDisplayLayout(bool headstageLayoutChange)
        {
            // GetArrayName gives the configuration name; the array name comes from the layout at
            // the selected index.
            var meaConfigurationName = GetArrayName();
            var arrayName = rawElectrodeStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(m_DataAcquisitionViewModel.SelectedArrayIndex);

            if (m_DataSource.DeviceID.IsScuDevice() && m_DataSource.DeviceID.IsScuMultiInstance())
                arrayName = meaConfigurationName;

            // On SCU devices the display is rebuilt here only on a headstage layout change.
            if (!m_DataSource.DeviceID.IsScuDevice() || headstageLayoutChange)
            {
                UpdateDisplayLayoutTo(rawElectrodeStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(m_DataAcquisitionViewModel.SelectedArrayIndex), meaConfigurationName, arrayName);

                // The overview display is given the layout only when it has at least one
                // electrode.
                if (rawElectrodeStreamSettings.MeaLayout.GetNumberOfAllElectrodes() > 0)
                    m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel?.SetLayout(m_DataSource.DeviceID, rawElectrodeStreamSettings.MeaLayout, m_DataAcquisitionViewModel.SelectedArrayIndex);
            }
        }

        /// <summary>
        /// On SCU devices: a multi-instance always shows array 0 and forces the selected index to
        /// 0. Otherwise the display title is the MEA name and array name joined by a space, e.g.
        /// "M" and "A" give "M A".
        /// </summary>
        private void SetDisplayLayoutFromScu()
        {
            var meaArrayDisplayBoardUniqueName = GetArrayName();
            var arrayName = rawElectrodeStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(m_DataAcquisitionViewModel.SelectedArrayIndex);

            if (!m_DataSource.DeviceID.IsScuDevice() || m_DataSource.DeviceID.IsScuMultiInstance())
            {
                UpdateDisplayLayoutTo(rawElectrodeStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(0), meaArrayDisplayBoardUniqueName, arrayName);
                m_DataAcquisitionViewModel.SelectedArrayIndex = 0;
                return;
            }

            string otherName = rawElectrodeStreamSettings.MeaLayout.MeaName + " " + rawElectrodeStreamSettings.MeaLayout.GetArrayNameFromArrayIndex(m_DataAcquisitionViewModel.SelectedArrayIndex);
            UpdateDisplayLayoutTo(rawElectrodeStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(m_DataAcquisitionViewModel.SelectedArrayIndex), otherName, arrayName);

            if (rawElectrodeStreamSettings.MeaLayout.GetNumberOfAllElectrodes() > 0)
                m_DataAcquisitionViewModel.DaqOverviewDisplayViewModel?.SetLayout(m_DataSource.DeviceID, rawElectrodeStreamSettings.MeaLayout, m_DataAcquisitionViewModel.SelectedArrayIndex);
        }

        /// <summary>
        /// Does nothing when the device has no realtime feedback; otherwise clears statistics,
        /// stops feedback and switches it off so a new layout never runs with stale feedback.
        /// </summary>
        private void ResetRealtimeFeedback()
        {
            if (!m_DataSource.DeviceID.IsRealtimeFeedbackAvailable())
                return;

            electrodeStatistics.Clear();
            m_DataAcquisitionViewModel.UpdateIsRealtimeFeedbackTabVisible();
            StopFeedbackIfAvailable();
            DataAcquisitionSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn = false;
            m_DataAcquisitionViewModel.RealtimeFeedbackViewModel.RealtimeFeedbackOnChanged();

            // The selected array is pushed to the feedback view only outside W2100 multi-headstage
            // mode.
            if (!m_DataSource.W2100Settings.MultiHeadstageMode && m_DataAcquisitionViewModel.RealtimeFeedbackViewModel != null)
                m_DataAcquisitionViewModel.RealtimeFeedbackViewModel.SetSelectedItem(DataAcquisitionSettings.MultiwellLayoutSettings.SelectedArrayIndex);
        }
    }
}

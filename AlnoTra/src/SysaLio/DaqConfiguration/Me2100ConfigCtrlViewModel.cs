/*
 * Backs the setup view for a headstage-based acquisition device. It builds a list of headstage
 * items from the data source's headstage settings, tracks the selected headstage and its electrode
 * layout, and sends reference-electrode switch and subtraction changes to the device and to event
 * listeners. ScanMe2100Headstages is the main path: it copies device settings into the data
 * source, rebuilds the items, restores or defaults the per-headstage layout records in
 * dataAcquisitionSettings, selects the first connected headstage and pushes layouts to
 * dataAcquisition. The reference-electrode properties work on the MeaLayoutInfo stored under the
 * selected headstage's serial number, so they need a scan and a selection first.
 */
using JaldeVia;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using GalteLio.InstrumentManagement;
using GalteLio.Layout;
using NorneMex.Core.Instruments.Contracts;
using BranelorUserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    /// <summary>
    /// Uses branelorDataSource, dataAcquisition, dataAcquisitionSettings,
    /// MultiwellButtonPanelViewModel and OnChanged without declaring them here. With the
    /// parameterless constructor branelorDataSource is not set, and several getters return fixed
    /// values for that case.
    /// </summary>
    public class Me2100ConfigCtrlViewModel : DaqViewModel
    {
        private const int DefaultHeadstageDisplayRowCount = 1;

        private const string HEADSTAGE_IMAGE_NAME = "Headstage.png";

        private const string HEADSTAGE_NAME = "ME2100_32";

        /// <summary>
        /// Created once in Init. PopulateMe2100HeadstageItems clears and refills this same
        /// instance, so it is never replaced after construction.
        /// </summary>
        private Me2100HeadstageItems availableMe2100HeadstageItems;

        private bool isDataAcquisitionRunning;
        private bool isRecorderRecording;
        private bool isDataAcquisitionConnected;
        private Me2100HeadstageItem selectedMe2100Headstage;
        private bool isStimulatorRunning;
        private int headstageDisplayRowCount;
        private int headstageDisplayColumnCount;
        /// <summary>
        /// Set from the global test-mode flag in Init. Only MinSuspendDuration reads it, where it
        /// lowers the minimum from 5 to 1.
        /// </summary>
        private bool isHardInitDone;

        public event Action<bool> EvtMe2100HeadstageConnectionChanged;

        public event Action<SelectedMeaEventArgs> EvtSelectedMeaChanged;

        /// <summary>
        /// Arguments are the connector index, switch position, reference mode and a flag. The
        /// ReferenceElectrodeSwitchPosition setter raises this twice per change: first with the old
        /// position and false, then with the new position and true.
        /// </summary>
        public event Action<int, EnMe2100ReferenceElectrodeSwitchPosition, EnMe2100ReferenceElectrodeMode, bool> EvtReferenceElectrodeSwitchPositionChanged;

        /// <summary>
        /// The first index is 0 for multi-instance devices of this type and otherwise the layout's
        /// connector index. The second is always the layout's connector index, which is also what
        /// the device call uses.
        /// </summary>
        public event Action<int, int, EnMe2100ReferenceElectrodeSwitchPosition, EnMe2100ReferenceElectrodeMode> EvtMe2100ReferenceElectrodeModeChanged;

        private MeaGuiItems availableHeadstageLayouts;

        /// <summary>
        /// Does not call Init, so availableMe2100HeadstageItems and AvailableHeadstageLayouts stay
        /// null. Any member that dereferences them or branelorDataSource is unusable on an instance
        /// built this way.
        /// </summary>
        public Me2100ConfigCtrlViewModel()
        {
            HeadstageDisplayRowCount = 2;
            HeadstageDisplayColumnCount = 2;
        }

        public Me2100ConfigCtrlViewModel(DataSource ds, DataAcquisition dataAcquisition, DataAcquisitionSettings dataAcquisitionSettings, MeaLayout meaLayout)
            : base(ds, dataAcquisition, dataAcquisitionSettings, meaLayout)
        {
            base.dataAcquisitionSettings = dataAcquisitionSettings;
            // Init reads ds.DeviceID, so ds must not be null. Init also needs dataAcquisition for
            // the test-mode flag, and treats a missing one as not in test mode.
            Init(ds.DeviceID);
        }

        public Me2100HeadstageItems AvailableMe2100HeadstageItems
        {
            get
            {
                // With a data source, the real items filled by ScanMe2100Headstages are returned.
                // Without one, each read swaps in dummy items, but only if the list was created;
                // after the parameterless constructor this returns null.
                if (branelorDataSource != null)
                {
                    return availableMe2100HeadstageItems;
                }
                if (availableMe2100HeadstageItems != null)
                {
                    availableMe2100HeadstageItems.HsItems = Me2100HeadstageItems.GetDummyItems().HsItems;
                }
                return availableMe2100HeadstageItems;
            }
        }

        public override bool IsDataAcquisitionRunning
        {
            get
            {
                return isDataAcquisitionRunning;
            }
            set
            {
                isDataAcquisitionRunning = value;
                // The channel button panel is locked while acquisition runs.
                // IsReferenceElectrodeSubtractionEnabled is raised as well because its getter
                // reads isDataAcquisitionRunning.
                MultiwellButtonPanelViewModel.IsEnabled = !value;
                base.OnChanged("IsDataAcquisitionRunning");
                base.OnChanged("IsReferenceElectrodeSubtractionEnabled");
            }
        }

        public bool IsRecorderRecording
        {
            get
            {
                return isRecorderRecording;
            }
            set
            {
                isRecorderRecording = value;
                OnChanged("IsRecorderRecording");
            }
        }

        public override bool IsStimulatorRunning
        {
            get
            {
                return isStimulatorRunning;
            }
            set
            {
                isStimulatorRunning = value;
                OnChanged("IsStimulatorRunning");
            }
        }

        public override bool IsDataAcquisitionConnected
        {
            get
            {
                return isDataAcquisitionConnected;
            }
            set
            {
                isDataAcquisitionConnected = value;
                // This only ever disables the panel. Connecting with a headstage present leaves
                // the panel as it is; SendBranelorInformation is what enables it.
                if (value && !IsMe2100HeadstageConnected)
                {
                    MultiwellButtonPanelViewModel.IsEnabled = false;
                }
                OnChanged("IsDataAcquisitionConnected");
            }
        }

        public bool IsMe2100DeviceButNotWithMuPaHeadstage => IsMe2100Device && !IsMuPaHeadstage;

        public bool IsMe2100Device => branelorDataSource != null && branelorDataSource.DeviceID.IsMe2100Device();

        public bool IsBetaScreenDevice => branelorDataSource != null && branelorDataSource.DeviceID.IsBetaScreenDevice();

        /// <summary>
        /// The loop reads branelorDataSource.DeviceID before any null check, so this property needs
        /// a data source.
        /// </summary>
        public bool IsMuPaHeadstage
        {
            get
            {
                bool isMuPaHeadstage = false;
                // Without a break, the last headstage with a valid serial decides the result. This
                // needs branelorDataSource to be set: the loop reads it before the null-conditional
                // check below.
                foreach (KeyValuePair<string, Me2100HeadstageSetting> headstageSetting in branelorDataSource.DeviceID.Me2100Settings.HeadstageSettings)
                {
                    if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(headstageSetting.Value.SerialNumber))
                    {
                        isMuPaHeadstage = headstageSetting.Value.ScuHeadstageId == DeviceID.EnScuHeadstageId.MuPaSPartMEA30;
                    }
                }
                return branelorDataSource?.DeviceID.IsMe2100Device() == true && isMuPaHeadstage;
            }
        }

        /// <summary>
        /// The assignment inside the condition stops at the first valid-serial headstage with the
        /// matching ID. Valid headstages with other IDs reset the flag to false and the loop
        /// continues. The result is therefore true if any valid headstage matches. For example,
        /// with [A valid and matching, B valid and other], the loop breaks at A and returns true.
        /// IsMuPaHeadstage differs: there the last valid headstage decides.
        /// </summary>
        private bool IsGrapheneHeadstage
        {
            get
            {
                bool isGrapheneHeadstage = false;
                foreach (KeyValuePair<string, Me2100HeadstageSetting> headstageSetting in branelorDataSource.DeviceID.Me2100Settings.HeadstageSettings)
                {
                    if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(headstageSetting.Value.SerialNumber) && (isGrapheneHeadstage = headstageSetting.Value.ScuHeadstageId == DeviceID.EnScuHeadstageId.GrapheneIBA1024))
                    {
                        break;
                    }
                }
                return branelorDataSource?.DeviceID.IsMe2100Device() == true && isGrapheneHeadstage;
            }
        }

        public int HeadstageDisplayRowCount
        {
            get
            {
                return headstageDisplayRowCount;
            }
            set
            {
                headstageDisplayRowCount = value;
                OnChanged("HeadstageDisplayRowCount");
            }
        }

        public int HeadstageDisplayColumnCount
        {
            get
            {
                return headstageDisplayColumnCount;
            }
            set
            {
                headstageDisplayColumnCount = value;
                OnChanged("HeadstageDisplayColumnCount");
            }
        }

        /// <summary>
        /// With no data source this reports connected. Otherwise it uses the Connected flag of the
        /// first selected headstage's settings, and reports false when no headstage is selected.
        /// </summary>
        public bool IsMe2100HeadstageConnected
        {
            get
            {
                if (branelorDataSource == null)
                {
                    return true;
                }
                if (branelorDataSource.Me2100Settings.GetNumberOfSelectedMe2100Headstages() > 0)
                {
                    return branelorDataSource.Me2100Settings.GetSelectedMe2100HeadstageSettings().First().Connected;
                }
                return false;
            }
        }

        public bool IsMultiHeadstageMode => branelorDataSource?.Me2100Settings.MultiHeadstageMode ?? false;

        public MeaGuiItems AvailableHeadstageLayouts
        {
            get
            {
                return availableHeadstageLayouts;
            }
            set
            {
                availableHeadstageLayouts = value;
            }
        }

        /// <summary>
        /// Without settings a placeholder item is returned. With a selected headstage, the layout
        /// ID stored for that headstage's serial is looked up in AvailableHeadstageLayouts. With no
        /// selection the result is null.
        /// </summary>
        public MeaGuiItem SelectedHeadstageLayout
        {
            get
            {
                if (dataAcquisitionSettings == null)
                {
                    return new MeaGuiItem(new ValueTuple<string, string, string, int>("testID", "testname", null, 1));
                }
                if (selectedMe2100Headstage != null)
                {
                    MeaIdentifier meaIdentifier = dataAcquisitionSettings.GetSelectedMeaIDForCurrentSelectedHeadstage(selectedMe2100Headstage.SerialNumber);
                    return AvailableHeadstageLayouts.FindMea(meaIdentifier.MeaID);
                }
                return null;
            }
            set
            {
                // A null assignment leaves the settings and the device untouched.
                if (value == null)
                {
                    return;
                }
                // The settings are updated first. The headstage's channel count comes from the
                // data source's settings keyed by serial, so a headstage must be selected and its
                // serial must be present there.
                dataAcquisitionSettings.SelectedMeaID = new MeaIdentifier(value.MeaID.MeaID, value.MeaID.MeaName);
                int numberOfElectrodeChannels = branelorDataSource.Me2100Settings.HeadstageSettings[selectedMe2100Headstage.SerialNumber].NumberOfChannels;
                dataAcquisitionSettings.SetSelectedMeaIDForCurrentSelectedHeadstage(selectedMe2100Headstage.SerialNumber, numberOfElectrodeChannels);
                OnEvtSelectedMeaChanged(new SelectedMeaEventArgs(value.MeaID));
                // Multi-instance devices receive no channel map, only the selected serial. Other
                // devices get a map built from every headstage item, connected or not.
                if (branelorDataSource.DeviceID.IsScuMultiInstance())
                {
                    dataAcquisition.SetSelectedScuHeadstageLayout(null, selectedMe2100Headstage.SerialNumber);
                    return;
                }
                HeadstageChannelLayoutInfoList headstageChannelLayoutInfoMap = GetHeadstageChannelLayoutInfoMap();
                dataAcquisition.SetSelectedScuHeadstageLayout(headstageChannelLayoutInfoMap, selectedMe2100Headstage.SerialNumber);
            }
        }

        public Me2100HeadstageItem SelectedMe2100Headstage
        {
            get
            {
                return selectedMe2100Headstage;
            }
            // The field is stored first because SetMe2100SelectedScuHeadstageIndex reads
            // selectedMe2100Headstage.
            set
            {
                selectedMe2100Headstage = value;
                if (value != null)
                {
                    if (IsMe2100MultiwellMode)
                    {
                        SetMe2100SelectedScuHeadstageIndex(false);
                    }
                    int numberOfElectrodeChannels = selectedMe2100Headstage.NumberOfElectrodeChannels;
                    // The layout list is reloaded only when the channel count changes. For
                    // example, moving between two headstages that both report 32 channels keeps
                    // the current list.
                    if (AvailableHeadstageLayouts.NumberOfElectrodeChannels != numberOfElectrodeChannels)
                    {
                        List<ValueTuple<string, string, string, int>> availableMeaIDsForChannels = branelorDataSource.MeaConfiguration.GetAvailableMeaIDsForChannels(numberOfElectrodeChannels, DataSourceMeaConfiguration.EnLayoutUsage.Recording);
                        LoadAvailableHeadstageLayouts(availableMeaIDsForChannels, numberOfElectrodeChannels);
                    }
                    OnChanged("SelectedHeadstageLayout");
                }
                OnChanged("SelectedMe2100Headstage");
                // This dereferences branelorDataSource even when value is null. The four
                // reference-electrode properties all depend on the selected headstage, so they are
                // re-raised here.
                if (branelorDataSource.DeviceID.IsMe2100Device())
                {
                    OnChanged("ReferenceElectrodeSwitchPosition");
                    OnChanged("ReferenceElectrodeSubtractionOn");
                    OnChanged("IsReferenceElectrodeSwitchPositionEnabled");
                    OnChanged("IsReferenceElectrodeSubtractionEnabled");
                }
            }
        }

        public EnMe2100ReferenceElectrodeSwitchPosition ReferenceElectrodeSwitchPosition
        {
            // Reference is the fallback when nothing is selected or the selected serial has no
            // layout record.
            get
            {
                if (SelectedMe2100Headstage == null)
                {
                    return EnMe2100ReferenceElectrodeSwitchPosition.Reference;
                }
                if (dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.TryGetValue(SelectedMe2100Headstage.SerialNumber, out MeaLayoutInfo meaLayoutInfo))
                {
                    return meaLayoutInfo.Me2100ReferenceElectrodeSwitchPosition;
                }
                return EnMe2100ReferenceElectrodeSwitchPosition.Reference;
            }
            // SelectedMe2100Headstage must be non-null here, because its serial is read before any
            // check. An unknown serial makes the setter do nothing.
            set
            {
                if (dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.TryGetValue(SelectedMe2100Headstage.SerialNumber, out MeaLayoutInfo meaLayoutInfo))
                {
                    int connectorIndex = meaLayoutInfo.HeadstageConnectorIndex;
                    // For the event only, multi-instance devices of this type use index 0. The
                    // device call below always uses the layout's own connector index.
                    if (IsMe2100Device)
                    {
                        connectorIndex = ((!branelorDataSource.DeviceID.IsScuMultiInstance()) ? meaLayoutInfo.HeadstageConnectorIndex : 0);
                    }
                    // The first event still carries the old position because the layout record is
                    // updated only after both events.
                    EvtReferenceElectrodeSwitchPositionChanged?.Invoke(connectorIndex, meaLayoutInfo.Me2100ReferenceElectrodeSwitchPosition, meaLayoutInfo.Me2100ReferenceElectrodeMode, arg4: false);
                    EvtReferenceElectrodeSwitchPositionChanged?.Invoke(connectorIndex, value, meaLayoutInfo.Me2100ReferenceElectrodeMode, arg4: true);
                    meaLayoutInfo.Me2100ReferenceElectrodeSwitchPosition = value;
                    // Moving to Reference forces subtraction off through the property setter. That
                    // setter sends the mode to the device and raises its own event before the
                    // switch state is sent below.
                    if (value == EnMe2100ReferenceElectrodeSwitchPosition.Reference)
                    {
                        ReferenceElectrodeSubtractionOn = false;
                    }
                    DeviceResult deviceResult = branelorDataSource.SetMe2100ReferenceElectrodeSwitchState(meaLayoutInfo.HeadstageConnectorIndex, value);
                    // On failure a message box is shown, but the stored position stays at the new
                    // value.
                    if (!deviceResult.IsOK())
                    {
                        MessageBox.Show(deviceResult.Message);
                    }
                    OnChanged("IsReferenceElectrodeSubtractionEnabled");
                }
            }
        }

        public bool ReferenceElectrodeSubtractionOn
        {
            get
            {
                if (SelectedMe2100Headstage == null)
                {
                    return false;
                }
                if (dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.TryGetValue(SelectedMe2100Headstage.SerialNumber, out MeaLayoutInfo meaLayoutInfo))
                {
                    // Any mode other than Off or SubtractOn reads as false.
                    switch (meaLayoutInfo.Me2100ReferenceElectrodeMode)
                    {
                        case EnMe2100ReferenceElectrodeMode.Off:
                            return false;
                        case EnMe2100ReferenceElectrodeMode.SubtractOn:
                            return true;
                    }
                }
                return false;
            }
            set
            {
                if (dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.TryGetValue(SelectedMe2100Headstage.SerialNumber, out MeaLayoutInfo meaLayoutInfo))
                {
                    // Subtraction is turned on only when requested and the switch is away from
                    // Reference. For example, true with the switch at Reference stores Off.
                    meaLayoutInfo.Me2100ReferenceElectrodeMode = ((value && meaLayoutInfo.Me2100ReferenceElectrodeSwitchPosition != EnMe2100ReferenceElectrodeSwitchPosition.Reference) ? EnMe2100ReferenceElectrodeMode.SubtractOn : EnMe2100ReferenceElectrodeMode.Off);
                    // The device is written before listeners are told. The error, if any, is shown
                    // only after the event has fired.
                    DeviceResult deviceResult = branelorDataSource.SetMe2100ReferenceElectrodeMode(meaLayoutInfo.HeadstageConnectorIndex, meaLayoutInfo.Me2100ReferenceElectrodeMode);
                    int index_APConfiguration = meaLayoutInfo.HeadstageConnectorIndex;
                    if (IsMe2100Device && branelorDataSource.DeviceID.IsScuMultiInstance())
                    {
                        index_APConfiguration = 0;
                    }
                    EvtMe2100ReferenceElectrodeModeChanged?.Invoke(index_APConfiguration, meaLayoutInfo.HeadstageConnectorIndex, meaLayoutInfo.Me2100ReferenceElectrodeSwitchPosition, meaLayoutInfo.Me2100ReferenceElectrodeMode);
                    if (!deviceResult.IsOK())
                    {
                        MessageBox.Show(deviceResult.Message);
                    }
                    OnChanged("ReferenceElectrodeSubtractionOn");
                }
            }
        }

        /// <summary>
        /// Enabled only when the selected headstage has a layout record, neither acquisition nor
        /// the stimulator is running, and the switch is not at Reference.
        /// </summary>
        public bool IsReferenceElectrodeSubtractionEnabled
        {
            get
            {
                if (SelectedMe2100Headstage == null)
                {
                    return false;
                }
                if (dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.TryGetValue(SelectedMe2100Headstage.SerialNumber, out MeaLayoutInfo meaLayoutInfo))
                {
                    if (isDataAcquisitionRunning)
                    {
                        return false;
                    }
                    if (isStimulatorRunning)
                    {
                        return false;
                    }
                    return meaLayoutInfo.Me2100ReferenceElectrodeSwitchPosition != EnMe2100ReferenceElectrodeSwitchPosition.Reference;
                }
                return false;
            }
        }

        /// <summary>
        /// Maps each switch position to whether it can be chosen. Reference is always present and
        /// true. Other positions are added only when IsMe2100Device holds and IsMuPaHeadstage does
        /// not, when IsGrapheneHeadstage is false, and when a headstage is selected. In every other
        /// case those keys are absent.
        /// </summary>
        public Dictionary<EnMe2100ReferenceElectrodeSwitchPosition, bool> IsReferenceElectrodeSwitchPositionEnabled
        {
            get
            {
                Dictionary<EnMe2100ReferenceElectrodeSwitchPosition, bool> dictionary = new Dictionary<EnMe2100ReferenceElectrodeSwitchPosition, bool>();
                foreach (object value in Enum.GetValues(typeof(EnMe2100ReferenceElectrodeSwitchPosition)))
                {
                    EnMe2100ReferenceElectrodeSwitchPosition arg = (EnMe2100ReferenceElectrodeSwitchPosition)value;
                    EnMe2100ReferenceElectrodeSwitchPosition enMe2100ReferenceElectrodeSwitchPosition = arg;
                    if (enMe2100ReferenceElectrodeSwitchPosition == EnMe2100ReferenceElectrodeSwitchPosition.Reference)
                    {
                        dictionary.Add(arg, true);
                    }
                    else if (IsMe2100Device && !IsMuPaHeadstage)
                    {
                        if (IsGrapheneHeadstage)
                        {
                            continue;
                        }
                        if (SelectedMe2100Headstage != null)
                        {
                            // A position is enabled when the button panel item whose hardware ID
                            // maps to that position, for this headstage's array index, is
                            // Selected.
                            int hwIdFromMe2100ReferenceElectrodeSwitchPosition = Me2100ReferenceElectrodeHelper.GetHwIDFromMe2100ReferenceElectrodeSwitchPosition(SelectedMe2100Headstage.MultiInstanceArrayIndex, arg, base.MeaLayout);
                            // First throws InvalidOperationException when no panel item has that
                            // hardware ID, so the panel must contain it.
                            dictionary.Add(arg, MultiwellButtonPanelViewModel.PanelItems.First((ButtonPanelItem i) => i.HardwareID == hwIdFromMe2100ReferenceElectrodeSwitchPosition).ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
                        }
                    }
                }
                return dictionary;
            }
        }

        public string LabelDeviceHeader
        {
            get
            {
                // A known DeviceID of an unlisted type leaves the empty string. Only the case with
                // no data source gets the generic text.
                string result = string.Empty;
                DeviceID deviceID = branelorDataSource?.DeviceID;
                if (deviceID != null)
                {
                    if (deviceID.IsMe2100Device())
                    {
                        result = "ME2100 System Setup";
                    }
                    else if (deviceID.IsGe2100Device())
                    {
                        result = "GE2100 System Setup";
                    }
                    else if (deviceID.IsMea2100LpDevice())
                    {
                        result = "MEA2100-Mini System Setup";
                    }
                    else if (deviceID.IsBetaScreenDevice())
                    {
                        result = "MEA2100-Beta-Screen\nSystem Setup";
                    }
                }
                else
                {
                    result = "System Setup";
                }
                return result;
            }
        }

        public bool IsPowerSwitchAvailable
        {
            get
            {
                // True only for this device type, in multi-instance mode, when HasScuHsPowerSwitch
                // reports a switch. This needs a data source.
                if (branelorDataSource.DeviceID.IsMea2100LpDevice())
                {
                    if (branelorDataSource.Me2100Settings.IsMe2100MultiInstanceMode)
                    {
                        branelorDataSource.HasScuHsPowerSwitch(out bool hasSwitch);
                        return hasSwitch;
                    }
                    return false;
                }
                return false;
            }
        }

        public bool IsTimerActivated
        {
            get
            {
                return branelorDataSource?.Me2100Settings.SuspendModeEnabled == true;
            }
            set
            {
                // The data source settings and the DeviceID settings are both written so the two
                // copies agree. Listeners are then told through dataAcquisition with the combined
                // timer kind.
                branelorDataSource.Me2100Settings.SuspendModeEnabled = value;
                branelorDataSource.DeviceID.Me2100Settings.SuspendModeEnabled = value;
                dataAcquisition.SendEvtExperimentTimerChanged(EnExperimentTimer.Combined, value);
            }
        }

        public int AcquisitionDuration
        {
            get
            {
                // The stored value is 60 times the shown one, and the getter uses integer
                // division. For example, a stored 150 reads as 2. With no data source the result
                // is 1.
                return branelorDataSource?.Me2100Settings.SuspendModeAcqDuration / 60 ?? 1;
            }
            set
            {
                // For example, 3 is stored as 180 in both settings copies.
                branelorDataSource.Me2100Settings.SuspendModeAcqDuration = value * 60 / 1;
                branelorDataSource.DeviceID.Me2100Settings.SuspendModeAcqDuration = value * 60 / 1;
            }
        }

        public int MinSuspendDuration
        {
            get
            {
                if (isHardInitDone)
                {
                    return 1;
                }
                return 5;
            }
        }

        public int SuspendDuration
        {
            get
            {
                // Same scaling as AcquisitionDuration. For example, a stored 300 reads as 5, and 5
                // is also the result when there is no data source.
                return branelorDataSource?.Me2100Settings.SuspendModeSleepDuration / 60 ?? 5;
            }
            set
            {
                branelorDataSource.Me2100Settings.SuspendModeSleepDuration = value * 60 / 1;
                branelorDataSource.DeviceID.Me2100Settings.SuspendModeSleepDuration = value * 60 / 1;
            }
        }

        private void Init(DeviceID deviceID)
        {
            bool? testMode = dataAcquisition?.GlobalEnvironment.TestMode;
            // With no data acquisition testMode is null, which reads as false.
            isHardInitDone = testMode.GetValueOrDefault();
            availableMe2100HeadstageItems = new Me2100HeadstageItems(Me2100ScuSettings.MaxNumberOfMe2100Headstages);
            // Multi-instance devices show one headstage cell, and each new item's visibility
            // follows its Connected flag. Other devices get a 2 by 2 grid.
            if (deviceID != null && deviceID.IsScuMultiInstance())
            {
                HeadstageDisplayRowCount = 1;
                HeadstageDisplayColumnCount = 1;
                foreach (Me2100HeadstageItem hsItem in availableMe2100HeadstageItems.HsItems)
                {
                    hsItem.IsVisible = hsItem.Connected;
                }
            }
            else
            {
                HeadstageDisplayRowCount = 2;
                HeadstageDisplayColumnCount = 2;
            }
            InitMultiwellButtonPanelVM();
            AvailableHeadstageLayouts = new MeaGuiItems();
        }

        /// <summary>
        /// The data source's selection is updated first, then dataAcquisition, whose result is
        /// written back into args.StateChangeSucceeded. IsReferenceElectrodeSwitchPositionEnabled
        /// is raised because it reads the panel button states.
        /// </summary>
        protected override void HandleChannelSelection(ButtonChangedEventArgs args, int multiwellArrayIndex)
        {
            HandleMe2100SelectionOfOneChannel(args);
            args.StateChangeSucceeded = dataAcquisition.UpdateChannelSelected(args.HardwareID, args.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
            OnChanged("IsReferenceElectrodeSwitchPositionEnabled");
        }

        /// <summary>
        /// Each button is applied to the data source one by one, followed by a single batch update
        /// to dataAcquisition.
        /// </summary>
        protected override void HandleSelectionOfManyChannels(List<ButtonChangedEventArgs> changedButtons)
        {
            foreach (ButtonChangedEventArgs changedButton in changedButtons)
            {
                branelorDataSource.SelectMe2100Channel(changedButton.SerialNumber, changedButton.HardwareIDWithoutOffset, changedButton.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
            }
            dataAcquisition.UpdateManyChannelsSelected(changedButtons);
        }

        /// <summary>
        /// The data source takes HardwareIDWithoutOffset, while HandleChannelSelection passes
        /// args.HardwareID to dataAcquisition.
        /// </summary>
        private void HandleMe2100SelectionOfOneChannel(ButtonChangedEventArgs args)
        {
            branelorDataSource.SelectMe2100Channel(args.SerialNumber, args.HardwareIDWithoutOffset, args.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
        }

        public DeviceResult ScanMe2100Headstages(bool fromInitDevice, bool isDeserialized, bool isMe2100MultiInstance)
        {
            // This snapshot is taken before Me2100Settings is replaced below. The restore loop
            // copies per-headstage settings from it back into the DeviceID settings.
            Me2100ScuSettings lastShowMe2100ScuSettings = branelorDataSource.Me2100Settings.Copy();
            DeviceResult deviceResult;
            if (IsDataAcquisitionConnected)
            {
                bool hasSwitch = false;
                // The power switch is queried only for this device type; otherwise hasSwitch stays
                // false.
                if (branelorDataSource.DeviceID.IsMea2100LpDevice())
                {
                    branelorDataSource.HasScuHsPowerSwitch(out hasSwitch);
                }
                if (branelorDataSource.DeviceID.IsScuMultiInstance())
                {
                    // Replacing the settings would drop the suspend-mode values. With a switch
                    // they are saved, written back, and the result is copied into DeviceID so both
                    // copies match.
                    if (hasSwitch)
                    {
                        bool suspendModeEnabled = branelorDataSource.Me2100Settings.SuspendModeEnabled;
                        int suspendModeAcqDuration = branelorDataSource.Me2100Settings.SuspendModeAcqDuration;
                        int suspendModeSleepDuration = branelorDataSource.Me2100Settings.SuspendModeSleepDuration;
                        branelorDataSource.Me2100Settings = branelorDataSource.DeviceID.GetMe2100HeadstageSettingsForSelectedHeadstage().Copy();
                        branelorDataSource.Me2100Settings.SuspendModeEnabled = suspendModeEnabled;
                        branelorDataSource.Me2100Settings.SuspendModeAcqDuration = suspendModeAcqDuration;
                        branelorDataSource.Me2100Settings.SuspendModeSleepDuration = suspendModeSleepDuration;
                        branelorDataSource.DeviceID.Me2100Settings = branelorDataSource.Me2100Settings.Copy();
                    }
                    else
                    {
                        branelorDataSource.Me2100Settings = branelorDataSource.DeviceID.GetMe2100HeadstageSettingsForSelectedHeadstage().Copy();
                    }
                }
                else
                {
                    // Non-multi-instance devices take a full copy of the DeviceID settings.
                    branelorDataSource.Me2100Settings = branelorDataSource.DeviceID.Me2100Settings.Copy();
                }
                deviceResult = DeviceResult.CreateOkResult();
            }
            else
            {
                Dictionary<string, Me2100HeadstageSetting> headstageSettings = branelorDataSource.Me2100Settings.HeadstageSettings;
                // Clearing the headstage settings means PopulateMe2100HeadstageItems below builds
                // no items, so every layout record becomes empty.
                headstageSettings.Clear();
                deviceResult = DeviceResult.CreateFailResult("Interface board is not connected");
                MessageBox.Show("Error scanning ME2100 headstages: " + deviceResult.Message);
                MultiwellButtonPanelViewModel.IsEnabled = false;
                OnChanged("IsMe2100HeadstageConnected");
                OnEvtMe2100HeadstageConnectionChanged(IsMe2100HeadstageConnected);
            }
            // Deserialized scans of multi-instance devices keep only connected headstages. Every
            // other scan keeps all headstages.
            if (isDeserialized)
            {
                PopulateMe2100HeadstageItems(branelorDataSource.DeviceID.IsScuMultiInstance());
            }
            else
            {
                PopulateMe2100HeadstageItems(isConnectedOnly: false);
            }
            OnChanged("AvailableMe2100HeadstageItems");
            // The current layout records are saved twice: once into the settings' deserialized
            // slot, and once into a local copy used for the restore. The live dictionary is then
            // emptied and rebuilt from the new items.
            dataAcquisitionSettings.SelectedMeaLayoutsForHeadstagesDeserialized = dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.Copy();
            MeaLayoutsForHeadstages selectedMeaLayoutsForHeadstagesDeserialized = dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.Copy();
            dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.Clear();
            foreach (Me2100HeadstageItem hsItem in availableMe2100HeadstageItems.HsItems)
            {
                // A saved record is restored only for a valid serial that had one. The current
                // connector index replaces the saved one, which is kept in
                // HeadstageConnectorIndexDeserialized. For example, a headstage saved at connector
                // 2 and now found at 0 ends with index 0 and deserialized index 2.
                if (Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(hsItem.SerialNumber) && selectedMeaLayoutsForHeadstagesDeserialized.MeaLayoutInfos.ContainsKey(hsItem.SerialNumber))
                {
                    int headstageConnectorIndex = hsItem.HeadstageConnectorIndex;
                    int headstageConnectorIndexDeserialized = selectedMeaLayoutsForHeadstagesDeserialized.MeaLayoutInfos[hsItem.SerialNumber].HeadstageConnectorIndex;
                    dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[hsItem.SerialNumber] = selectedMeaLayoutsForHeadstagesDeserialized.MeaLayoutInfos[hsItem.SerialNumber].Copy();
                    dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[hsItem.SerialNumber].HeadstageConnectorIndex = headstageConnectorIndex;
                    dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos[hsItem.SerialNumber].HeadstageConnectorIndexDeserialized = headstageConnectorIndexDeserialized;
                    // The DeviceID entry is also reset from the pre-scan snapshot, with the
                    // current connector index and marked connected. The snapshot must hold this
                    // serial for the lookup to succeed.
                    if (branelorDataSource.DeviceID.Me2100Settings.HeadstageSettings.ContainsKey(hsItem.SerialNumber))
                    {
                        branelorDataSource.DeviceID.Me2100Settings.HeadstageSettings[hsItem.SerialNumber] = lastShowMe2100ScuSettings.HeadstageSettings[hsItem.SerialNumber];
                        branelorDataSource.DeviceID.Me2100Settings.HeadstageSettings[hsItem.SerialNumber].HeadstageConnectorIndex = headstageConnectorIndex;
                        branelorDataSource.DeviceID.Me2100Settings.HeadstageSettings[hsItem.SerialNumber].Connected = true;
                    }
                    continue;
                }
                // Headstages with no saved record get defaults. When they report channels, the
                // default layout for that channel count is set first.
                if (hsItem.NumberOfElectrodeChannels > 0)
                {
                    MeaIdentifier meaIdentifier = GetDefaultMeaIdForNumberOfChannels(hsItem.NumberOfElectrodeChannels);
                    dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.SetDefaultLayout(meaIdentifier);
                    dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.AddDefault(hsItem.SerialNumber, hsItem.HeadstageConnectorIndex, hsItem.NumberOfElectrodeChannels);
                }
                else
                {
                    dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.AddDefault(hsItem.SerialNumber, hsItem.HeadstageConnectorIndex, hsItem.NumberOfElectrodeChannels);
                }
            }
            // The field is assigned directly, bypassing the SelectedMe2100Headstage setter, so its
            // layout reload and index update do not run here; the notifications are raised by
            // hand. With no connected headstage the previous selection is kept.
            Me2100HeadstageItem me2100HeadstageItem = FindFirstConnectedHeadstage();
            if (me2100HeadstageItem != null)
            {
                selectedMe2100Headstage = me2100HeadstageItem;
                OnChanged("SelectedMe2100Headstage");
                OnChanged("SelectedHeadstageLayout");
            }
            // Runs after the selection is made because it reads selectedMe2100Headstage. The
            // reference-electrode notifications follow because it may reset the reference modes.
            SendBranelorInformation();
            if (me2100HeadstageItem != null && branelorDataSource.DeviceID.IsMe2100Device())
            {
                OnChanged("ReferenceElectrodeSwitchPosition");
                OnChanged("ReferenceElectrodeSubtractionOn");
                OnChanged("IsReferenceElectrodeSwitchPositionEnabled");
                OnChanged("IsReferenceElectrodeSubtractionEnabled");
            }
            // SetMe2100SelectedScuHeadstageIndex reads selectedMe2100Headstage, so it runs only
            // when a headstage is selected.
            if (selectedMe2100Headstage != null)
            {
                SetMe2100SelectedScuHeadstageIndex(true);
            }
            OnChanged("IsMe2100HeadstageConnected");
            OnEvtMe2100HeadstageConnectionChanged(IsMe2100HeadstageConnected);
            return deviceResult;
        }

        /// <summary>
        /// Looks up the data source's default layout for the channel count and returns only its ID
        /// and name.
        /// </summary>
        private MeaIdentifier GetDefaultMeaIdForNumberOfChannels(int numChannels)
        {
            MeaLayout defaultLayoutForChannels = branelorDataSource.MeaConfiguration.GetDefaultLayoutForChannels(numChannels, false);
            return new MeaIdentifier(defaultLayoutForChannels.MeaID, defaultLayoutForChannels.MeaName);
        }

        private void SetMe2100SelectedScuHeadstageIndex(bool buttonPanelAlreadyUpdated)
        {
            // -1 is passed when the device is not multi-instance. Otherwise the connector index
            // comes from the device, and the flag is passed through unchanged.
            int selectedScuHeadstageHardwareIndexOfSynchronizedInstance = -1;
            if (branelorDataSource.DeviceID.IsScuMultiInstance())
            {
                selectedScuHeadstageHardwareIndexOfSynchronizedInstance = branelorDataSource.DeviceID.GetScuMultiInstanceHeadstageConnectorIndex();
            }
            dataAcquisition.SetSelectedElectrodeArray(selectedMe2100Headstage.MultiInstanceArrayIndex, selectedScuHeadstageHardwareIndexOfSynchronizedInstance, false, buttonPanelAlreadyUpdated);
        }

        /// <summary>
        /// Returns the first connected item in list order, or null when none is connected.
        /// </summary>
        private Me2100HeadstageItem FindFirstConnectedHeadstage()
        {
            Me2100HeadstageItem result = null;
            foreach (Me2100HeadstageItem hsItem in availableMe2100HeadstageItems.HsItems)
            {
                if (hsItem.Connected)
                {
                    result = hsItem;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Together the early returns let it proceed only in multi-headstage mode while acquisition
        /// is stopped. The mode is read from the data source before the null check.
        /// </summary>
        private void SendBranelorInformation()
        {
            bool multiHeadstageMode = branelorDataSource.Me2100Settings.MultiHeadstageMode;
            if (!multiHeadstageMode && availableMe2100HeadstageItems.HsItems.Count > 1)
            {
                return;
            }
            if (IsDataAcquisitionRunning || branelorDataSource == null)
            {
                return;
            }
            bool isMultiHeadstageMode = IsMultiHeadstageMode;
            if (!isMultiHeadstageMode)
            {
                return;
            }
            HeadstageChannelLayoutInfoList headstageChannelLayoutInfoMap = GetHeadstageChannelLayoutInfoMap();
            // As in the SelectedHeadstageLayout setter, multi-instance devices get only the
            // selected serial and other devices get the full map. A headstage must therefore be
            // selected.
            if (branelorDataSource.DeviceID.IsScuMultiInstance())
            {
                dataAcquisition.SetSelectedScuHeadstageLayout(null, selectedMe2100Headstage.SerialNumber);
            }
            else
            {
                dataAcquisition.SetSelectedScuHeadstageLayout(headstageChannelLayoutInfoMap, null);
            }
            int numberOfElectrodeChannels = selectedMe2100Headstage.NumberOfElectrodeChannels;
            if (AvailableHeadstageLayouts.NumberOfElectrodeChannels != numberOfElectrodeChannels)
            {
                List<ValueTuple<string, string, string, int>> availableMeaIDsForChannels = branelorDataSource.MeaConfiguration.GetAvailableMeaIDsForChannels(numberOfElectrodeChannels, DataSourceMeaConfiguration.EnLayoutUsage.Recording);
                LoadAvailableHeadstageLayouts(availableMeaIDsForChannels, numberOfElectrodeChannels);
            }
            // This is where the channel button panel is enabled; the IsDataAcquisitionConnected
            // setter only disables it.
            MultiwellButtonPanelViewModel.IsEnabled = true;
            if (branelorDataSource.DeviceID.IsMe2100Device())
            {
                // Every layout record's reference mode is reset to Off on the device, and its
                // stored switch position is sent again.
                foreach (MeaLayoutInfo value in dataAcquisitionSettings.SelectedMeaLayoutsForHeadstages.MeaLayoutInfos.Values)
                {
                    value.Me2100ReferenceElectrodeMode = EnMe2100ReferenceElectrodeMode.Off;
                    branelorDataSource.SetMe2100ReferenceElectrodeMode(value.HeadstageConnectorIndex, value.Me2100ReferenceElectrodeMode);
                    branelorDataSource.SetMe2100ReferenceElectrodeSwitchState(value.HeadstageConnectorIndex, value.Me2100ReferenceElectrodeSwitchPosition);
                }
            }
        }

        /// <summary>
        /// Produces one entry per headstage item. A connected headstage gets its channels numbered
        /// from its offset. For example, an offset of 32 with 32 channels gives 32 to 63, and
        /// multi-instance devices always start at 0. A disconnected headstage gets an entry with
        /// zero channels.
        /// </summary>
        private HeadstageChannelLayoutInfoList GetHeadstageChannelLayoutInfoMap()
        {
            HeadstageChannelLayoutInfoList headstageChannelLayoutInfoList = new HeadstageChannelLayoutInfoList();
            foreach (Me2100HeadstageItem hsItem in availableMe2100HeadstageItems.HsItems)
            {
                if (hsItem.Connected)
                {
                    // Connected items must have their serial in the data source's headstage
                    // settings.
                    int numberOfChannels = branelorDataSource.Me2100Settings.HeadstageSettings[hsItem.SerialNumber].NumberOfChannels;
                    HeadstageChannelLayoutInfo headstageChannelLayoutInfo = new HeadstageChannelLayoutInfo(hsItem.SerialNumber, numberOfChannels, hsItem.HeadstageConnectorIndex);
                    int channelOffset = dataAcquisition.GetOffsetOfMe2100ScuChannels(branelorDataSource.Me2100Settings.HeadstageSettings, hsItem.HeadstageConnectorIndex);
                    if (branelorDataSource.DeviceID.IsScuMultiInstance())
                    {
                        channelOffset = 0;
                    }
                    for (int i = 0; i < numberOfChannels; i++)
                    {
                        // The connector index here comes from the settings, while the entry above
                        // uses the item's own index.
                        HeadstageElectrodeInfo item = new HeadstageElectrodeInfo(channelOffset + i, branelorDataSource.Me2100Settings.HeadstageSettings[hsItem.SerialNumber].HeadstageConnectorIndex, MeaElectrode.EnElectrodeType.Normal);
                        headstageChannelLayoutInfo.HeadstageElectrodeInfos.Add(item);
                    }
                    headstageChannelLayoutInfoList.AddHeadstageChannelLayoutInfo(headstageChannelLayoutInfo);
                }
                else
                {
                    HeadstageChannelLayoutInfo info = new HeadstageChannelLayoutInfo(hsItem.SerialNumber, 0, hsItem.HeadstageConnectorIndex);
                    headstageChannelLayoutInfoList.AddHeadstageChannelLayoutInfo(info);
                }
            }
            return headstageChannelLayoutInfoList;
        }

        /// <summary>
        /// Clears the shared item list, then adds one item per headstage setting, each visible only
        /// if connected. With isConnectedOnly, unconnected headstages are left out. Finally
        /// dataAcquisition is told how many headstages are selected.
        /// </summary>
        private void PopulateMe2100HeadstageItems(bool isConnectedOnly)
        {
            Me2100HeadstageItems me2100HeadstageItems = availableMe2100HeadstageItems;
            me2100HeadstageItems.ClearItems();
            foreach (KeyValuePair<string, Me2100HeadstageSetting> headstageSetting in branelorDataSource.Me2100Settings.HeadstageSettings)
            {
                // The image path passed here is "ME2100_32Headstage.png".
                Me2100HeadstageItem me2100HeadstageItem = new Me2100HeadstageItem(branelorDataSource.Me2100Settings.DeviceName, headstageSetting.Value.Label, headstageSetting.Value.SerialNumber, headstageSetting.Value.NumberOfElectrodeChannels, headstageSetting.Value.HeadstageConnectorIndex, headstageSetting.Value.MultiInstanceArrayIndex, GetHeadstageImagePath("ME2100_32"), headstageSetting.Value.Connected, headstageSetting.Value.Selected);
                bool isVisible = me2100HeadstageItem.Connected;
                me2100HeadstageItem.IsVisible = isVisible;
                if (isConnectedOnly)
                {
                    if (me2100HeadstageItem.Connected)
                    {
                        me2100HeadstageItems.AddHeadstage(me2100HeadstageItem);
                    }
                }
                else
                {
                    me2100HeadstageItems.AddHeadstage(me2100HeadstageItem);
                }
            }
            // Multi-instance devices get an extra visibility pass over the whole list once it is
            // filled.
            if (branelorDataSource.DeviceID.IsScuMultiInstance())
            {
                me2100HeadstageItems.UpdateVisibility();
            }
            int numberOfSelectedMe2100Headstages = branelorDataSource.GetNumberOfSelectedMe2100Headstages();
            dataAcquisition.HandleMe2100HeadstagesChanged(numberOfSelectedMe2100Headstages, false);
        }

        /// <summary>
        /// Appends the fixed suffix; for example "ME2100_32" becomes "ME2100_32Headstage.png".
        /// </summary>
        private string GetHeadstageImagePath(string headstageName)
        {
            return headstageName + "Headstage.png";
        }

        private void OnEvtMe2100HeadstageConnectionChanged(bool obj)
        {
            EvtMe2100HeadstageConnectionChanged?.Invoke(obj);
        }

        /// <summary>
        /// Rebuilds the list in place, giving each layout the channel count. The
        /// SelectedMe2100Headstage setter and SendBranelorInformation compare that count to decide
        /// whether to call this again.
        /// </summary>
        private void LoadAvailableHeadstageLayouts(List<ValueTuple<string, string, string, int>> availableMeaIDs, int numChannels)
        {
            AvailableHeadstageLayouts.Clear();
            foreach (ValueTuple<string, string, string, int> availableMeaID in availableMeaIDs)
            {
                AvailableHeadstageLayouts.Add(availableMeaID, numChannels);
            }
        }

        private void OnEvtSelectedMeaChanged(SelectedMeaEventArgs obj)
        {
            EvtSelectedMeaChanged?.Invoke(obj);
        }
    }
}

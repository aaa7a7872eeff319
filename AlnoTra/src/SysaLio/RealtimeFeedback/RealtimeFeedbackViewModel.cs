/*
 * Backs a WPF panel that configures real-time feedback: filters, spike detection, thresholds, and
 * the logic that turns spikes into digital outputs. Almost every property reads and writes
 * straight through to the RealtimeFeedbackSettings inside the shared DataAcquisitionSettings
 * object. The view model itself keeps only the layout, the focused channel and a few flags. After
 * a change, setters notify dependent bindings and then fire one of the Evt events, which the owner
 * subscribes to in order to download parameters, recompute thresholds or refresh the display.
 * Electrode clicks from the multiwell button panel arrive in OnEvtPanelButtonClicked, which
 * updates both the layout's button states and the first channel state map.
 */
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Branelor.Tools;
using BranelorUserControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WpfTools.MVVM;

namespace AlnoTra.SysaLio.RealtimeFeedback
{
    public class RealtimeFeedbackViewModel : ViewModelBase
    {
        /// <summary>
        /// The panel view model is created once in the constructor and is only reinitialized
        /// afterwards, never replaced, so bindings to it stay valid.
        /// </summary>
        public ButtonPanelViewModel FeedbackMultiwellButtonPanelViewModel { get => _feedbackMultiwellButtonPanelViewModel; }



        /// <summary>
        /// Raised by the RealtimeFeedbackOn setter only while IsDataAcquisitionConnected is true,
        /// carrying the requested state. In that case the setter does not write the setting itself,
        /// so the stored value changes only if a subscriber writes it.
        /// </summary>
        public event Action<bool> EvtActivateFeedback;
        /// <summary>
        /// Fired after most settings changes. With no subscriber, edits stay only in the settings
        /// object.
        /// </summary>
        public event Action EvtDownloadRealtimeFeedbackParameters;
        public event Action EvtUpdateDaqDisplayViewModel;
        /// <summary>
        /// The two flags say whether rising and falling thresholds should be recomputed. For
        /// example, Slope passes (true, true), RisingStdDevValue passes (true, false) and
        /// FallingStdDevValue passes (false, true).
        /// </summary>
        public event Action<bool, bool> EvtCalcAbsoluteThresholdsFromStatistics;
        public event Action EvtUpdateThreshold;
        public event Action EvtApplyAbsoluteThreshold;
        /// <summary>
        /// Carries the forAllArrays flag exactly as passed to RemeasureStatistics.
        /// </summary>
        public event Action<bool> EvtMeasureStatistics;

        private readonly DataAcquisitionSettings _dacqSettings;
        private readonly DeviceID _deviceID;
        /// <summary>
        /// Set only by InitializeMultiwellButtonPanelViewModel and reused by
        /// UpdateMultiwellButtonPanelViewModel. Until that call it is the default empty Size, so
        /// the panel needs initializing before an array selection can redraw it properly.
        /// </summary>
        private Size _sizeOfPanelCell;
        /// <summary>
        /// Storage for FocusedChannel: the channel whose entries the threshold properties read and
        /// write. Null means no channel is focused.
        /// </summary>
        private int? _absoluteThresholdSource;
        private bool _isDataAcquisitionRunning;
        private decimal _manualThresholdMax;
        private decimal _manualThresholdMin;
        private MeaLayout _meaLayout;
        private readonly ButtonPanelViewModel _feedbackMultiwellButtonPanelViewModel;

        public bool IsDataAcquisitionRunning
        {
            get { return _isDataAcquisitionRunning; }
            // RealtimeFeedbackOnOffEnabled is computed from this flag, so both names are notified.
            set
            {
                _isDataAcquisitionRunning = value;
                OnChanged("IsDataAcquisitionRunning");
                OnChanged("RealtimeFeedbackOnOffEnabled");
            }
        }

        /// <summary>
        /// The on/off control needs a layout. During a running acquisition it also needs a
        /// successful firmware upload. For example, running with no successful upload gives false
        /// even with a layout, while a stopped acquisition with a layout gives true.
        /// </summary>
        public bool RealtimeFeedbackOnOffEnabled => (IsDataAcquisitionRunning == false || FeedbackFirmwareUploadSucceeded) && MeaLayout != null;

        /// <summary>
        /// Plain auto-property that raises no notification of its own. Bindings see a new value
        /// only when the RealtimeFeedbackOn setter or another caller notifies for it.
        /// </summary>
        public bool FeedbackFirmwareUploadSucceeded { get; set; }

        public bool RealtimeFeedbackOn
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn;
            set
            {
                // Switching off first resets recording to filtered data through the
                // FeedbackRecordingType setter, which also fires a parameter download before the
                // activation event.
                if (!value)
                {
                    FeedbackRecordingType = RecordingType.RecordFilteredData;
                }
                // The activation event is raised only with a connected acquisition. Without one,
                // the value is stored here and the bindings and the display are refreshed.
                if (IsDataAcquisitionConnected)
                {
                    OnRealtimeFeedbackOnOffButtonClickedEvent(value);
                }
                else
                {
                    _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RealtimeFeedbackOn = value;
                }
                OnChanged("RealtimeFeedbackOn");
                OnChanged("FeedbackWarningVisibility");
                OnChanged("FeedbackFirmwareUploadSucceeded");
                // The display refresh is requested in both branches, after the bindings have been
                // notified.
                OnUpdateDaqDisplay();
            }
        }

        public bool IsDataAcquisitionConnected { get; set; }

        #region Thresholds

        /// <summary>
        /// Visible only when detection uses a manual threshold.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(WpfTools.Binding.BooleanToCollapsedVisibilityConverter))]
        public bool IsAbsoluteThresholdApplicable => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Detection == DetectionType.ManualThreshold;

        /// <summary>
        /// Visible only for the plain Threshold detection type.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(WpfTools.Binding.BooleanToCollapsedVisibilityConverter))]
        public bool IsThresholdApplicable => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Detection == DetectionType.Threshold;

        #endregion

        #region Filters

        public bool FeedbackHighpassOn
        {
            // Reads through a DataAcquisitionSettings helper, while the mutual-exclusion checks
            // below read the raw filter flags.
            get => _dacqSettings.IsRtFeedbackHighPassOn();
            set
            {
                _dacqSettings.SetRtFeedbackHighPass(value);
                // Highpass and bandpass exclude each other. Turning highpass on while bandpass is
                // on switches bandpass off through its own setter. That setter then sees highpass
                // already on, so it does not reset the recording type.
                if (value && FeedbackBandpassOn)
                {
                    FeedbackBandpassOn = false;
                }

                // When this switch-off leaves no filter active, the recording type is forced to
                // raw data. It is written directly to the settings, so no extra download fires
                // before the one at the end of this setter.
                if (!value &&
                    !_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassOn &&
                    !_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassOn)
                {
                    _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RecordingType = RecordingType.RecordRawData;
                    OnChanged("FeedbackRecordingType");
                }
                OnChanged("FeedbackWarningVisibility");
                OnChanged("IsFilterSelected");
                OnChanged("FeedbackHighpassOn");
                // The download is fired last, after all dependent bindings have been notified.
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public List<double> FeedbackHighpassFilterCutoffFrequencies => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassFilterCutoffFrequencies;

        public double FeedbackHighpassFilterCutoffFrequency
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassCutoffFrequency;
            set
            {
                // Stored and downloaded without a change notification for this property.
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassCutoffFrequency = value;
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public bool FeedbackLowpassOn
        {
            get => _dacqSettings.IsRtFeedbackLowPassOn();
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassOn = value;
                // Same rule as highpass: enabling lowpass switches an active bandpass off.
                if (value && FeedbackBandpassOn)
                {
                    FeedbackBandpassOn = false;
                }

                if (!value
                    && !_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassOn
                    && !_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassOn)
                {
                    _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RecordingType = RecordingType.RecordRawData;
                    OnChanged("FeedbackRecordingType");
                }
                OnChanged("FeedbackWarningVisibility");
                OnChanged("IsFilterSelected");
                OnChanged("FeedbackLowpassOn");
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public List<double> FeedbackLowpassFilterCutoffFrequencies => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassFilterCutoffFrequencies;

        public double FeedbackLowpassFilterCutoffFrequency
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassCutoffFrequency;
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassCutoffFrequency = value;
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public bool FeedbackBandpassOn
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassOn;
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassOn = value;
                // Turning bandpass on clears highpass and lowpass through their setters. Each of
                // those setters fires its own download, so enabling bandpass fires three downloads
                // in total. Both calls pass false, so neither disturbs the bandpass flag just set.
                if (value && FeedbackBandpassOn)
                {
                    FeedbackHighpassOn = false;
                    FeedbackLowpassOn = false;
                }

                // Only when no highpass or lowpass remains does the recording type fall back to
                // raw data.
                if (!value
                    && !_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassOn
                    && !_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassOn)
                {
                    _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RecordingType = RecordingType.RecordRawData;
                    OnChanged("FeedbackRecordingType");
                }
                OnChanged("FeedbackWarningVisibility");
                OnChanged("IsFilterSelected");
                OnChanged("FeedbackBandpassOn");
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public List<BandpassFilterVM> AvailablePassBands => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilters;

        public BandpassFilterVM SelectedPassBand
        {
            get
            {
                // Finds the offered band that IsCompatible reports as matching the stored filter's
                // center and bandwidth. Returns null when none matches, so a bound selector shows
                // no item.
                int index = AvailablePassBands.FindIndex(band =>
                    band.IsCompatible(_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter.CentralFrequency, _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter.Bandwidth));
                if (index < 0)
                {
                    return null;
                }

                return AvailablePassBands[index];
            }
            set
            {
                // Picking a band already compatible with the stored filter returns early, with no
                // notification or download.
                if (value.IsCompatible(_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter.CentralFrequency, _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter.Bandwidth))
                {
                    return;
                }

                // Stores a new filter built from the band's edges. For example, center 1000 and
                // bandwidth 400 give edges 800 and 1200.
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassFilter = new BandpassFilterVM(value.Name, value.CentralFrequency - value.Bandwidth / 2, value.CentralFrequency + value.Bandwidth / 2);
                OnChanged("SelectedPassBand");
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public List<int> FeedbackFilterOrders => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.FilterOrders;

        public int FeedbackFilterOrder
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.FilterOrder;
            set
            {
                // Stored and downloaded without a change notification for this property.
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.FilterOrder = value;
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public RecordingType FeedbackRecordingType
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RecordingType;
            set
            {
                // Also notified through the filter setters whenever they force raw data.
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RecordingType = value;
                OnChanged("FeedbackRecordingType");
                OnChanged("FeedbackWarningVisibility");
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public DetectionType FeedbackDetection
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Detection;
            set
            {
                // Changes only the detection type and the visibility flags that depend on it. No
                // download or threshold recomputation happens here.
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Detection = value;
                OnChanged("FeedbackDetection");
                OnChanged("IsAbsoluteThresholdApplicable");
                OnChanged("IsThresholdApplicable");
            }
        }

        public EnSlope Slope
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Slope;
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.Slope = value;
                OnChanged("Slope");
                // Slope affects both directions, so both thresholds are recomputed from statistics
                // before the download.
                OnComputeAbsoluteThreshold(true, true);
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public decimal RisingStdDevValue
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingStdDevFactor;
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingStdDevFactor = value;
                OnChanged("RisingStdDevValue");
                // Only the rising thresholds depend on this factor, so only they are recomputed.
                OnComputeAbsoluteThreshold(true, false);
                // While MouseDown is true, the factor is stored and thresholds are recomputed, but
                // the download is held back. DownloadRealtimeFeedbackParameters can send the
                // download afterwards.
                if (!MouseDown)
                {
                    OnDownloadRealtimeFeedbackSetting();
                }
            }
        }

        public decimal FallingStdDevValue
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingStdDevFactor;
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingStdDevFactor = value;
                OnChanged("FallingStdDevValue");
                // Only the falling thresholds are recomputed for this factor.
                OnComputeAbsoluteThreshold(false, true);
                if (!MouseDown)
                {
                    OnDownloadRealtimeFeedbackSetting();
                }
            }
        }

        public bool IsFilterSelected
        {
            get
            {
                // True when any of the three filter flags is set.
                if (_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.HighpassOn
                    || _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.LowpassOn
                    || _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.BandpassOn)
                {
                    return true;
                }
                return false;
            }
        }

        public Visibility FeedbackWarningVisibility
        {
            get
            {
                // Warns when a filter is configured but raw data is recorded while feedback is on.
                // Hidden keeps the warning's layout space, unlike Collapsed.
                if (IsFilterSelected && _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackFilterSettings.RecordingType == RecordingType.RecordRawData && RealtimeFeedbackOn)
                {
                    return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
        }

        public string RisingThresholdValue
        {
            get
            {
                // Empty when no channel is focused or the channel has no entry. Math.Round on a
                // decimal rounds half to even by default, so 12.34 shows as 12.3 and 12.25 shows
                // as 12.2. ToString uses the current culture's separator.
                if (FocusedChannel != null && _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue.ContainsKey(FocusedChannel.Value))
                {
                    return Math.Round(_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue[FocusedChannel.Value], 1).ToString();
                }
                return string.Empty;
            }
        }

        public string FallingThresholdValue
        {
            get
            {
                // Same lookup and rounding as RisingThresholdValue, on the falling dictionary.
                if (FocusedChannel != null && _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue.ContainsKey(FocusedChannel.Value))
                {
                    return Math.Round(_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue[FocusedChannel.Value], 1).ToString();
                }
                return string.Empty;
            }
        }

        public int? FocusedChannel
        {
            get { return _absoluteThresholdSource; }
            // Changing the focused channel re-notifies only the two display strings.
            // RisingManualThreshold and FallingManualThreshold update in bindings when the owner
            // calls their Changed methods or RefreshGui.
            set
            {
                _absoluteThresholdSource = value;
                OnChanged("RisingThresholdValue");
                OnChanged("FallingThresholdValue");
            }
        }

        public decimal RisingManualThreshold
        {
            get
            {
                // Returns 0 when no channel is focused or the channel has no stored entry.
                if (FocusedChannel != null)
                {
                    if (_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue.ContainsKey((int)FocusedChannel))
                    {
                        return _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue[(int)FocusedChannel];
                    }
                }
                return 0;
            }
            set
            {
                // Only existing entries are overwritten. A channel without an entry is ignored, so
                // this setter never adds keys. No change notification is raised for this property
                // itself.
                if (FocusedChannel != null && _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue.ContainsKey((int)FocusedChannel))
                {
                    _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.RisingThresholdValue[(int)FocusedChannel] = value;
                    if (!MouseDown)
                    {
                        OnDownloadRealtimeFeedbackSetting();
                    }
                    // The threshold update event fires on every accepted change, including while
                    // MouseDown holds back the download.
                    OnUpdateThreshold();
                }
            }
        }

        public decimal FallingManualThreshold
        {
            get
            {
                if (FocusedChannel != null)
                {
                    if (_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue.ContainsKey((int)FocusedChannel))
                    {
                        return _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue[(int)FocusedChannel];
                    }
                }
                return 0;
            }
            set
            {
                // Mirrors the rising setter: existing keys only, download held back while
                // MouseDown, update event always fired.
                if (FocusedChannel != null && _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue.ContainsKey((int)FocusedChannel))
                {
                    _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackDetectionSettings.FallingThresholdValue[(int)FocusedChannel] = value;
                    if (!MouseDown)
                    {
                        OnDownloadRealtimeFeedbackSetting();
                    }
                    OnUpdateThreshold();
                }
            }
        }

        #endregion

        #region Logic

        public int NumberOfDigitalChannels
        {
            // Passes straight through, with no notification or download.
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.NumberOfDigitalChannels;
            set => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.NumberOfDigitalChannels = value;
        }

        public int TimeWindow
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.TimeWindow;
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.TimeWindow = value;
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public int EventDuration
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.EventDuration;
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.EventDuration = value;
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        /// <summary>
        /// Builds a new list holding 1 to 100 on each read.
        /// </summary>
        public List<int> SpikeCountItems => Enumerable.Range(1, 100).ToList();

        public int SpikeCount
        {
            // The logic settings keep lists; this view model reads and writes only entry 0.
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.SpikeCount[0];
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.SpikeCount[0] = value;
                // Both enabling rules below read the spike count, so both are notified.
                OnChanged("RateModeSelectionEnabled");
                OnChanged("RateCombinationSelectionEnabled");
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public EnRateMode RateMode
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.RateMode[0];
            set
            {
                // Only the combination rule reads the rate mode, so only it is notified.
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.RateMode[0] = value;
                OnChanged("RateCombinationSelectionEnabled");
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        public EnRateCombination RateCombination
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.RateCombination[0];
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.RateCombination[0] = value;
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        /// <summary>
        /// Pairs a layout array index with the name shown for it. The position of an item in
        /// FeedbackArrayNames can differ from its Index when arrays are left out.
        /// </summary>
        public class FeedbackHeadstageItem
        {
            private readonly int _index;
            private readonly string _name;

            public FeedbackHeadstageItem(int index, string name)
            {
                _name = name;
                _index = index;
            }

            public int Index => _index;

            public string Name => _name;
        }

        public List<FeedbackHeadstageItem> FeedbackArrayNames
        {
            get
            {
                // Rebuilt on every read, and empty while no layout is set.
                List<FeedbackHeadstageItem> displayedArrayNames = new List<FeedbackHeadstageItem>();
                if (_meaLayout != null)
                {
                    for (int index = 0; index < _meaLayout.GetNumberOfArrays(); index++)
                    {
                        string arrayName = _meaLayout.GetArrayNameFromArrayIndex(index);

                        // On SCU devices the name comes from the multiwell array info, and only
                        // arrays whose name passes the Me2100HeadstageSetting serial-number check
                        // are listed. Other devices list every array under its layout name.
                        if (_deviceID.IsScuDevice())
                        {
                            arrayName = _meaLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[index].ArrayName;
                        }

                        if (_deviceID.IsScuDevice() == false || Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(arrayName))
                        {
                            displayedArrayNames.Add(new FeedbackHeadstageItem(index, arrayName));
                        }
                    }
                }
                return displayedArrayNames;
            }
        }

        /// <summary>
        /// Maps a layout array index to its position in FeedbackArrayNames and selects that
        /// position. For example, listed indices [1, 3] with connector 3 select position 1. An
        /// index that is not listed selects -1.
        /// </summary>
        public void SetSelectedItem(int hsConnectorIndex)
        {
            int selectedItemIndex = -1;
            foreach (var item in FeedbackArrayNames.WithIndex())
            {
                if (hsConnectorIndex == item.Value.Index)
                {
                    selectedItemIndex = item.Index;
                    break;
                }
            }

            SelectedFeedbackArrayIndex = selectedItemIndex;
        }

        /// <summary>
        /// Holds a position in FeedbackArrayNames, not a layout array index; -1 means no selection.
        /// </summary>
        public int SelectedFeedbackArrayIndex
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings[0].SelectedArrayIndex;
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings[0].SelectedArrayIndex = value;
                // -1 is stored without refreshing the panel, because GetDisplayedArrayIndex would
                // otherwise index the list with -1.
                if (value != -1)
                {
                    UpdateMultiwellButtonPanelViewModel();
                }
                OnChanged("SelectedFeedbackArrayIndex");
                // The name is derived from the index, so both are notified.
                OnChanged("SelectedFeedbackArrayName");
            }
        }

        private void UpdateMultiwellButtonPanelViewModel()
        {
            // Returns early while there is no layout. The panel is refreshed again once an array
            // is selected after a layout is set.
            if (_meaLayout == null)
                return;

            var multiwellLayoutSettings = _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings[0];
            var displayedArrayIndex = GetDisplayedArrayIndex(multiwellLayoutSettings);
            // A single well taken from a multiwell plate is always drawn as array 0, while the
            // button states below are still read for the real layout array index.
            var panelSettings = new ButtonPanelSettings(_meaLayout, _meaLayout.IsSingleWellFromMultiWell ? 0 : displayedArrayIndex, _meaLayout.IsSingleWellFromMultiWell);
            panelSettings.MultiwellArrayIndexInDisplayArray = panelSettings.IsSingleWellFromMultiwell ? 0 : displayedArrayIndex;
            var meaButtonStates = multiwellLayoutSettings.GetMeaButtonElectrodeIDStatesForArrayCatchException(displayedArrayIndex);

            // A null state set leaves the panel showing its previous content.
            if (meaButtonStates == null)
                return;

            FeedbackMultiwellButtonPanelViewModel?.Initialize(_sizeOfPanelCell, panelSettings, meaButtonStates, ButtonPanelViewModel.EnButtonPanelType.ActivatableByUser, false, true);
        }

        private int GetDisplayedArrayIndex(MultiwellLayoutSettings multiwellLayoutSettings)
        {
            // Converts the selected list position into a layout array index. With listed indices
            // [1, 3] and SelectedArrayIndex 1, it returns 3. With an empty list, it returns 0.
            var numberOfArrays = FeedbackArrayNames.Count;
            var displayedArrayIndex = numberOfArrays > 0 ? FeedbackArrayNames[multiwellLayoutSettings.SelectedArrayIndex].Index : 0;
            return displayedArrayIndex;
        }

        public string SelectedFeedbackArrayName
        {
            get
            {
                var index = SelectedFeedbackArrayIndex;
                // Returns empty for a negative selection or an empty list.
                if (index >= 0 && FeedbackArrayNames.Count > 0)
                {
                    return FeedbackArrayNames[SelectedFeedbackArrayIndex].Name;
                }
                return string.Empty;
            }
        }

        public bool SpikeCountEnabled
        {
            get
            {
                // Enabled once at least one channel is selected in the first channel state map.
                // False when no map exists.
                if (_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.ChannelStateMap.Count == 0)
                {
                    return false;
                }
                return _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.ChannelStateMap[0].GetNumberOfSelectedChannels() > 0;
            }
        }

        public bool RateModeSelectionEnabled
        {
            get
            {
                if (_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.ChannelStateMap.Count == 0)
                {
                    return false;
                }
                // Rate mode is offered only with more than one selected channel and a spike count
                // above 1. For example, 3 channels with count 1 gives false, and 3 channels with
                // count 4 gives true.
                if (_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.ChannelStateMap[0].GetNumberOfSelectedChannels() > 1)
                {
                    return _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.SpikeCount[0] > 1;
                }
                return false;
            }
        }

        public bool RateCombinationSelectionEnabled
        {
            get
            {
                if (_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.ChannelStateMap.Count == 0)
                {
                    return false;
                }
                // With more than one selected channel, combination is offered when the spike count
                // is 1 or rates are evaluated singly. For example, 3 channels with count 1 give
                // true; count 5 with SingleRates gives true; count 5 with any other mode gives
                // false.
                if (_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.ChannelStateMap[0].GetNumberOfSelectedChannels() > 1)
                {
                    return _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.SpikeCount[0] == 1 || _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.RateMode[0] == EnRateMode.SingleRates;
                }
                return false;
            }
        }
        #endregion

        #region RealtimeFeedbackSetting fields

        /// <summary>
        /// More than one array counts as multiwell. A null layout counts as not multiwell.
        /// </summary>
        public bool IsMultiwellLayout => _meaLayout != null && _meaLayout.GetNumberOfArrays() > 1;

        public string ContentApplyAbsoluteThresholdToAllButton
        {
            get
            {
                // The button label follows the layout, which the owner re-notifies through
                // ContentApplyAbsoluteThresholdToAllButtonChanged or the MeaLayout setter.
                if (IsMultiwellLayout)
                    return "Apply to well";
                else
                    return "Apply to all";
            }
        }

        public MeaLayout MeaLayout
        {
            get => _meaLayout;
            set
            {
                // Notifies the layout-derived properties. FeedbackArrayNames and the selected
                // array name are not re-notified here.
                _meaLayout = value;
                OnChanged("MeaLayout");
                OnChanged("IsMultiwellLayout");
                OnChanged("ContentApplyAbsoluteThresholdToAllButton");
                OnChanged("RealtimeFeedbackOnOffEnabled");
            }
        }

        /// <summary>
        /// Absolute manual threshold value maximum in microVolt
        /// </summary>
        public decimal ManualThresholdMaximum
        {
            get => _manualThresholdMax;
            set
            {
                _manualThresholdMax = value;
                OnChanged("ManualThresholdMaximum");
            }
        }

        /// <summary>
        /// Absolute manual threshold value minimum in microVolt
        /// </summary>
        public decimal ManualThresholdMinimum
        {
            get => _manualThresholdMin;
            set
            {
                _manualThresholdMin = value;
                OnChanged("ManualThresholdMinimum");
            }
        }

        /// <summary>
        /// While true, the std-dev and manual threshold setters store values without downloading.
        /// </summary>
        public bool MouseDown { get; set; }

        #endregion

        #region TimeWindow

        /// <summary>
        /// False when no device ID was supplied.
        /// </summary>
        public bool IsW2100Device => _deviceID?.IsW2100Device() ?? false;

        /// <summary>
        /// Upper limit for TimeWindow: 5000 on W2100 devices and 1000 otherwise. The TimeWindow
        /// setter itself does not enforce this limit.
        /// </summary>
        public int TimeWindowMaximum => IsW2100Device ? 5000 : 1000;

        #endregion

        #region New Deadtime property

        public int Deadtime
        {
            get => _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.Deadtime;
            set
            {
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.Deadtime = value;
                OnDownloadRealtimeFeedbackSetting();
            }
        }

        #endregion

        /// <summary>
        /// Runs with fresh default settings and a default device ID. No events have subscribers
        /// until the caller attaches them.
        /// </summary>
        public RealtimeFeedbackViewModel() : this(new DataAcquisitionSettings(), new DeviceID())
        {
        }

        public RealtimeFeedbackViewModel(DataAcquisitionSettings dacqSettings, DeviceID devID)
        {
            _dacqSettings = dacqSettings;
            _deviceID = devID;
            // The panel view model is created here only; InitializeMultiwellButtonPanelViewModel
            // and UpdateMultiwellButtonPanelViewModel later fill it.
            _feedbackMultiwellButtonPanelViewModel = new ButtonPanelViewModel();
        }

        /// <summary>
        /// Each raiser below invokes its event only when it has subscribers. Otherwise the call
        /// does nothing.
        /// </summary>
        private void OnRealtimeFeedbackOnOffButtonClickedEvent(bool on)
        {
            EvtActivateFeedback?.Invoke(on);
        }

        private void OnDownloadRealtimeFeedbackSetting()
        {
            EvtDownloadRealtimeFeedbackParameters?.Invoke();
        }

        private void OnUpdateDaqDisplay()
        {
            EvtUpdateDaqDisplayViewModel?.Invoke();
        }

        private void OnComputeAbsoluteThreshold(bool calculateRisingThresholds, bool calculateFallingThresholds)
        {
            EvtCalcAbsoluteThresholdsFromStatistics?.Invoke(calculateRisingThresholds, calculateFallingThresholds);
        }

        private void OnUpdateThreshold()
        {
            EvtUpdateThreshold?.Invoke();
        }

        private void OnApplyAbsoluteThreshold()
        {
            EvtApplyAbsoluteThreshold?.Invoke();
        }

        private void OnMeasureStatisticsClicked(bool forAllArrays)
        {
            EvtMeasureStatistics?.Invoke(forAllArrays);
        }
        /// <summary>
        /// Handles a click on an electrode button that carries its new state. The method either
        /// records that state or marks the click as failed through ButtonClickSucceeded, leaving
        /// the button to react.
        /// </summary>
        public void OnEvtPanelButtonClicked(ButtonPanelItem buttonPanelItem)
        {
            switch (buttonPanelItem.ButtonState)
            {
                case ButtonPanelItem.EnMeaButtonState.Selected:

                    // Selecting is refused while any button on a different array is selected, so
                    // selected electrodes stay within one array. Deselecting skips this check.
                    foreach (var meaButtonStateInfo in _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings[0].MeaButtonStates.Values)
                    {
                        if (meaButtonStateInfo.ArrayIndex != buttonPanelItem.MultiwellArrayIndex &&
                           meaButtonStateInfo.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected)
                        {
                            buttonPanelItem.ButtonClickSucceeded = false;
                            return;
                        }
                    }

                    break;
            }

            // Rejects clicks while arrays exist but none is chosen. This also keeps
            // GetDisplayedArrayIndex from indexing the list with -1.
            if (SelectedFeedbackArrayIndex < 0 && FeedbackArrayNames.Count > 0)
            {
                buttonPanelItem.ButtonClickSucceeded = false;
                return;
            }

            var arrayIndex = GetDisplayedArrayIndex(_dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings[0]);
            // The electrode is converted to a hardware channel ID with and without the layout
            // offset. The ID that includes the offset keys the channel state map below, and both
            // go into the event args.
            int ampChannelIDfromElectrode = MeaLayout.GetHardwareID(arrayIndex, buttonPanelItem.ElectrodeID);
            int ampChannelIDWithoutOffset = MeaLayout.GetHardwareIDWithoutOffset(ampChannelIDfromElectrode);

            var stateChangeSucceeded = true;
            var args = new ButtonChangedEventArgs(ampChannelIDfromElectrode, ampChannelIDWithoutOffset, buttonPanelItem.SerialNumber, buttonPanelItem.ButtonState);
            // OnUpdateRealtimeFeedbackButtonState sets StateChangeSucceeded to true before the
            // result is read here.
            OnUpdateRealtimeFeedbackButtonState(args);

            if (args.StateChangeSucceeded == false)
            {
                stateChangeSucceeded = false;
            }

            if (stateChangeSucceeded)
            {
                // The state is stored in two places: the layout's button state, and the first
                // channel state map, where Selected becomes REC and any other state becomes OFF.
                var selected = buttonPanelItem.ButtonState;
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings[0].SetMeaButtonState(arrayIndex, buttonPanelItem.ElectrodeID, selected);
                _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.ChannelStateMap[0].ChannelIDs[ampChannelIDfromElectrode] = 
                    selected == ButtonPanelItem.EnMeaButtonState.Selected ? NorneMex.Core.Streams.ChannelStateMap.EnChannelState.REC :
                                                                           NorneMex.Core.Streams.ChannelStateMap.EnChannelState.OFF;
            }
            else
            {
                buttonPanelItem.ButtonClickSucceeded = false;
            }

            // Enabling flags are re-notified and a download fires after every click that passes
            // both guards, including one whose state change was refused.
            OnChanged("SpikeCountEnabled");
            OnChanged("RateModeSelectionEnabled");
            OnChanged("RateCombinationSelectionEnabled");
            OnDownloadRealtimeFeedbackSetting();
        }

        /// <summary>
        /// Both limits are in microvolts, the minimum set before the maximum. Each setter raises
        /// its own notification.
        /// </summary>
        public void SetManualThresholdLimits(decimal voltageRangeMinimumInMicroVolt, decimal voltageRangeMaximumInMicroVolt)
        {
            ManualThresholdMinimum = voltageRangeMinimumInMicroVolt;
            ManualThresholdMaximum = voltageRangeMaximumInMicroVolt;
        }

        private void OnUpdateRealtimeFeedbackButtonState(ButtonChangedEventArgs args)
        {
            // Marks the change as accepted in the args that OnEvtPanelButtonClicked checks
            // afterwards.
            args.StateChangeSucceeded = true;
        }

        #region Public Interface 

        /// <summary>
        /// Lets the owner refresh the on/off binding and the display after changing the setting
        /// outside this class, such as in an EvtActivateFeedback handler.
        /// </summary>
        public void RealtimeFeedbackOnChanged()
        {
            OnChanged("RealtimeFeedbackOn");
            OnUpdateDaqDisplay();
        }

        public void RisingThresholdValueChanged()
        {
            OnChanged("RisingThresholdValue");
        }
        public void FallingThresholdValueChanged()
        {
            OnChanged("FallingThresholdValue");
        }

        public void RisingManualThresholdChanged()
        {
            OnChanged("RisingManualThreshold");
        }

        public void FallingManualThresholdChanged()
        {
            OnChanged("FallingManualThreshold");
        }

        /// <summary>
        /// Re-notifies the whole detection and threshold group at once, for use after the settings
        /// object changed outside this class.
        /// </summary>
        public void RefreshGui()
        {
            OnChanged("FeedbackDetection");
            OnChanged("IsAbsoluteThresholdApplicable");

            OnChanged("IsThresholdApplicable");
            OnChanged("RisingStdDevValue");
            OnChanged("FallingStdDevValue");
            OnChanged("Slope");
            OnChanged("RisingThresholdValue");
            OnChanged("FallingThresholdValue");
            OnChanged("RisingManualThreshold");
            OnChanged("FallingManualThreshold");
        }

        /// <summary>
        /// Stores the cell size for later panel updates, then fills the panel with the button
        /// states of the given array index. If no states are available, the fill is skipped but the
        /// size is still kept.
        /// </summary>
        public void InitializeMultiwellButtonPanelViewModel(ButtonPanelSettings buttonPanelSettings, Size sizeOfCell)
        {
            _sizeOfPanelCell = sizeOfCell;

            var meaButtonStates = _dacqSettings.RealtimeFeedbackSettings.RealtimeFeedbackLogicSettings.MultiwellLayoutSettings[0].GetMeaButtonElectrodeIDStatesForArrayCatchException(buttonPanelSettings.MultiwellArrayIndexInDisplayArray);

            if (meaButtonStates == null)
                return;

            FeedbackMultiwellButtonPanelViewModel?.Initialize(sizeOfCell, buttonPanelSettings, meaButtonStates, ButtonPanelViewModel.EnButtonPanelType.ActivatableByUser, false, true);
        }

        public void ContentApplyAbsoluteThresholdToAllButtonChanged()
        {
            OnChanged("ContentApplyAbsoluteThresholdToAllButton");
        }

        public void ApplyAbsoluteThreshold()
        {
            OnApplyAbsoluteThreshold();
        }

        /// <summary>
        /// forAllArrays is passed unchanged to EvtMeasureStatistics.
        /// </summary>
        public void RemeasureStatistics(bool forAllArrays)
        {
            OnMeasureStatisticsClicked(forAllArrays);
        }

        /// <summary>
        /// Fires the download event directly, for example to send values stored while MouseDown
        /// suppressed downloads.
        /// </summary>
        public void DownloadRealtimeFeedbackParameters()
        {
            OnDownloadRealtimeFeedbackSetting();
        }

        #endregion
    }
}

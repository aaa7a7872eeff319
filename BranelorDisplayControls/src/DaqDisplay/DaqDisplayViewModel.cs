using System;
using System.Collections.Generic;
using System.ComponentModel;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;
using WelraTra.Helper;

namespace BranelorDisplayControls.DaqDisplay
{
    /// <summary>
    /// The display of a data acquisition (or a replay): the electrode overview and zoom, the
    /// auxiliary channels, the sensor and stimulation current channels, the stimulator and spike
    /// events and the feedback bits. The display control draws them; this holds them and tells the
    /// instrument what the user changed in the display.
    /// </summary>
    public class DaqDisplayViewModel : OverviewZoomDisplayViewModel
    {
        private object daqDisplayView;
        private decimal risingSpikeThreshold;
        private decimal fallingSpikeThreshold;

        /// <summary>
        /// The thresholds of the shown array per hardware ID (e.g. those of the realtime feedback).
        /// </summary>
        public IArraySpikeThresholds arraySpikeThresholds;

        public DaqDisplayViewModel()
            : this(new DaqDisplaySettings(), 60, false, false, null, false, null, null, null)
        {
        }

        /// <param name="displayLength">How much the display shows of the newest data.</param>
        /// <param name="accelerometerChannels">Hardware IDs of the accelerometer axes, if any.</param>
        /// <param name="gyroscopeChannels">Hardware IDs of the gyroscope axes, if any.</param>
        /// <param name="optoStimCurrentChannels">Hardware IDs of the two stimulation currents, if any.</param>
        public DaqDisplayViewModel(DaqDisplaySettings settings, int displayLength, bool testMode, bool grapheneOffsetCorrection,
            IArraySpikeThresholds arraySpikeThresholds, bool realtimeFeedbackOn, Tuple<int, int, int> accelerometerChannels,
            Tuple<int, int, int> gyroscopeChannels, Tuple<int, int> optoStimCurrentChannels)
        {
            Settings = settings;
            DisplayLength = displayLength;
            TestMode = testMode;
            GainValues.Ge2100OffsetCorrection = grapheneOffsetCorrection;
            this.arraySpikeThresholds = arraySpikeThresholds;
            RealtimeFeedbackOn = realtimeFeedbackOn;
            if (accelerometerChannels != null)
            {
                AccelerometerViewModel.SetChannels(accelerometerChannels);
            }

            if (gyroscopeChannels != null)
            {
                GyroscopeViewModel.SetChannels(gyroscopeChannels);
            }

            if (optoStimCurrentChannels != null)
            {
                OptoStimCurrentChannelViewModel.SetChannels(optoStimCurrentChannels);
            }

            PropertyChanged += OnPropertyChanged;
        }

        public event Action<EventArgs> EvtDefineDisplayLayoutClicked;
        public event Action<int?> EvtFocusedChannelChanged;
        public event Action<decimal> EvtRisingSpikeThresholdChanged;
        public event Action<decimal> EvtFallingSpikeThresholdChanged;
        public event EventHandler EvtAnalogOffsetCorrection;
        public event EventHandler EvtResetAnalogOffsetCorrection;
        public event EventHandler EvtElectrodeOffsetCorrection;
        public event EventHandler EvtResetElectrodeOffsetCorrection;

        public DaqDisplaySettings Settings { get; }

        public int DisplayLength { get; }

        public bool TestMode { get; }

        /// <summary>
        /// The control that draws the display (kept as object, so that the view model loads where
        /// WPF is missing).
        /// </summary>
        public DaqDisplay DaqDisplayView
        {
            get => (DaqDisplay)daqDisplayView;
            set => daqDisplayView = value;
        }

        public AnalogDisplayViewModel AnalogDisplayViewModel { get; } = new AnalogDisplayViewModel();

        public ChannelGroupDisplayViewModel AccelerometerViewModel { get; } = new ChannelGroupDisplayViewModel("X", "Y", "Z");

        public ChannelGroupDisplayViewModel GyroscopeViewModel { get; } = new ChannelGroupDisplayViewModel("X", "Y", "Z");

        public ChannelGroupDisplayViewModel OptoStimCurrentChannelViewModel { get; } = new ChannelGroupDisplayViewModel("Current 1", "Current 2");

        public StimulatorEventViewModel StimulatorEventViewModel { get; } = new StimulatorEventViewModel();

        public bool RealtimeFeedbackOn { get; set; }

        public bool IsHeadstageSelected { get; set; }

        public bool IsImuAvailable { get; set; }

        public bool IsOptoStimCurrentAvailable { get; private set; }

        public bool IsW2100StimulatorAdded { get; private set; }

        public bool IsRecorderRecording { get; set; }

        public bool IsElectrodeDataDisplayPaused { get; set; }

        public bool IsAnalogDataDisplayPaused { get; set; }

        /// <summary>
        /// Whether spike thresholds are detected, on which slope, and their values.
        /// </summary>
        public bool IsThresholdDetectionOn { get; private set; }

        public bool IsRisingThresholdDetection { get; private set; }

        public bool IsFallingThresholdDetection { get; private set; }

        /// <summary>
        /// The thresholds of the focused channel, which the zoom shows and the user may move.
        /// </summary>
        public decimal RisingSpikeThreshold
        {
            get => risingSpikeThreshold;
            set
            {
                risingSpikeThreshold = value;
                OnChanged();
                EvtRisingSpikeThresholdChanged?.Invoke(value);
            }
        }

        public decimal FallingSpikeThreshold
        {
            get => fallingSpikeThreshold;
            set
            {
                fallingSpikeThreshold = value;
                OnChanged();
                EvtFallingSpikeThresholdChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// The thresholds of every channel of the overview.
        /// </summary>
        public Dictionary<int, decimal> OverviewRisingThresholds { get; } = new Dictionary<int, decimal>();

        public Dictionary<int, decimal> OverviewFallingThresholds { get; } = new Dictionary<int, decimal>();

        /// <summary>
        /// The newest spike times per electrode and the feedback bits of the digital outputs.
        /// </summary>
        public Dictionary<int, List<long>> SpikeEvents { get; } = new Dictionary<int, List<long>>();

        public Dictionary<int, FeedbackData> FeedbackDataPerDigitalOut { get; } = new Dictionary<int, FeedbackData>();

        public void SetChannelLayout(IChannelLayoutDescription layout, bool applyDefaultValues, bool createHaveToStoreAutomaticallyBeTriggered,
            bool isInstrumentWindowOpen)
        {
            SetChannelLayout(layout ?? new ChannelLayoutDescription());
        }

        public void SetAnalogLayout(MeaLayout layout)
        {
            AnalogDisplayViewModel.SetLayout(layout);
        }

        public void SetOptoStimCurrentChannelsAvailable(bool available)
        {
            IsOptoStimCurrentAvailable = available;
            OnChanged(nameof(IsOptoStimCurrentAvailable));
        }

        public void SetW2100StimulatorAdded(bool added)
        {
            IsW2100StimulatorAdded = added;
            OnChanged(nameof(IsW2100StimulatorAdded));
        }

        /// <summary>
        /// Whether and on which slope spike thresholds are detected, with the thresholds of the
        /// channels; the zoom shows those of the focused channel.
        /// </summary>
        public void ThresholdDetectionStatusChanged(bool on, bool rising, bool falling, Dictionary<int, decimal> risingValues, Dictionary<int, decimal> fallingValues)
        {
            IsThresholdDetectionOn = on;
            IsRisingThresholdDetection = rising;
            IsFallingThresholdDetection = falling;
            if (FocusedChannel.HasValue && risingValues != null && risingValues.TryGetValue(FocusedChannel.Value, out decimal risingOfFocused))
            {
                risingSpikeThreshold = risingOfFocused;
            }

            if (FocusedChannel.HasValue && fallingValues != null && fallingValues.TryGetValue(FocusedChannel.Value, out decimal fallingOfFocused))
            {
                fallingSpikeThreshold = fallingOfFocused;
            }

            OnChanged(nameof(RisingSpikeThreshold));
            OnChanged(nameof(FallingSpikeThreshold));
        }

        /// <summary>
        /// Takes the thresholds of every channel of the array for the overview.
        /// </summary>
        public void CopySpikeThresholdsToOverview()
        {
            OverviewRisingThresholds.Clear();
            OverviewFallingThresholds.Clear();
            if (arraySpikeThresholds == null)
            {
                return;
            }

            foreach (var pair in arraySpikeThresholds.RisingThresholdValue)
            {
                OverviewRisingThresholds[pair.Key] = pair.Value;
            }

            foreach (var pair in arraySpikeThresholds.FallingThresholdValue)
            {
                OverviewFallingThresholds[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Shows the thresholds of the focused channel in the zoom.
        /// </summary>
        public void CopySpikeThresholdToZoom()
        {
            if (arraySpikeThresholds == null || !FocusedChannel.HasValue)
            {
                return;
            }

            if (arraySpikeThresholds.RisingThresholdValue.TryGetValue(FocusedChannel.Value, out decimal risingOfFocused))
            {
                risingSpikeThreshold = risingOfFocused;
                OnChanged(nameof(RisingSpikeThreshold));
            }

            if (arraySpikeThresholds.FallingThresholdValue.TryGetValue(FocusedChannel.Value, out decimal fallingOfFocused))
            {
                fallingSpikeThreshold = fallingOfFocused;
                OnChanged(nameof(FallingSpikeThreshold));
            }
        }

        public void AddAuxiliaryData(Dictionary<int, DataChunk<int>> data)
        {
            if (!IsAnalogDataDisplayPaused)
            {
                AnalogDisplayViewModel.AddData(data);
            }
        }

        public void AddStimulatorEvent(int arrayIndex, DataEvent<int> stimulatorEvent)
        {
            StimulatorEventViewModel.AddEvent(arrayIndex, stimulatorEvent);
        }

        public void AddSpikeEventData(Dictionary<int, List<long>> spikeEventTimes)
        {
            foreach (var pair in spikeEventTimes)
            {
                SpikeEvents[pair.Key] = pair.Value;
            }
        }

        public void AddFeedbackData(bool isRtFeedbackOn, int digitalOut, long timestampFirstValue, Dictionary<int, int[]> bitData, int sampleBufferSize)
        {
            FeedbackDataPerDigitalOut[digitalOut] = new FeedbackData(isRtFeedbackOn, timestampFirstValue, bitData, sampleBufferSize);
        }

        /// <summary>
        /// What the user asks for in the display: another display layout, or a new offset
        /// correction of the analog or electrode channels, or its reset.
        /// </summary>
        public void DefineDisplayLayout() => EvtDefineDisplayLayoutClicked?.Invoke(EventArgs.Empty);

        public void StartAnalogOffsetCorrection() => EvtAnalogOffsetCorrection?.Invoke(this, EventArgs.Empty);

        public void ResetAnalogOffsetCorrection() => EvtResetAnalogOffsetCorrection?.Invoke(this, EventArgs.Empty);

        public void StartElectrodeOffsetCorrection() => EvtElectrodeOffsetCorrection?.Invoke(this, EventArgs.Empty);

        public void ResetElectrodeOffsetCorrection() => EvtResetElectrodeOffsetCorrection?.Invoke(this, EventArgs.Empty);

        public override void Clear()
        {
            base.Clear();
            AnalogDisplayViewModel.Clear();
            AccelerometerViewModel.Clear();
            GyroscopeViewModel.Clear();
            OptoStimCurrentChannelViewModel.Clear();
            StimulatorEventViewModel.Clear();
            SpikeEvents.Clear();
            FeedbackDataPerDigitalOut.Clear();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FocusedChannel))
            {
                EvtFocusedChannelChanged?.Invoke(FocusedChannel);
            }
        }
    }
}

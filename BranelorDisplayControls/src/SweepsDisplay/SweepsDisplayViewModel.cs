using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using GalteLio;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SweepsDisplay
{
    /// <summary>
    /// A sweeps display: the sweeps of the electrodes of the shown array around the trigger
    /// (pre- and post-trigger in ms), as overview and as zoom of one electrode.
    /// </summary>
    public class SweepsDisplayViewModel : ViewModelBase
    {
        private Theme currentTheme;

        public SweepsDisplayViewModel(SweepsDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            SweepsOverviewDisplayViewModel = new SweepsTraceDisplayViewModel { OverlayNumber = displaySettings.OverlayNumber };
            SweepsZoomDisplayViewModel = new SweepsTraceDisplayViewModel { OverlayNumber = displaySettings.OverlayNumber };
            GainValues = new ElectrodeGains();
        }

        public SweepsDisplaySettings DisplaySettings { get; private set; }

        public SweepsTraceDisplayViewModel SweepsOverviewDisplayViewModel { get; }

        public SweepsTraceDisplayViewModel SweepsZoomDisplayViewModel { get; }

        public DisplayElectrodeArrayLayout Layout { get; private set; }

        public long PreTrigger { get; private set; }

        public long PostTrigger { get; private set; }

        public bool OverviewOffline { get; set; }

        public bool ZoomOffline { get; set; }

        public bool IsZoomExportEnabled { get; set; }

        public bool IsLoadUnloadImageEnabled { get; set; }

        public string ExportDataDirectory { get; set; }

        public decimal ElectrodeSampleRate { get; set; }

        public decimal ElectrodeAdcStepFactor { get; set; }

        public ElectrodeGains GainValues { get; set; }

        public Theme CurrentTheme
        {
            get => currentTheme;
            set
            {
                currentTheme = value;
                OnChanged();
            }
        }

        public void SetDisplaySettings(SweepsDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            SweepsOverviewDisplayViewModel.OverlayNumber = displaySettings.OverlayNumber;
            SweepsZoomDisplayViewModel.OverlayNumber = displaySettings.OverlayNumber;
        }

        public void SetPreTrigger(long preTrigger)
        {
            PreTrigger = preTrigger;
            OnChanged(nameof(PreTrigger));
        }

        public void SetPostTrigger(long postTrigger)
        {
            PostTrigger = postTrigger;
            OnChanged(nameof(PostTrigger));
        }

        /// <summary>
        /// The newest average of each electrode, by hardware ID.
        /// </summary>
        public Dictionary<int, DataAverage<int>> Averages { get; } = new Dictionary<int, DataAverage<int>>();

        /// <summary>
        /// Shows the sweep of the electrode <paramref name="hardwareID"/> that
        /// <paramref name="segment"/> holds.
        /// </summary>
        public void AddSegmentData(int hardwareID, DataSegment<int> segment)
        {
            if (segment.Segments.TryGetValue(hardwareID, out int[] sweep))
            {
                SweepsOverviewDisplayViewModel.AddSweep(hardwareID, sweep);
                SweepsZoomDisplayViewModel.AddSweep(hardwareID, sweep);
            }
        }

        /// <summary>
        /// Shows the mean of <paramref name="average"/> as the sweep of the electrode and keeps the
        /// average for its standard deviation.
        /// </summary>
        public void AddAverageData(int hardwareID, DataAverage<int> average)
        {
            Averages[hardwareID] = average;
            SweepsOverviewDisplayViewModel.AddSweep(hardwareID, average.Mean);
            SweepsZoomDisplayViewModel.AddSweep(hardwareID, average.Mean);
        }

        public void SetLayout(DisplayElectrodeArrayLayout layout)
        {
            Layout = layout;
            SweepsOverviewDisplayViewModel.ClearAllData();
            SweepsZoomDisplayViewModel.ClearAllData();
            Averages.Clear();
            OnChanged(nameof(Layout));
        }
    }
}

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

        public void SetLayout(DisplayElectrodeArrayLayout layout)
        {
            Layout = layout;
            SweepsOverviewDisplayViewModel.ClearAllData();
            SweepsZoomDisplayViewModel.ClearAllData();
            OnChanged(nameof(Layout));
        }
    }
}

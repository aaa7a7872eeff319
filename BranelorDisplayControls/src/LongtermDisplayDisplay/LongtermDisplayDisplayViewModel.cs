/*
 * Holds the long-term display's settings, an overview child and a zoom child, and the end of the
 * time axis. Layout, data and clearing calls go only to the overview child; these methods never
 * touch the zoom child.
 */
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace BranelorDisplayControls.LongtermDisplayDisplay
{
    /// <summary>
    /// The long-term display: the overview of the electrodes of the shown array and the zoom, up to
    /// the time <see cref="MaxTimestamp"/>.
    /// </summary>
    public class LongtermDisplayDisplayViewModel : ViewModelBase
    {
        private long maxTimestamp;

        public LongtermDisplayDisplayViewModel(LongtermDisplayDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public LongtermDisplayDisplaySettings DisplaySettings { get; private set; }

        public LongtermDisplayOverviewDisplayViewModel LongtermDisplayOverviewDisplayViewModel { get; } = new LongtermDisplayOverviewDisplayViewModel();

        public LongtermTraceDisplayViewModel LongtermDisplayZoomViewModel { get; } = new LongtermTraceDisplayViewModel();

        /// <summary>
        /// The end of the time axis in µs.
        /// </summary>
        public long MaxTimestamp
        {
            get => maxTimestamp;
            set
            {
                maxTimestamp = value;
                // Raised on every set, even when the value does not change.
                OnChanged();
            }
        }

        /// <summary>
        /// Raises no change notification.
        /// </summary>
        public bool IsDataAcquisitionRunning { get; set; }

        public void SetDisplaySettings(LongtermDisplayDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            // The reinitialize flag is passed on unchanged; what it does is decided by the
            // overview child.
            LongtermDisplayOverviewDisplayViewModel.SetLayout(reinitialize, arrayIndex, meaLayout);
        }

        public void AppendData(RawDataPacket<int> dataPacket)
        {
            LongtermDisplayOverviewDisplayViewModel.AppendData(dataPacket);
        }

        public void ClearData()
        {
            // Only the overview's data is cleared; MaxTimestamp keeps its value.
            LongtermDisplayOverviewDisplayViewModel.ClearData();
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using WelraTra.Helper;

namespace BranelorDisplayControls.DataDisplay
{
    /// <summary>
    /// A display of the sampled data of the channels of a layout.
    /// </summary>
    public class DataDisplayViewModel : OverviewZoomDisplayViewModel
    {
        private object dataDisplayView;

        public DataDisplayViewModel(DataDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public DataDisplaySettings DisplaySettings { get; private set; }

        /// <summary>
        /// The control that draws the display (kept as object, so that the view model loads where
        /// WPF is missing).
        /// </summary>
        public DataDisplay DataDisplayView
        {
            get => (DataDisplay)dataDisplayView;
            set => dataDisplayView = value;
        }

        public bool UsePhysicalUnits { get; private set; }

        public bool AlwaysAutoScale { get; private set; }

        public bool UseCurrentYScale { get; private set; }

        /// <summary>
        /// The curves that hold data.
        /// </summary>
        public IEnumerable<RenderableSeriesViewModel> RenderableSeriesViewModels =>
            DisplayItems.SelectMany(item => item.RenderableSeriesViewModels).Where(series => series.DataSeries.Count > 0);

        public void SetDataDisplaySettings(DataDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public void SetChannelLayout(IChannelLayoutDescription layout, bool usePhysicalUnits, bool alwaysAutoScale, bool useCurrentYScale)
        {
            UsePhysicalUnits = usePhysicalUnits;
            AlwaysAutoScale = alwaysAutoScale;
            UseCurrentYScale = useCurrentYScale;
            SetChannelLayout(layout);
        }
    }
}

/*
 * Holds the settings of the sweep display and the electrode layout it shows; SetLayout replaces
 * the layout and raises a change of Layout so that bound views redraw.
 */
using System.Collections.Generic;
using Branelor.MeaConfigurations;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SweepAnalyzerDisplay
{
    /// <summary>
    /// The sweep analyzer's sweep display: the electrodes of the shown array.
    /// </summary>
    public class SweepAnalyzerDisplayViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies a new settings object, so DisplaySettings is set after this constructor.
        /// </summary>
        public SweepAnalyzerDisplayViewModel() : this(new SweepAnalyzerDisplaySettings())
        {
        }

        public SweepAnalyzerDisplayViewModel(SweepAnalyzerDisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
        }

        public SweepAnalyzerDisplaySettings DisplaySettings { get; }

        public bool EnableTracking { get; set; }

        public DisplayElectrodeArrayLayout Layout { get; private set; }

        public void SetLayout(DisplayElectrodeArrayLayout layout, Dictionary<int, List<Roi>> roiMap)
        {
            Layout = layout;
            OnChanged(nameof(Layout));
        }
    }
}

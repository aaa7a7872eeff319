using System.Collections.Generic;
using Branelor.MeaConfigurations;
using GalteLio.Parameter;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SweepAnalyzerDisplay
{
    /// <summary>
    /// The sweep analyzer's sweep display: per electrode the last sweep it was given and the
    /// regions of interest it is analysed in.
    /// </summary>
    public class SweepAnalyzerDisplayViewModel : ViewModelBase
    {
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

        public Dictionary<int, List<Roi>> Rois { get; private set; }

        public Dictionary<int, int[]> LastSweeps { get; } = new Dictionary<int, int[]>();

        public void SetLayout(DisplayElectrodeArrayLayout layout, Dictionary<int, List<Roi>> roiMap)
        {
            Layout = layout;
            Rois = roiMap;
            LastSweeps.Clear();
            OnChanged(nameof(Layout));
        }

        public void SetSweep(int hardwareID, int[] sweep)
        {
            LastSweeps[hardwareID] = sweep;
        }
    }
}

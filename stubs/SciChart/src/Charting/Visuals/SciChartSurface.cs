// Stand-in for SciChart's SciChartSurface (SciChart.Charting.Visuals), a chart renderer that no
// registry serves: a plain control that keeps its axes and series and draws nothing. It holds no
// licensing: the runtime licence key is registered as no licence, and no key counts as valid.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control
    {
        public static void SetRuntimeLicenseKey(string key)
        {
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; } = new ObservableCollection<IRenderableSeries>();

        public IAxis XAxis { get; set; }

        public IAxis YAxis { get; set; }
    }
}

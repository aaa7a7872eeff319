// Stand-in for SciChart's SciChartSurface (SciChart.Charting.Visuals), a chart renderer that no
// registry serves: a plain control. The runtime licence key is accepted and nothing is checked.
using System.Windows.Controls;

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : Control
    {
        public static void SetRuntimeLicenseKey(string key)
        {
        }
    }
}

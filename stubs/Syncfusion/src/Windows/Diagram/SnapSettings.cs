// Stand-in for Syncfusion's SnapSettings (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: the snapping settings a diagram view keeps.
using System.Windows.Media;

namespace Syncfusion.Windows.Diagram
{
    public class SnapSettings
    {
        public bool EnableSnapNode { get; set; }

        public NodeSnapMode NodeSnapMode { get; set; }

        public double SnapAdjustmentDistance { get; set; }

        public Pen SnapLinePen { get; set; }
    }
}

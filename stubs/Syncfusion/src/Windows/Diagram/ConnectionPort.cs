// Stand-in for Syncfusion's ConnectionPort (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: a plain control that keeps its node and place on it.
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    public class ConnectionPort : Control
    {
        public bool AllowDelete { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public Node Node { get; set; }
    }
}

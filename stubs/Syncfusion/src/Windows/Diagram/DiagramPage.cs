// Stand-in for Syncfusion's DiagramPage (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: the plain canvas a diagram view draws on.
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    public class DiagramPage : Canvas
    {
        public ConnectorType ConnectorType { get; set; }
    }
}

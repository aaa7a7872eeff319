// Stand-in for Syncfusion's ConnDragRoutedEventArgs (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: what the diagram view tells the handlers of one of its events.
using System.Windows;

namespace Syncfusion.Windows.Diagram
{
    public class ConnDragRoutedEventArgs : RoutedEventArgs
    {
        public LineConnector Connector { get; set; }

        public object FixedNodeEnd { get; set; }
    }
}

// Stand-in for Syncfusion's ConnDragEndRoutedEventArgs (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: what the diagram view tells the handlers of one of its events.
using System.Windows;

namespace Syncfusion.Windows.Diagram
{
    public class ConnDragEndRoutedEventArgs : RoutedEventArgs
    {
        public LineConnector Connector { get; set; }

        public object FixedNodeEnd { get; set; }

        public object HitNodeEnd { get; set; }
    }
}

// Stand-in for Syncfusion's ConnectorDroppedRoutedEventArgs (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: what the diagram view tells the handlers of one of its events.
using System.Windows;

namespace Syncfusion.Windows.Diagram
{
    public class ConnectorDroppedRoutedEventArgs : RoutedEventArgs
    {
        public LineConnector DroppedConnector { get; set; }
    }
}

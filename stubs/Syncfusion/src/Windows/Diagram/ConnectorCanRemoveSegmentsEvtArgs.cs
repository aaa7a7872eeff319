// Stand-in for Syncfusion's ConnectorCanRemoveSegmentsEvtArgs (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: what the diagram view tells the handlers of one of its events.
using System.Windows;

namespace Syncfusion.Windows.Diagram
{
    public class ConnectorCanRemoveSegmentsEvtArgs : RoutedEventArgs
    {
        public bool Remove { get; set; }
    }
}

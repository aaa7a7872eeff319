// Stand-in for Syncfusion's NodeRoutedEventArgs (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: what the diagram view tells the handlers of one of its events.
using System.Windows;

namespace Syncfusion.Windows.Diagram
{
    public class NodeRoutedEventArgs : RoutedEventArgs
    {
        public Node Node { get; set; }
    }
}

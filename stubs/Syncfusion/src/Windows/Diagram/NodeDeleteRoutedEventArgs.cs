// Stand-in for Syncfusion's NodeDeleteRoutedEventArgs (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: what the diagram view tells the handlers of one of its events.
using System.Windows;

namespace Syncfusion.Windows.Diagram
{
    public class NodeDeleteRoutedEventArgs : RoutedEventArgs
    {
        public Node DeletedNode { get; set; }

        public bool Cancel { get; set; }
    }
}

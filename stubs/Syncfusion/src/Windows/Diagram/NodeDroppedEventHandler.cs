// Stand-in for Syncfusion's NodeDroppedEventHandler (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: the handler of one of the diagram view's events.
namespace Syncfusion.Windows.Diagram
{
    public delegate void NodeDroppedEventHandler(object sender, NodeDroppedRoutedEventArgs e);
}

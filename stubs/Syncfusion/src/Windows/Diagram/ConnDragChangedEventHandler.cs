// Stand-in for Syncfusion's ConnDragChangedEventHandler (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: the handler of one of the diagram view's events.
namespace Syncfusion.Windows.Diagram
{
    public delegate void ConnDragChangedEventHandler(object sender, ConnDragRoutedEventArgs e);
}

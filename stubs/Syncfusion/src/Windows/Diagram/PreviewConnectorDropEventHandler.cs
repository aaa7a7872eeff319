// Stand-in for Syncfusion's PreviewConnectorDropEventHandler (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: the handler of one of the diagram view's events.
namespace Syncfusion.Windows.Diagram
{
    public delegate void PreviewConnectorDropEventHandler(object sender, PreviewConnectorDropEventRoutedEventArgs e);
}

// Stand-in for Syncfusion's DiagramCommandManager (Syncfusion.Windows.Diagram, WPF diagram), which
// no registry serves: the commands of a diagram view.
using System.Windows.Input;

namespace Syncfusion.Windows.Diagram
{
    public static class DiagramCommandManager
    {
        public static readonly RoutedUICommand Delete = new RoutedUICommand("Delete", "Delete", typeof(DiagramCommandManager));

        public static readonly RoutedUICommand FitToPage = new RoutedUICommand("Fit to page", "FitToPage", typeof(DiagramCommandManager));
    }
}

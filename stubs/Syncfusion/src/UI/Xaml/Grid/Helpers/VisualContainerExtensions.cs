// Stand-in for Syncfusion's GetVisualContainer extension (Syncfusion.UI.Xaml.Grid.Helpers, WPF
// data grid), which no registry serves.
namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    public static class VisualContainerExtensions
    {
        public static VisualContainer GetVisualContainer(this SfDataGrid grid)
        {
            return grid.VisualContainer;
        }
    }
}

// Stand-in for Syncfusion's NavigationMode (Syncfusion.UI.Xaml.Grid, WPF data grid), which no registry serves.
namespace Syncfusion.UI.Xaml.Grid
{
    public enum NavigationMode
    {
        Row, Cell
    }
}

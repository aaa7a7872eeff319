// Stand-in for Syncfusion's GridLinesVisibility (Syncfusion.UI.Xaml.Grid, WPF data grid), which no registry serves.
namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridLinesVisibility
    {
        None, Horizontal, Vertical, Both
    }
}

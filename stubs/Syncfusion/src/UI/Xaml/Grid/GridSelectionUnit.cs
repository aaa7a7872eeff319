// Stand-in for Syncfusion's GridSelectionUnit (Syncfusion.UI.Xaml.Grid, WPF data grid), which no registry serves.
namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridSelectionUnit
    {
        Row, Cell, Any
    }
}

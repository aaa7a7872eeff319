// Stand-in for Syncfusion's GridUnboundColumn (Syncfusion.UI.Xaml.Grid, WPF data grid), which no
// registry serves: a column whose values the grid asks its owner for through QueryUnboundColumnValue.
namespace Syncfusion.UI.Xaml.Grid
{
    public class GridUnboundColumn : GridColumn
    {
    }
}

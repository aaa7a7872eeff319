// Stand-in for Syncfusion's GridTextColumn (Syncfusion.UI.Xaml.Grid, WPF data grid), which no
// registry serves: a column of text cells.
namespace Syncfusion.UI.Xaml.Grid
{
    public class GridTextColumn : GridColumn
    {
    }
}

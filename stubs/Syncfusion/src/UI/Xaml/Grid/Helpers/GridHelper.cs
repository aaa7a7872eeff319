// Stand-in for Syncfusion's GridHelper (Syncfusion.UI.Xaml.Grid.Helpers, WPF data grid), which no
// registry serves: asks the grid's owner for the unbound values of a record again.
namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    public static class GridHelper
    {
        public static void UpdateUnboundColumns(SfDataGrid grid, object record)
        {
            if (record != null)
            {
                grid.QueryUnboundValue(record);
            }
        }
    }
}

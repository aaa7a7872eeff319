// Stand-in for Syncfusion's GridIndexResolver (Syncfusion.UI.Xaml.Grid, WPF data grid), which no
// registry serves: a record's row is its place in the items, after the header row.
namespace Syncfusion.UI.Xaml.Grid
{
    public static class GridIndexResolver
    {
        public static int ResolveToRowIndex(SfDataGrid grid, object record)
        {
            return grid.Records.IndexOf(record) + 1;
        }
    }
}

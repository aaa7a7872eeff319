// Stand-in for Syncfusion's SelectionHelper (Syncfusion.UI.Xaml.Grid.Helpers, WPF data grid),
// which no registry serves: row 0 is the header row, the records follow.
namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    public static class SelectionHelper
    {
        public static int GetLastRowIndex(SfDataGrid grid)
        {
            return grid.Records.Count;
        }

        public static object GetRecordAtRowIndex(SfDataGrid grid, int rowIndex)
        {
            return rowIndex >= 1 && rowIndex <= grid.Records.Count ? grid.Records[rowIndex - 1] : null;
        }
    }
}

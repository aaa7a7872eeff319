// Stand-in for Syncfusion's RowColumnIndex (Syncfusion.UI.Xaml.ScrollAxis, WPF data grid), which no
// registry serves: a row and a column of a grid.
namespace Syncfusion.UI.Xaml.ScrollAxis
{
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }
    }
}

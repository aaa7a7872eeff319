// Stand-in for Syncfusion's VisualContainer (Syncfusion.UI.Xaml.Grid, WPF data grid), which no
// registry serves: the cells of a grid. It draws nothing, so no point lies in a cell.
using System.Windows;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    public class VisualContainer : UIElement
    {
        private readonly SfDataGrid grid;

        public VisualContainer(SfDataGrid grid)
        {
            this.grid = grid;
        }

        /// <summary>
        /// The columns of the grid, its row header included.
        /// </summary>
        public int ColumnCount => grid.Columns.Count + (grid.ShowRowHeader ? 1 : 0);

        public RowColumnIndex PointToCellRowColumnIndex(Point point)
        {
            return new RowColumnIndex(-1, -1);
        }

        public void InvalidateMeasureInfo()
        {
            grid.InvalidateMeasure();
        }
    }
}

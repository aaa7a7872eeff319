// Stand-in for Syncfusion's GridQueryCoveredRangeEventArgs (Syncfusion.UI.Xaml.Grid, WPF data
// grid), which no registry serves: asks whether a cell is part of a merged range.
using System;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridQueryCoveredRangeEventArgs : EventArgs
    {
        public GridQueryCoveredRangeEventArgs(RowColumnIndex rowColumnIndex)
        {
            RowColumnIndex = rowColumnIndex;
        }

        public RowColumnIndex RowColumnIndex { get; }

        public CoveredCellInfo Range { get; set; }

        public bool Handled { get; set; }
    }
}

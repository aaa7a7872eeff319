// Stand-in for Syncfusion's CurrentCellEndEditEventArgs (Syncfusion.UI.Xaml.Grid, WPF data grid),
// which no registry serves: the edit of the current cell ended.
using System;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    public class CurrentCellEndEditEventArgs : EventArgs
    {
        public CurrentCellEndEditEventArgs(RowColumnIndex rowColumnIndex)
        {
            RowColumnIndex = rowColumnIndex;
        }

        public RowColumnIndex RowColumnIndex { get; }
    }
}

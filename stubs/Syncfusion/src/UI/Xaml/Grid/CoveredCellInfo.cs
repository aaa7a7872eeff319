// Stand-in for Syncfusion's CoveredCellInfo (Syncfusion.UI.Xaml.Grid, WPF data grid), which no
// registry serves: a range of cells shown merged, from column Left to Right and row Top to Bottom.
namespace Syncfusion.UI.Xaml.Grid
{
    public class CoveredCellInfo
    {
        public CoveredCellInfo(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public int Left { get; }

        public int Right { get; }

        public int Top { get; }

        public int Bottom { get; }
    }
}

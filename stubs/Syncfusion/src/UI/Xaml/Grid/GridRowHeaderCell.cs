// Stand-in for Syncfusion's GridRowHeaderCell (Syncfusion.UI.Xaml.Grid, WPF data grid), which no
// registry serves: the header cell of a row, a plain content control.
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridRowHeaderCell : ContentControl
    {
    }
}

// Stand-in for Syncfusion's CurrentCellDropDownSelectionChangedEventArgs (Syncfusion.UI.Xaml.Grid,
// WPF data grid), which no registry serves: another item was chosen in a combo box cell.
using System;

namespace Syncfusion.UI.Xaml.Grid
{
    public class CurrentCellDropDownSelectionChangedEventArgs : EventArgs
    {
        public CurrentCellDropDownSelectionChangedEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; }
    }
}

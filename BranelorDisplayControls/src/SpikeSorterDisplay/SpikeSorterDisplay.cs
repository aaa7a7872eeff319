using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeSorterDisplay
{
    /// <summary>
    /// The display of the spike sorter's units (SpikeSorterDisplayViewModel). A renderer: a plain
    /// control that keeps the view model it is given as DataContext.
    /// </summary>
    public class SpikeSorterDisplay : UserControl
    {
    }
}

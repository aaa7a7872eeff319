using System.Windows.Controls;

namespace BranelorUserControls
{
    /// <summary>
    /// The electrode buttons of one array in the grid of the array (ButtonPanelViewModel). A plain
    /// control that keeps the view model it is given as DataContext.
    /// </summary>
    public class LayoutButtonPanel : UserControl
    {
    }
}

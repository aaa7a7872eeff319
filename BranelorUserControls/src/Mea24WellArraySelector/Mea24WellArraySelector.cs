using System.Windows.Controls;

namespace BranelorUserControls.Mea24WellArraySelector
{
    /// <summary>
    /// The selector of the wells of a 24-well MEA (Mea24WellArraySelectorViewModel). A plain
    /// control that keeps the view model it is given as DataContext.
    /// </summary>
    public class Mea24WellArraySelector : UserControl
    {
    }
}

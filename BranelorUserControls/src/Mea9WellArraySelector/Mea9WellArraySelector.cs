using System.Windows.Controls;

namespace BranelorUserControls.Mea9WellArraySelector
{
    /// <summary>
    /// The selector of the wells of a 9-well MEA (Mea9WellArraySelectorViewModel). A plain
    /// control that keeps the view model it is given as DataContext.
    /// </summary>
    public class Mea9WellArraySelector : UserControl
    {
    }
}

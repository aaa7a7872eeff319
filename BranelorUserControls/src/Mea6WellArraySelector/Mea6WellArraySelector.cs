using System.Windows.Controls;

namespace BranelorUserControls.Mea6WellArraySelector
{
    /// <summary>
    /// The selector of the wells of a 6-well MEA (Mea6WellArraySelectorViewModel). A plain
    /// control that keeps the view model it is given as DataContext.
    /// </summary>
    public class Mea6WellArraySelector : UserControl
    {
    }
}

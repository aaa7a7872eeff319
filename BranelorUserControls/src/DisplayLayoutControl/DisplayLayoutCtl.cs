using System.Windows.Controls;

namespace BranelorUserControls.DisplayLayoutControl
{
    /// <summary>
    /// The grid editor of a display layout (DisplayLayoutViewModel). A plain control that keeps
    /// the view model it is given as DataContext.
    /// </summary>
    public class DisplayLayoutCtl : UserControl
    {
    }
}

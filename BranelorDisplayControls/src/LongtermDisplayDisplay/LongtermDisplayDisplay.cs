using System.Windows.Controls;

namespace BranelorDisplayControls.LongtermDisplayDisplay
{
    /// <summary>
    /// The long-term display of the electrode data (LongtermDisplayDisplayViewModel). A renderer: a
    /// plain control that keeps the view model it is given as DataContext.
    /// </summary>
    public class LongtermDisplayDisplay : UserControl
    {
    }
}

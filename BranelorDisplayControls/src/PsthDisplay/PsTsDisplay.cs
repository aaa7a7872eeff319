using System.Windows.Controls;

namespace BranelorDisplayControls.PsthDisplay
{
    /// <summary>
    /// The peri-stimulus time stamps (PsTsDisplayViewModel). A renderer: a plain control that keeps
    /// the view model it is given as DataContext.
    /// </summary>
    public class PsTsDisplay : UserControl
    {
    }
}

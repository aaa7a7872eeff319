using System.Windows.Controls;

namespace BranelorDisplayControls.PsthDisplay
{
    /// <summary>
    /// The peri-stimulus time histograms (PsthDisplayViewModel). A renderer: a plain control that
    /// keeps the view model it is given as DataContext.
    /// </summary>
    public class PsthDisplay : UserControl
    {
    }
}

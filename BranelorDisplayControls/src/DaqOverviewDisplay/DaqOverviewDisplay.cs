using System.Windows.Controls;

namespace BranelorDisplayControls.DaqOverviewDisplay
{
    /// <summary>
    /// The electrode overview of a data acquisition (DaqOverviewDisplayViewModel). A renderer: a
    /// plain control that keeps the view model it is given as DataContext.
    /// </summary>
    public class DaqOverviewDisplay : UserControl
    {
    }
}

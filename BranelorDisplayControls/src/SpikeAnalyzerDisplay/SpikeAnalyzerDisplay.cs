using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeAnalyzerDisplay
{
    /// <summary>
    /// The display of the spike analyzer's parameters per spike or per bin
    /// (SpikeAnalyzerDisplayViewModel). A renderer: a plain control that keeps the view model it is
    /// given as DataContext.
    /// </summary>
    public class SpikeAnalyzerDisplay : UserControl
    {
    }
}

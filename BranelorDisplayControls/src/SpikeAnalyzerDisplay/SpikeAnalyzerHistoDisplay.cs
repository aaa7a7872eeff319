using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeAnalyzerDisplay
{
    /// <summary>
    /// The histograms of the spike analyzer (SpikeAnalyzerHistoDisplayViewModel). A renderer: a
    /// plain control that keeps the view model it is given as DataContext.
    /// </summary>
    public class SpikeAnalyzerHistoDisplay : UserControl
    {
    }
}

using System.Windows.Controls;

namespace BranelorDisplayControls.SweepAnalyzerDisplay
{
    /// <summary>
    /// The display of the sweep analyzer (SweepAnalyzerDisplayViewModel). A renderer: a plain
    /// control that keeps the view model it is given as DataContext.
    /// </summary>
    public class SweepAnalyzerDisplay : UserControl
    {
    }
}

using System.Windows.Controls;

namespace BranelorDisplayControls.SweepAnalyzerParameterDisplay
{
    /// <summary>
    /// The display of the sweep analyzer's parameters (SweepAnalyzerParameterDisplayViewModel). A
    /// renderer: a plain control that keeps the view model it is given as DataContext.
    /// </summary>
    public class SweepAnalyzerParameterDisplay : UserControl
    {
    }
}

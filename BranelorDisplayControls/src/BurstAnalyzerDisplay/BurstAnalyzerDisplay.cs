using System.Windows.Controls;

namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// The display of the detected bursts (BurstAnalyzerDisplayViewModel). A renderer: a plain
    /// control that keeps the view model it is given as DataContext.
    /// </summary>
    public class BurstAnalyzerDisplay : UserControl
    {
    }
}

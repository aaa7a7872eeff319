using System.Windows.Controls;

namespace BranelorDisplayControls.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// The display of the burst parameters (BurstAnalyzerParameterDisplayViewModel). A renderer: a
    /// plain control that keeps the view model it is given as DataContext.
    /// </summary>
    public class BurstAnalyzerParameterDisplay : UserControl
    {
    }
}

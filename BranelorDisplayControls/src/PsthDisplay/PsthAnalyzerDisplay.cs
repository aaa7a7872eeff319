using System.Windows.Controls;

namespace BranelorDisplayControls.PsthDisplay
{
    /// <summary>
    /// The PSTH analyzer's results (PsthAnalyzerDisplayViewModel). A renderer: a plain control that
    /// keeps the view model it is given as DataContext.
    /// </summary>
    public class PsthAnalyzerDisplay : UserControl
    {
    }
}

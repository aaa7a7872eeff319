using System.Windows.Controls;

namespace BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay
{
    /// <summary>
    /// The display of the network burst parameters (NetworkBurstAnalyzerParameterDisplayViewModel).
    /// A renderer: a plain control that keeps the view model it is given as DataContext.
    /// </summary>
    public class NetworkBurstAnalyzerParameterDisplay : UserControl
    {
    }
}

using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    /// <summary>
    /// The display of the spike cutouts (SpikeCutoutDisplayViewModel). A renderer: a plain control
    /// that keeps the view model it is given as DataContext.
    /// </summary>
    public class SpikeCutoutDisplay : UserControl
    {
    }
}

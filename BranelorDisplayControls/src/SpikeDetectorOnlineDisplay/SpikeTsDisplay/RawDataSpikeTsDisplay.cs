using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay
{
    /// <summary>
    /// The display of the raw data with the spike marks and thresholds
    /// (RawDataSpikeTsDisplayViewModel).
    /// A renderer: a plain control that keeps the view model it is given as DataContext.
    /// </summary>
    public class RawDataSpikeTsDisplay : UserControl
    {
        /// <summary>
        /// Draws the display anew, e.g. after the theme changed.
        /// </summary>
        public void CompleteRedraw()
        {
            InvalidateVisual();
        }
    }
}

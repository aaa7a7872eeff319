using System.Windows.Controls;

namespace BranelorDisplayControls.DataDisplay
{
    /// <summary>
    /// The display of sampled channel data (DataDisplayViewModel). A renderer: a plain control that
    /// keeps the view model it is given as DataContext.
    /// </summary>
    public class DataDisplay : UserControl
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

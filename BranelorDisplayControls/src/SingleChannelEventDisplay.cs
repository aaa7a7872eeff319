using System.Windows.Controls;

namespace BranelorDisplayControls
{
    /// <summary>
    /// The display of the events of one digital channel. A renderer: a plain control that keeps the
    /// view model it is given as DataContext.
    /// </summary>
    public class SingleChannelEventDisplay : UserControl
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

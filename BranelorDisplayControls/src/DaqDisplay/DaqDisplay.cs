using System.Windows.Controls;

namespace BranelorDisplayControls.DaqDisplay
{
    /// <summary>
    /// The display of the data acquisition (DaqDisplayViewModel): electrode overview and zoom,
    /// auxiliary channels, sensors and events. A renderer: a plain control that keeps the view
    /// model it is given as DataContext.
    /// </summary>
    public class DaqDisplay : UserControl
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

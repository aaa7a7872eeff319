using System.Windows.Controls;

namespace BranelorDisplayControls.DigitalInDisplay
{
    /// <summary>
    /// The display of the digital input bits. A renderer: a plain control that keeps the view model
    /// it is given as DataContext.
    /// </summary>
    public class DigitalInputDisplay : UserControl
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

using System.Windows.Controls;

namespace BranelorDisplayControls.FilterDisplay
{
    /// <summary>
    /// The display of the raw and the filtered electrode data (FilterDisplayViewModel). A renderer:
    /// a plain control that keeps the view model it is given as DataContext.
    /// </summary>
    public class FilterDisplay : UserControl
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

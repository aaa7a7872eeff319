using System.Windows.Controls;

namespace BranelorUserControls
{
    /// <summary>
    /// The electrode button panels of a layout. A plain control: it brings its own
    /// <see cref="MultiwellLayoutViewModel"/> as DataContext, which its owner fills, and keeps it.
    /// </summary>
    public class MultiwellLayout : UserControl
    {
        public MultiwellLayout()
        {
            DataContext = new MultiwellLayoutViewModel();
        }
    }
}

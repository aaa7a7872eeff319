using System.Windows.Controls;

namespace BranelorUserControls.BitmaskButtonPanel
{
    /// <summary>
    /// A panel of buttons, one per bit of a mask (BitMaskButtonPanelViewModel). A renderer: a plain
    /// control that keeps the view model it is given as DataContext.
    /// </summary>
    public class BitMaskButtonPanelControl : UserControl
    {
        public void SetDataContext(BitMaskButtonPanelViewModel viewModel)
        {
            DataContext = viewModel;
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace BranelorUserControls.BitmaskButtonPanel
{
    /// <summary>
    /// A panel of buttons, one per bit of a mask (BitMaskButtonPanelViewModel). Each button shows
    /// its label and state; a click steps the state: IGNORE, ENTER, SUPPRESS, then IGNORE again.
    /// </summary>
    public class BitMaskButtonPanelControl : UserControl
    {
        public void SetDataContext(BitMaskButtonPanelViewModel viewModel)
        {
            DataContext = viewModel;
            SetBinding(IsEnabledProperty, nameof(BitMaskButtonPanelViewModel.EnableBitMaskButtonPanelControl));
            viewModel.Buttons.CollectionChanged += (sender, e) => ShowButtons(viewModel);
            ShowButtons(viewModel);
        }

        private void ShowButtons(BitMaskButtonPanelViewModel viewModel)
        {
            var panel = new WrapPanel();
            foreach (BitMaskButtonViewModel button in viewModel.Buttons)
            {
                var control = new Button { Margin = new Thickness(1), Visibility = button.Visible ? Visibility.Visible : Visibility.Collapsed };
                control.Content = button.Label + " " + (BitMaskButtonState)button.BitState;
                button.PropertyChanged += (sender, e) => control.Content = button.Label + " " + (BitMaskButtonState)button.BitState;
                control.Click += (sender, e) => button.BitState = (button.BitState + 1) % 3;
                panel.Children.Add(control);
            }

            Content = panel;
        }
    }
}

/*
 * Code-behind that, on load, binds the multiwell button panel to the panel view model of its
 * Me2100ConfigCtrlViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    /// <summary>
    /// Interaction logic for Me2100ConfigCtrl.xaml
    /// </summary>
    public partial class Me2100ConfigCtrl : UserControl
    {
        public Me2100ConfigCtrl()
        {
            InitializeComponent();
        }

        private void OnMe2100ConfigCtrlLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as Me2100ConfigCtrlViewModel;
            // With any other data context, or none, the panel's DataContext is left unchanged.
            if (viewModel != null)
                MeaLayoutButtonPanel.DataContext = viewModel.MultiwellButtonPanelViewModel;
        }

    }
}

/*
 * Code-behind for the MEA configuration control. When it loads, it binds the layout button panel
 * to the button panel view model of its MeaConfigCtrlViewModel DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace AlnoTra.SysaLio.DaqConfiguration
{
    /// <summary>
    /// Interaction logic for MeaConfigCtrl.xaml
    /// </summary>
    public partial class MeaConfigCtrl : UserControl
    {
        public MeaConfigCtrl()
        {
            InitializeComponent();
        }

        private void OnMeaConfigurationPanelLoaded(object sender, RoutedEventArgs e)
        {

            // The cast throws if the DataContext is not a MeaConfigCtrlViewModel, so the view
            // model must be assigned before Loaded fires.
            MeaLayoutButtonPanel.DataContext = ((MeaConfigCtrlViewModel)this.DataContext).MultiwellButtonPanelViewModel;
        }
    }
}

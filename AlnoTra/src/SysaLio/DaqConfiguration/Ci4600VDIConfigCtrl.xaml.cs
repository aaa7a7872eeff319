/*
 * Code-behind that, on load, binds the multiwell button panel to the panel view model of its
 * Ci4600VDIConfigCtrlViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;


namespace AlnoTra.SysaLio.DaqConfiguration
{
    /// <summary>
    /// Interaction logic for Ci4600VDIConfigCtrl.xaml
    /// </summary>
    public partial class Ci4600VDIConfigCtrl : UserControl
    {
        public Ci4600VDIConfigCtrl()
        {
            InitializeComponent();
        }

        private void OnIntanDaqConfigCtrlLoaded(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext has any other type.
            MeaLayoutButtonPanel.DataContext = ((Ci4600VDIConfigCtrlViewModel)DataContext).MultiwellButtonPanelViewModel;
        }

     }
}

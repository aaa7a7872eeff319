/*
 * Code-behind for a user control that needs a WpaConfigCtrlViewModel as its DataContext. A left
 * click on the signal strength element cycles the RF power, and on load the button panel is bound
 * to the view model's own panel view model.
 */
using System.Windows.Controls;

namespace AlnoTra.SysaLio.DaqConfiguration
{

    public partial class WpaConfigCtrl : UserControl
    {
        public WpaConfigCtrl()
        {
            InitializeComponent();
        }

        private void WpaSignalStrength_EvtLeftButtonClick(System.EventArgs obj)
        {
                ((WpaConfigCtrlViewModel)this.DataContext).ChangeSelectedWpaRfPowerValue();
        }

        private void ucWpaConfiguration_UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            MeaLayoutButtonPanel.DataContext = ((WpaConfigCtrlViewModel)this.DataContext).MultiwellButtonPanelViewModel;
        }
    }
}

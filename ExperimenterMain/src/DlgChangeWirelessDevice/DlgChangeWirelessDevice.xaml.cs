using System.Windows;

namespace ExperimenterMain.DlgChangeWirelessDevice {
    /// <summary>
    /// Interaction logic for DlgChangeWirelessDevice.xaml
    /// </summary>
    public partial class DlgChangeWirelessDevice : Window {
        /// <summary>
        /// Lets the user pick the wireless device type from a fixed list.
        /// </summary>
        public DlgChangeWirelessDevice() {
            InitializeComponent();

        }

        /// <summary>
        /// Sets the dialog result to true when the Ok-button is clicked. WPF does the rest
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonOk_Click(object sender, RoutedEventArgs e) {
            // Closes the window and makes ShowDialog return true.
            DialogResult = true;

        }
    }
}

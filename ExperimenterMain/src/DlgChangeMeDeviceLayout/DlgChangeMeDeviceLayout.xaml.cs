using System.Windows;

namespace ExperimenterMain.DlgChangeMeDeviceLayout {
    /// <summary>
    /// Interaction logic for DlgChangeDeviceLayout.xaml
    /// </summary>
    public partial class DlgChangeDeviceLayout : Window {
        /// <summary>
        /// Shows the linear layout checkbox, bound to IsLinearLayout on whatever DataContext the
        /// caller assigns.
        /// </summary>
        public DlgChangeDeviceLayout() {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the dialog result to true when the Ok-button is clicked. WPF does the rest
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonOk_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the window and makes ShowDialog return true; Cancel
            // returns false through IsCancel.
            DialogResult = true;
        }
    }
}

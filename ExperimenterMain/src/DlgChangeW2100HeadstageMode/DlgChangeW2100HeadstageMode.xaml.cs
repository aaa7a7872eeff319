using System.Windows;

namespace ExperimenterMain.DlgChangeW2100HeadstageMode {
    /// <summary>
    /// Interaction logic for DlgChangeW2100HeadstageMode.xaml
    /// </summary>
    public partial class DlgChangeW2100HeadstageMode : Window {
        /// <summary>
        /// Lets the user switch multi headstage and multi well modes.
        /// </summary>
        public DlgChangeW2100HeadstageMode() {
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

/*
 * Window for the global options; OK closes it with a true dialog result.
 */
using System.Windows;

namespace ExperimenterMain.OptionsDialog {
    public partial class DlgGlobalOptions : Window {

        public DlgGlobalOptions() {
            InitializeComponent();
        }

        private void OnButtonOk_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }
    }
}

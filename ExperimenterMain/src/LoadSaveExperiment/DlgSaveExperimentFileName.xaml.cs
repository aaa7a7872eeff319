/*
 * Dialog that asks for a base file name, with its text preselected on load; OK closes it with a
 * true result.
 */
using System.Windows;

namespace ExperimenterMain.LoadSaveExperiment {
    /// <summary>
    /// Interaction logic for DlgSaveExperiment.xaml
    /// </summary>
    public partial class DlgSaveExperimentFileName : Window {

        public DlgSaveExperimentFileName() {
            InitializeComponent();
        }

        private void OnButtonOK_Click(object sender, RoutedEventArgs e) {
            DialogResult = true;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            // https://stackoverflow.com/questions/520383/select-all-text-in-textbox-on-focus-with-wpf-and-c-sharp
            TextBoxBaseFileName.Focus();
            // Selecting the whole pre-filled text after focusing lets typing replace it at once.
            TextBoxBaseFileName.Select(0, TextBoxBaseFileName.Text.Length);
        }
    }
}

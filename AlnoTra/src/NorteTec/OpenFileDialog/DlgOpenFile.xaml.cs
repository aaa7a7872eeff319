/*
 * Code-behind for a modal file-open window. Clicking OK sets DialogResult to true, which closes
 * the window and makes ShowDialog return true for the caller.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;


namespace AlnoTra.NorteTec.OpenFileDialog
{
    /// <summary>
    /// Interaction logic for DlgOpenFile.xaml
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1601:PartialElementsMustBeDocumented", Justification = "xaml class")]
    public partial class DlgOpenFile : Window
    {
        public DlgOpenFile(Replayer replayer)
        {
            this.InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}

/*
 * Shows a web page in a window, navigating on construction only when an address is given. Back and
 * Forward commands are enabled only while the embedded browser has history in that direction.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlnoTra.NorteTec.DlgInstrumentSettings
{
    /// <summary>
    /// Interaction logic for DlgInstrumentSettings.xaml
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1601:PartialElementsMustBeDocumented", Justification = "xaml class")]
    public partial class DlgInstrumentSettings : Window
    {
        public DlgInstrumentSettings(string webAddress)
        {
            this.InitializeComponent();
            // With a null address the browser is left blank and nothing is navigated.
            if (webAddress != null)
            {
                this.WebBrowser.Navigate(webAddress);
            }
        }

        private void btnBack_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check covers command queries that may arrive before the named browser
            // element exists.
            e.CanExecute = ((this.WebBrowser != null) && (this.WebBrowser.CanGoBack));
        }

        private void btnBack_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.WebBrowser.GoBack();
        }

        private void btnForward_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ((this.WebBrowser != null) && (this.WebBrowser.CanGoForward));
        }

        private void btnForward_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.WebBrowser.GoForward();
        }
    }
}

/*
 * Code-behind for the about window, which builds its XAML content and closes itself from the
 * close-button handler.
 */
using System.Windows;

namespace ExperimenterMain.AboutDialog
{
    /// <summary>
    /// Interaction logic for DlgAbout.xaml
    /// </summary>
    public partial class DlgAbout
    {
        public DlgAbout()
        {
            InitializeComponent();
        }

        private void OnCloseButtonClick(object e, RoutedEventArgs x)
        {
            Close();
        }
    }
}

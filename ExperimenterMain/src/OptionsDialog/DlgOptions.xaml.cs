/*
 * Code-behind for the options window, which builds its XAML content on construction.
 */
using System.Windows;
using Branelor.Tools;
using NorneMex.Core.Instruments.Accessories.VisualAppearance;
using BranelorWpfFolderBrowser;
using WpfTools;
using WpfTools.MVVM;

namespace ExperimenterMain.OptionsDialog
{
    /// <summary>
    /// Interaktionslogik für DlgOptions.xaml
    /// </summary>
    public partial class DlgOptions
    {
        public DlgOptions()
        {
            InitializeComponent();
        }

        private void OnOkButtonClick(object e, RoutedEventArgs x)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }
    }
}

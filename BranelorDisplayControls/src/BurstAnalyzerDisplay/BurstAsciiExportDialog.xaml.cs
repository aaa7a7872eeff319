using System.Windows;

namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// The burst export dialog over its <see cref="BurstAsciiExportDialogViewModel"/>.
    /// </summary>
    public partial class BurstAsciiExportDialog
    {
        public BurstAsciiExportDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lets the view model show its electrodes in the dialog's layout panel.
        /// </summary>
        private void BurstAsciiExportDialog_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is BurstAsciiExportDialogViewModel viewModel)
            {
                viewModel.MultiwellLayout = (BranelorUserControls.MultiwellLayoutViewModel)MultiwellLayoutPanel.DataContext;
                viewModel.RefreshLayout();
            }
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            if (((BurstAsciiExportDialogViewModel)DataContext).GetSelectedElectrodes().Count > 0)
            {
                DialogResult = true;
            }
        }
    }
}

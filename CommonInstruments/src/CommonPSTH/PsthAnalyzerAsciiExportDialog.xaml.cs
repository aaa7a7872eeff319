/*
 * When the dialog's DataContext becomes a PsthAnalyzerAsciiExportDialogViewModel, this code-behind
 * points that view model at the MultiwellLayoutPanel's own layout view model and refreshes it, so
 * the view model drives the panel that is actually shown.
 */
using System.Windows;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// Interaction logic for PsthAnalyzerAsciiExportDialog.xaml
    /// </summary>
    public partial class PsthAnalyzerAsciiExportDialog
    {
        public PsthAnalyzerAsciiExportDialog()
        {
            InitializeComponent();
        }

        private void PsthAnalyzerAsciiExportDialog_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is PsthAnalyzerAsciiExportDialogViewModel viewModel)
            {
                viewModel.MultiwellLayout = (BranelorUserControls.MultiwellLayoutViewModel)MultiwellLayoutPanel.DataContext;
                viewModel.RefreshLayout();
            }
        }
    }
}

/*
 * Code-behind for an export dialog: whenever the dialog receives its view model, it links that
 * view model to the layout panel's view model and refreshes the layout.
 */
using System.Windows;

namespace CommonInstruments.CommonSpikeAnalyzer
{
  /// <summary>
  /// Interaktionslogik für SpikeAnalyzerAsciiExportDialog.xaml
  /// </summary>
  public partial class SpikeAnalyzerAsciiExportDialog
  {
    public SpikeAnalyzerAsciiExportDialog()
    {
      InitializeComponent();
    }

    private void SpikeAnalyzerAsciiExportDialog_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (DataContext is SpikeAnalyzerAsciiExportDialogViewModel vm)
      {
        // The direct cast throws if the panel's DataContext holds another type.
        vm.MultiwellLayout = (BranelorUserControls.MultiwellLayoutViewModel)MultiwellLayoutPanel.DataContext;
        vm.RefreshLayout();
      }
    }
  }
}

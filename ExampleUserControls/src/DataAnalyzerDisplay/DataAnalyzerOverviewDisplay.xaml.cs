/*
 * Code-behind for the overview grid: releasing the left mouse button on a chart surface turns that
 * surface's Tag into a channel selection on the overview view model.
 */
using System.Windows;
using System.Windows.Controls;
using ExampleUserControls.Utilities;
using SciChart.Charting.Visuals;

namespace ExampleUserControls.DataAnalyzerDisplay
{
    /// <summary>
    /// Interaktionslogik für DataAnalyzerOverviewDisplay.xaml
    /// </summary>
    public partial class DataAnalyzerOverviewDisplay : UserControl
    {
        public DataAnalyzerOverviewDisplay()
        {
            InitializeComponent();
        }

        private void DataAnalyzerSciChartSurfaceOnInitialized(object sender, System.EventArgs e)
        {
        }

        private void DataAnalyzerSciChartSurfacePreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var sciChartSurface = sender as SciChartSurface;
            // Cells without a channel carry a null Tag and are ignored; otherwise the DataContext
            // must be a DataAnalyzerOverviewDisplayViewModel.
            if (sciChartSurface.Tag != null)
            {
                ((DataAnalyzerOverviewDisplayViewModel)DataContext).OnEvtChannelDisplaySelected((DisplayIdent)sciChartSurface.Tag);
            }
        }
    }
}

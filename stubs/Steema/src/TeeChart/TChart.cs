// Stand-in for Steema TeeChart's TChart (Windows Forms chart), which no registry serves. A plain
// control that keeps the series, tools and settings it is given; it draws no chart.
namespace Steema.TeeChart
{
    using System.Windows.Forms;
    using Steema.TeeChart.Drawing;

    public class TChart : Control
    {
        public TChart()
        {
            Series = new SeriesCollection(this);
        }

        public event SeriesEventHandler ClickSeries;

        public Aspect Aspect { get; } = new Aspect();

        public Axes Axes { get; } = new Axes();

        public ChartShape Header { get; } = new ChartShape();

        public ChartShape SubHeader { get; } = new ChartShape();

        public ChartShape Footer { get; } = new ChartShape();

        public ChartShape SubFooter { get; } = new ChartShape();

        public Legend Legend { get; } = new Legend();

        public ChartShape Panel { get; } = new ChartShape();

        public Walls Walls { get; } = new Walls();

        public ChartShape Zoom { get; } = new ChartShape();

        public SeriesCollection Series { get; }

        public ToolsCollection Tools { get; } = new ToolsCollection();
    }
}

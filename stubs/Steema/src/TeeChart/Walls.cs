// Stand-in for Steema TeeChart's walls of a chart, which no registry serves.
namespace Steema.TeeChart
{
    using Steema.TeeChart.Drawing;

    public class Walls
    {
        public ChartShape Back { get; } = new ChartShape();

        public ChartShape Bottom { get; } = new ChartShape();

        public ChartShape Left { get; } = new ChartShape();

        public ChartShape Right { get; } = new ChartShape();

        public bool Visible { get; set; }
    }
}

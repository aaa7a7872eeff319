// Stand-in for Steema TeeChart's ColorBand tool (a band over an axis range), which no registry
// serves. Keeps what it is given.
namespace Steema.TeeChart.Tools
{
    using Steema.TeeChart.Drawing;

    public class ColorBand : Tool
    {
        public Axis Axis { get; set; }

        public ChartBrush Brush { get; } = new ChartBrush();

        public ChartPen Pen { get; } = new ChartPen();

        public bool ResizeStart { get; set; }

        public bool ResizeEnd { get; set; }

        public double Start { get; set; }

        public double End { get; set; }
    }
}

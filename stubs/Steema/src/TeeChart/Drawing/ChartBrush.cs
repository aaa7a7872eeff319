// Stand-in for Steema TeeChart's fill of a chart part, which no registry serves.
namespace Steema.TeeChart.Drawing
{
    using System.Drawing;

    public class ChartBrush
    {
        public Color Color { get; set; }

        public bool Solid { get; set; }

        public bool Visible { get; set; }

        public Gradient Gradient { get; } = new Gradient();
    }
}

// Stand-in for Steema TeeChart's shadow of a chart part, which no registry serves.
namespace Steema.TeeChart.Drawing
{
    public class Shadow
    {
        public ChartBrush Brush { get; } = new ChartBrush();

        public int Height { get; set; }

        public int Width { get; set; }

        public bool Visible { get; set; }
    }
}

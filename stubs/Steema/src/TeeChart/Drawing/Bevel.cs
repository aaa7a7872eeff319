// Stand-in for Steema TeeChart's bevel of a chart part, which no registry serves.
namespace Steema.TeeChart.Drawing
{
    public class Bevel
    {
        public BevelStyles Outer { get; set; }

        public ChartBrush Brush { get; } = new ChartBrush();
    }
}

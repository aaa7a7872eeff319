// Stand-in for Steema TeeChart's font of a chart text, which no registry serves.
namespace Steema.TeeChart.Drawing
{
    using System.Drawing;

    public class ChartFont
    {
        public bool Bold { get; set; }

        public ChartBrush Brush { get; } = new ChartBrush();

        public Color Color { get; set; }

        public string Name { get; set; }

        public Shadow Shadow { get; } = new Shadow();

        public int Size { get; set; }

        public float SizeFloat { get; set; }
    }
}

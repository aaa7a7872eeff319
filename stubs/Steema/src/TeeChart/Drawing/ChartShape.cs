// Stand-in for the framed, filled and labelled parts of a Steema TeeChart chart (titles, legend,
// panel, walls, axis labels), which no registry serves. Keeps what it is given.
namespace Steema.TeeChart.Drawing
{
    using System.Drawing;

    public class ChartShape
    {
        public int Angle { get; set; }

        public Bevel Bevel { get; } = new Bevel();

        public Bevel ImageBevel { get; } = new Bevel();

        public ChartBrush Brush { get; } = new ChartBrush();

        public ChartFont Font { get; } = new ChartFont();

        public ChartPen Pen { get; } = new ChartPen();

        public Shadow Shadow { get; } = new Shadow();

        public Color Color { get; set; }

        public string Text { get; set; } = string.Empty;

        public StringAlignment TextAlign { get; set; }

        public bool Transparent { get; set; }

        public bool Visible { get; set; } = true;
    }
}

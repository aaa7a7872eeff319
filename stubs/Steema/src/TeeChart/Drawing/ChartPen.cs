// Stand-in for Steema TeeChart's pen (lines, grid, ticks), which no registry serves.
namespace Steema.TeeChart.Drawing
{
    using System.Drawing;
    using System.Drawing.Drawing2D;

    public class ChartPen
    {
        public Color Color { get; set; }

        public DashStyle Style { get; set; }

        public int Width { get; set; } = 1;

        public int Length { get; set; }

        public bool Visible { get; set; } = true;
    }
}

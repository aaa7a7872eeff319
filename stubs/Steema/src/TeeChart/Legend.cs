// Stand-in for Steema TeeChart's Legend, which no registry serves. Keeps what it is given.
namespace Steema.TeeChart
{
    using Steema.TeeChart.Drawing;

    public class Legend : ChartShape
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool AutoSize { get; set; }

        public bool CustomPosition { get; set; }

        public LegendStyles LegendStyle { get; set; }

        public ChartShape Title { get; } = new ChartShape();

        public ChartShape Symbol { get; } = new ChartShape();
    }
}

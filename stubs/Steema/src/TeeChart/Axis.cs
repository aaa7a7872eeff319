// Stand-in for Steema TeeChart's Axis, which no registry serves. Keeps its settings; a position on
// the chart maps linearly onto the range of the values of the series that use it.
namespace Steema.TeeChart
{
    using Steema.TeeChart.Drawing;

    public class Axis
    {
        internal System.Func<(double min, double max, int pixels)> Extent { get; set; }

        public ChartPen AxisPen { get; } = new ChartPen();

        public ChartPen Grid { get; } = new ChartPen();

        public ChartShape Labels { get; } = new ChartShape();

        public ChartShape Title { get; } = new ChartShape();

        public ChartPen MinorTicks { get; } = new ChartPen();

        public ChartPen Ticks { get; } = new ChartPen();

        public ChartPen TicksInner { get; } = new ChartPen();

        /// <summary>
        /// The axis value at a pixel position along the axis.
        /// </summary>
        public double InternalCalcPosPoint(int position)
        {
            var (min, max, pixels) = Extent != null ? Extent() : (0.0, 0.0, 0);
            return pixels <= 0 ? min : min + (max - min) * position / pixels;
        }
    }
}

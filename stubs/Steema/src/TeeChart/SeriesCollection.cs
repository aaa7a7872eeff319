// Stand-in for Steema TeeChart's series list of a chart, which no registry serves. Keeps the
// series and hangs the chart's bottom axis on them.
namespace Steema.TeeChart
{
    using System.Collections.Generic;
    using System.Linq;
    using Steema.TeeChart.Styles;

    public class SeriesCollection : List<Series>
    {
        private readonly TChart chart;

        public SeriesCollection(TChart chart)
        {
            this.chart = chart;
            chart.Axes.Bottom.Extent = () =>
            {
                var xs = this.SelectMany(s => s.XValues).ToList();
                return xs.Count == 0 ? (0.0, 0.0, 0) : (xs.Min(), xs.Max(), chart.ClientSize.Width);
            };
        }

        public new Series Add(Series series)
        {
            series.GetHorizAxis = chart.Axes.Bottom;
            base.Add(series);
            return series;
        }

        public void Clear(bool dispose)
        {
            Clear();
        }
    }
}

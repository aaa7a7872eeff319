// Stand-in for Steema TeeChart's Series, which no registry serves. Keeps the points it is given.
namespace Steema.TeeChart.Styles
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using Steema.TeeChart.Drawing;

    /// <summary>
    /// Keeps points in plain lists; Add returns the new point's index, and MinYValue and MaxYValue
    /// give 0 when the series is empty.
    /// </summary>
    public class Series
    {
        public List<double> XValues { get; } = new List<double>();

        public List<double> YValues { get; } = new List<double>();

        public string Title { get; set; }

        public Color Color { get; set; }

        public ChartPen LinePen { get; } = new ChartPen();

        public Axis GetHorizAxis { get; internal set; } = new Axis();

        public int Add(double x, double y)
        {
            XValues.Add(x);
            YValues.Add(y);
            return XValues.Count - 1;
        }

        public void Clear()
        {
            XValues.Clear();
            YValues.Clear();
        }

        public double MaxYValue() => YValues.Count == 0 ? 0 : YValues.Max();

        public double MinYValue() => YValues.Count == 0 ? 0 : YValues.Min();
    }
}

// Stand-in for SciChart's DoubleRange (SciChart.Data.Model), part of a chart renderer that no
// registry serves: keeps its two bounds.
using System;

namespace SciChart.Data.Model
{
    public class DoubleRange : IRange<double>
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }

        IComparable IRange.Min => Min;

        IComparable IRange.Max => Max;

        public IRange SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
            return this;
        }
    }
}

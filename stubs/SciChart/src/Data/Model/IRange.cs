// Stand-in for SciChart's IRange (SciChart.Data.Model), part of a chart renderer that no registry
// serves: a range with a minimum and a maximum.
using System;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; }

        IComparable Max { get; }

        IRange SetMinMax(double min, double max);
    }
}

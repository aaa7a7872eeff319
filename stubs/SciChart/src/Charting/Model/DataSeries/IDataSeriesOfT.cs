// Stand-in for SciChart's IDataSeries<TX, TY> (SciChart.Charting.Model.DataSeries), part of a chart
// renderer that no registry serves: x and y values in the order they were appended.
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries<TX, TY> : IDataSeries
    {
        IList<TX> XValues { get; }

        IList<TY> YValues { get; }

        void Append(TX x, TY y);

        void Append(IEnumerable<TX> x, IEnumerable<TY> y);

        void Append(TX x, params TY[] yValues);

        void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues);
    }
}

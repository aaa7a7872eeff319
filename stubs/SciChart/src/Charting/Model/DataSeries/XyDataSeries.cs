// Stand-in for SciChart's XyDataSeries<TX, TY> (SciChart.Charting.Model.DataSeries), part of a
// chart renderer that no registry serves: keeps the appended points.
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    public class XyDataSeries<TX, TY> : IDataSeries<TX, TY>
    {
        public IList<TX> XValues { get; } = new List<TX>();

        public IList<TY> YValues { get; } = new List<TY>();

        public void Append(TX x, TY y)
        {
            XValues.Add(x);
            YValues.Add(y);
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            foreach (var value in x)
                XValues.Add(value);
            foreach (var value in y)
                YValues.Add(value);
        }

        /// <summary>
        /// An x/y series has one y value a point: the first of those given.
        /// </summary>
        public void Append(TX x, params TY[] yValues)
        {
            Append(x, yValues[0]);
        }

        public void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues)
        {
            Append(x, yValues[0]);
        }

        public void Clear()
        {
            XValues.Clear();
            YValues.Clear();
        }
    }
}

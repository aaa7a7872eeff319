using System.Collections.Generic;

namespace BranelorDisplayControls
{
    /// <summary>
    /// The points of one curve of a display, in the order they were added.
    /// </summary>
    public class DataSeries
    {
        public List<double> XValues { get; } = new List<double>();

        public List<double> YValues { get; } = new List<double>();

        public int Count => XValues.Count;

        public void Append(double x, double y)
        {
            XValues.Add(x);
            YValues.Add(y);
        }

        public void Clear()
        {
            XValues.Clear();
            YValues.Clear();
        }
    }
}

// Stand-in for SciChart's IRange<T> (SciChart.Data.Model), part of a chart renderer that no
// registry serves: a range with typed bounds.
namespace SciChart.Data.Model
{
    public interface IRange<T> : IRange
    {
        new T Min { get; set; }

        new T Max { get; set; }
    }
}

// Stand-in for SciChart's IAxis (SciChart.Charting.Visuals.Axes), part of a chart renderer that no
// registry serves: an axis and the range it shows.
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public interface IAxis
    {
        IRange VisibleRange { get; set; }
    }
}

// Stand-in for SciChart's AutoRange (SciChart.Charting.Visuals.Axes), part of a chart renderer that
// no registry serves: whether an axis follows its data.
namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange
    {
        Never,
        Always
    }
}

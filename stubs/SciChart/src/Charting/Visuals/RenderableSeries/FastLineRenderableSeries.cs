// Stand-in for SciChart's FastLineRenderableSeries (SciChart.Charting.Visuals.RenderableSeries), a
// line series of a chart renderer that no registry serves: a plain element.
namespace SciChart.Charting.Visuals.RenderableSeries
{
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }
}

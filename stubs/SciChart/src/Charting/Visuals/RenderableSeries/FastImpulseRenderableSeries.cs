// Stand-in for SciChart's FastImpulseRenderableSeries (SciChart.Charting.Visuals.RenderableSeries),
// an impulse series of a chart renderer that no registry serves: a plain element.
namespace SciChart.Charting.Visuals.RenderableSeries
{
    public class FastImpulseRenderableSeries : BaseRenderableSeries
    {
    }
}

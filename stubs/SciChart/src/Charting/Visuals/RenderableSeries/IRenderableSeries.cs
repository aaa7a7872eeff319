// Stand-in for SciChart's IRenderableSeries (SciChart.Charting.Visuals.RenderableSeries), part of a
// chart renderer that no registry serves: a series drawn on a surface.
using SciChart.Charting.Model.DataSeries;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }

        bool IsVisible { get; set; }
    }
}

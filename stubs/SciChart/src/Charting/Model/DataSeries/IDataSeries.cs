// Stand-in for SciChart's IDataSeries (SciChart.Charting.Model.DataSeries), part of a chart
// renderer that no registry serves: the points a series shows.
namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        void Clear();
    }
}

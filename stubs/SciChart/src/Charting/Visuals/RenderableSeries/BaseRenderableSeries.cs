// Stand-in for SciChart's BaseRenderableSeries (SciChart.Charting.Visuals.RenderableSeries), part
// of a chart renderer that no registry serves: a plain element that keeps its data and visibility.
using System.Windows;
using SciChart.Charting.Model.DataSeries;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public static readonly DependencyProperty DataSeriesProperty =
            DependencyProperty.Register("DataSeries", typeof(IDataSeries), typeof(BaseRenderableSeries));

        public new static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register("IsVisible", typeof(bool), typeof(BaseRenderableSeries), new PropertyMetadata(true));

        public IDataSeries DataSeries
        {
            get => (IDataSeries)GetValue(DataSeriesProperty);
            set => SetValue(DataSeriesProperty, value);
        }

        public new bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }
}

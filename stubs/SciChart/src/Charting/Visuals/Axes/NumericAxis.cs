// Stand-in for SciChart's NumericAxis (SciChart.Charting.Visuals.Axes), part of a chart renderer
// that no registry serves: a plain element that keeps the range it is given.
using System.Windows;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public class NumericAxis : FrameworkElement, IAxis
    {
        public static readonly DependencyProperty VisibleRangeProperty =
            DependencyProperty.Register("VisibleRange", typeof(IRange), typeof(NumericAxis));

        public IRange VisibleRange
        {
            get => (IRange)GetValue(VisibleRangeProperty);
            set => SetValue(VisibleRangeProperty, value);
        }
    }
}

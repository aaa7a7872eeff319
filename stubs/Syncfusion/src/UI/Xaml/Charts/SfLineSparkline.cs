// Stand-in for Syncfusion's SfLineSparkline (Syncfusion.UI.Xaml.Charts, WPF sparkline), which no
// registry serves: a plain control that keeps its items and the paths of their X and Y values and
// draws nothing.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Charts
{
    public class SfLineSparkline : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(SfLineSparkline));

        public event EventHandler<SparklineMouseMoveEventArgs> SparklineMouseMove;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }

        /// <summary>
        /// The panel the sparkline would draw in.
        /// </summary>
        public Panel RootPanel { get; } = new Canvas();

        /// <summary>
        /// The pointer moved over the point <paramref name="value"/>, at <paramref name="coordinate"/>.
        /// </summary>
        public void OnPointerMoved(Point value, Point coordinate)
        {
            SparklineMouseMove?.Invoke(this, new SparklineMouseMoveEventArgs(RootPanel, value, coordinate));
        }
    }
}

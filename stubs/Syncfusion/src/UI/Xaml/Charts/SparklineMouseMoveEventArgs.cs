// Stand-in for Syncfusion's SparklineMouseMoveEventArgs (Syncfusion.UI.Xaml.Charts, WPF
// sparkline), which no registry serves: the point under the pointer, where it is, and the panel
// the sparkline draws in.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Charts
{
    public class SparklineMouseMoveEventArgs : EventArgs
    {
        public SparklineMouseMoveEventArgs(Panel rootPanel, Point value, Point coordinate)
        {
            RootPanel = rootPanel;
            Value = value;
            Coordinate = coordinate;
        }

        public Panel RootPanel { get; }

        public Point Value { get; }

        public Point Coordinate { get; }
    }
}

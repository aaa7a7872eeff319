// Stand-in for Syncfusion's Node (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: a plain content control that keeps its position and ports.
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    public class Node : ContentControl
    {
        public ObservableCollection<ConnectionPort> Ports { get; } = new ObservableCollection<ConnectionPort>();

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }
    }
}

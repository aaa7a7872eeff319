// Stand-in for Syncfusion's DiagramModel (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: keeps the nodes and connectors of a diagram.
using System.Collections.ObjectModel;

namespace Syncfusion.Windows.Diagram
{
    public class DiagramModel
    {
        public ObservableCollection<Node> Nodes { get; } = new ObservableCollection<Node>();

        public ObservableCollection<LineConnector> Connections { get; } = new ObservableCollection<LineConnector>();
    }
}

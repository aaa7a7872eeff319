// Stand-in for Syncfusion's LineConnector (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: a plain control that keeps the nodes and ports it joins and its look.
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    public class LineConnector : Control
    {
        public object HeadNode { get; set; }

        public object TailNode { get; set; }

        public ConnectionPort ConnectionHeadPort { get; set; }

        public ConnectionPort ConnectionTailPort { get; set; }

        public string Label { get; set; }

        public ConnectorType ConnectorType { get; set; }

        public bool LineRoutingEnabled { get; set; }

        public LineStyle LineStyle { get; } = new LineStyle();
    }
}

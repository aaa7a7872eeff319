// Stand-in for Syncfusion's RoutingMode (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: how connectors are routed around nodes.
namespace Syncfusion.Windows.Diagram
{
    public enum RoutingMode
    {
        FullAutomatic
    }
}

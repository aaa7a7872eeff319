// Stand-in for Syncfusion's ConnectionMode (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: how connectors attach to nodes and ports.
namespace Syncfusion.Windows.Diagram
{
    public enum ConnectionMode
    {
        Manual,
        Auto
    }
}

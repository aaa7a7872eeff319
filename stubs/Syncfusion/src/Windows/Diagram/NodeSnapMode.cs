// Stand-in for Syncfusion's NodeSnapMode (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: what nodes snap to.
namespace Syncfusion.Windows.Diagram
{
    public enum NodeSnapMode
    {
        ConsiderHiddenPorts
    }
}

// Stand-in for Syncfusion's DockState (Syncfusion.Windows.Tools.Controls, WPF docking), which no
// registry serves: whether a window is docked, floating or hidden.
namespace Syncfusion.Windows.Tools.Controls
{
    public enum DockState
    {
        Dock,
        Float,
        Hidden
    }
}

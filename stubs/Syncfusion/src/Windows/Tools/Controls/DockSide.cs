// Stand-in for Syncfusion's DockSide (Syncfusion.Windows.Tools.Controls, WPF docking), which no
// registry serves: where a window docks beside its target.
namespace Syncfusion.Windows.Tools.Controls
{
    public enum DockSide
    {
        Right,
        Tabbed
    }
}

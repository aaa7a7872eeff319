// Stand-in for Syncfusion's DockAbility (Syncfusion.Windows.Tools.Controls, WPF docking), which no
// registry serves: the sides a window may dock to.
namespace Syncfusion.Windows.Tools.Controls
{
    public enum DockAbility
    {
        All
    }
}

// Stand-in for Syncfusion's DockStateChangingEventHandler (Syncfusion.Windows.Tools.Controls, WPF
// docking), which no registry serves.
using System.Windows;

namespace Syncfusion.Windows.Tools.Controls
{
    public delegate void DockStateChangingEventHandler(FrameworkElement sender, DockStateChangingEventArgs e);
}

// Stand-in for Syncfusion's SymbolPaletteItem (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: a plain content control, one item of a palette group.
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    public class SymbolPaletteItem : ContentControl
    {
    }
}

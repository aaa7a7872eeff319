// Stand-in for Syncfusion's SymbolPaletteFilter (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: a named filter of the palette's groups.
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    public class SymbolPaletteFilter : Control
    {
        public string Label { get; set; }
    }
}

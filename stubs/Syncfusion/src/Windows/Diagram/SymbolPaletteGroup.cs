// Stand-in for Syncfusion's SymbolPaletteGroup (Syncfusion.Windows.Diagram, WPF diagram), which no
// registry serves: a headed items control that keeps the palette items of one group.
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    public class SymbolPaletteGroup : HeaderedItemsControl
    {
        public string Label
        {
            get => Header as string;
            set => Header = value;
        }
    }
}

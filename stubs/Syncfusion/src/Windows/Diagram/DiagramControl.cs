// Stand-in for Syncfusion's DiagramControl (Syncfusion.Windows.Diagram, WPF diagram), a renderer
// that no registry serves: a plain control that keeps its model, view and symbol palette.
using System.Windows.Controls;

namespace Syncfusion.Windows.Diagram
{
    public class DiagramControl : Control
    {
        public DiagramModel Model { get; set; } = new DiagramModel();

        public DiagramView View { get; set; }

        public SymbolPalette SymbolPalette { get; set; } = new SymbolPalette();
    }
}

// Stand-in for Syncfusion's LineStyle (Syncfusion.Windows.Diagram, WPF diagram), which no registry
// serves: how a connector line is drawn.
namespace Syncfusion.Windows.Diagram
{
    public class LineStyle
    {
        public double StrokeThickness { get; set; }
    }
}

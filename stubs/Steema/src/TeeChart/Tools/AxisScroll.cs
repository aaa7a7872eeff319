// Stand-in for Steema TeeChart's AxisScroll tool, which no registry serves. Keeps its cursor.
namespace Steema.TeeChart.Tools
{
    using System.Windows.Forms;

    public class AxisScroll : Tool
    {
        public Cursor Cursor { get; set; }
    }
}

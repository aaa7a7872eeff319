// Stand-in for the Xceed WPF Toolkit's IntegerUpDown (Xceed.Wpf.Toolkit), a control library that no
// registry serves: a plain control that keeps its value and limits.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : Control
    {
        public int? Value { get; set; }

        public int Minimum { get; set; }

        public int Maximum { get; set; } = int.MaxValue;
    }
}

// Stand-in for the Xceed WPF Toolkit's DecimalUpDown (Xceed.Wpf.Toolkit), a control library that no
// registry serves: a plain control.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DecimalUpDown : Control
    {
    }
}

// Stand-in for the Xceed WPF Toolkit's ButtonSpinner (Xceed.Wpf.Toolkit), a control library that no
// registry serves: a plain content control with the Spin event its handlers subscribe to.
using System;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class ButtonSpinner : ContentControl
    {
        public event EventHandler<SpinEventArgs> Spin;
    }
}

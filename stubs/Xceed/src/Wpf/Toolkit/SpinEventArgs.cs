// Stand-in for the Xceed WPF Toolkit's SpinEventArgs (Xceed.Wpf.Toolkit), a control library that no
// registry serves: tells a Spin handler the direction.
using System;

namespace Xceed.Wpf.Toolkit
{
    public class SpinEventArgs : EventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; }
    }
}

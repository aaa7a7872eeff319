// Stand-in for Syncfusion's DockStateChangingEventArgs (Syncfusion.Windows.Tools.Controls, WPF
// docking), which no registry serves: the state a window leaves and the state it is about to take.
using System;

namespace Syncfusion.Windows.Tools.Controls
{
    public class DockStateChangingEventArgs : EventArgs
    {
        public DockStateChangingEventArgs(DockState oldState, DockState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public DockState OldState { get; }

        public DockState NewState { get; }

        public bool Handled { get; set; }
    }
}

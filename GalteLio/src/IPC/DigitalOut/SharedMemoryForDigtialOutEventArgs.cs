using System;

namespace GalteLio.IPC.DigitalOut
{
    /// <summary>
    /// Raised when another program instance changed the shared digital out setup.
    /// </summary>
    public class SharedMemoryForDigtialOutEventArgs : EventArgs
    {
        public SharedMemoryForDigtialOutEventArgs(EnSharedMemoryChangedActionForDigitalOut action, int changedVirtualVirtualDevice)
        {
            Action = action;
            ChangedVirtualVirtualDevice = changedVirtualVirtualDevice;
        }

        public EnSharedMemoryChangedActionForDigitalOut Action { get; }

        public int ChangedVirtualVirtualDevice { get; }
    }
}

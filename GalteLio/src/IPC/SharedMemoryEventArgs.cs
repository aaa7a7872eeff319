using System;

namespace GalteLio.IPC
{
    /// <summary>
    /// The shared memory of all program instances after one of them changed it; the entry of
    /// instance i is at index i.
    /// </summary>
    public class SharedMemoryEventArgs : EventArgs
    {
        public SharedMemoryEventArgs(SharedMemoryInfo[] sharedMemoryInfos, EnSharedMemoryChangedAction action, int changedInstanceIndex)
        {
            SharedMemoryInfos = sharedMemoryInfos;
            Action = action;
            ChangedInstanceIndex = changedInstanceIndex;
        }

        public SharedMemoryInfo[] SharedMemoryInfos { get; }

        public EnSharedMemoryChangedAction Action { get; }

        /// <summary>
        /// The instance that made the change, -1 when the memory is only read.
        /// </summary>
        public int ChangedInstanceIndex { get; }
    }
}

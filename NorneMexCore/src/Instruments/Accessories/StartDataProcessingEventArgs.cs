using System;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Handed to an instrument when its data processing starts; when an explorer replays a file,
    /// it tells the time window that is replayed.
    /// </summary>
    public class StartDataProcessingEventArgs : EventArgs
    {
        public bool FromExplorer { get; set; }

        public bool IsExplorerTimeWindowUsed { get; set; }

        public long ExplorerStartTime { get; set; }

        public long ExplorerStopTime { get; set; }
    }
}

using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Raised by the data acquisition when its status changes.
    /// </summary>
    public class DaqStatusChangedEventArgs : EventArgs
    {
        public DaqStatusChangedEventArgs(long timeStamp, EnDaqStatus status, bool suspendModeEnabled = false, long expectedDurationInSeconds = -1)
        {
            this.TimeStamp = timeStamp;
            this.Status = status;
            this.SuspendModeEnabled = suspendModeEnabled;
            this.ExpectedDurationInSeconds = expectedDurationInSeconds;
        }

        public long TimeStamp { get; }

        public EnDaqStatus Status { get; }

        public bool SuspendModeEnabled { get; }

        /// <summary>
        /// In suspend mode the duration of the phase that starts, else -1.
        /// </summary>
        public long ExpectedDurationInSeconds { get; }
    }
}

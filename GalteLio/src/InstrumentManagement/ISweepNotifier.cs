using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// A instrument which emits an event, when an active sweep has been completed.
    /// </summary>
    public interface ISweepNotifier
    {
        /// <summary>
        /// Raised when an active sweep has been completed.
        /// </summary>
        event Action<SweepNotificationEventArgs> EvtSweepNotification;
    }
}

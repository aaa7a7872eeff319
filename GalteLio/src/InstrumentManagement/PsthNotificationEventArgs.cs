using NorneMex.Core.Instruments.Accessories;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// arguments for psth notification event
    /// </summary>
    public class PsthNotificationEventArgs
    {
        /// <summary>
        /// the amount of completed trigger
        /// </summary>
        public int TriggerCount { get; private set; }

        /// <summary>
        /// the instrument who raised this notification
        /// </summary>
        public InstrumentIdentifier SourceInstrumentID { get; private set; }

        /// <summary>
        /// the number of trigger completed
        /// </summary>
        public int TriggerIndex { get; private set; }

        /// <summary>
        /// Argument order is count, source, index; swapping the two ints compiles silently, so
        /// callers must pass them in this order.
        /// </summary>
        public PsthNotificationEventArgs(int triggerCount, InstrumentIdentifier sourceInstrumentID, int triggerIndex)
        {
            this.TriggerCount = triggerCount;
            this.SourceInstrumentID = sourceInstrumentID;
            this.TriggerIndex = triggerIndex;
        }
    }
}

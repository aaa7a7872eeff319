using NorneMex.Core.Instruments.Accessories;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// arguments for sweep notification event
    /// </summary>
    public class SweepNotificationEventArgs
    {
        /// <summary>
        /// the amount of completed sweeps
        /// </summary>
        public int SweepCount { get; private set; }

        /// <summary>
        /// the instrument who raised this notification
        /// </summary>
        public InstrumentIdentifier SourceInstrumentID { get; private set; }

        /// <summary>
        /// the number of sweep completed
        /// </summary>
        public int TriggerIndex { get; private set; }

        public SweepNotificationEventArgs(int sweepCount, InstrumentIdentifier sourceInstrumentID, int triggerIndex)
        {
            this.SweepCount = sweepCount;
            this.SourceInstrumentID = sourceInstrumentID;
            this.TriggerIndex = triggerIndex;
        }
    }
}

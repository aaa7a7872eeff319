using NorneMex.Core.Instruments.Accessories;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// arguments for sweep notification counter
    /// </summary>
    public class SweepNotificationAddCounterEventArgs
    {
        public SweepNotificationAddCounterEventArgs(InstrumentIdentifier sourceInstrumentID, int numberOfTrigger)
        {
            this.SourceInstrumentID = sourceInstrumentID;
            this.NumberOfTrigger = numberOfTrigger;
        }

        /// <summary>
        /// the instrument who starts a new trigger
        /// </summary>
        public InstrumentIdentifier SourceInstrumentID { get; }

        /// <summary>
        /// the number of trigger
        /// </summary>
        public int NumberOfTrigger { get; }
    }
}

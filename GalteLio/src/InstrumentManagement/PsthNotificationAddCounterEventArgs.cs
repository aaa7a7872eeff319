using NorneMex.Core.Instruments.Accessories;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// arguments for psth notification counter
    /// </summary>
    public class PsthNotificationAddCounterEventArgs
    {
        /// <summary>
        /// Carries the instrument that started a new PSTH trigger and how many triggers it
        /// announces. Both values are fixed at construction and cannot change afterwards.
        /// </summary>
        public PsthNotificationAddCounterEventArgs(InstrumentIdentifier sourceInstrumentID, int numberOfTrigger)
        {
            SourceInstrumentID = sourceInstrumentID;
            NumberOfTrigger = numberOfTrigger;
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

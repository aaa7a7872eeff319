using NorneMex.Core.Instruments.Accessories;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Raised by an event generating instrument when it has generated events.
    /// </summary>
    public class GeneratedEventArgs
    {
        public GeneratedEventArgs(int numberOfEvents, InstrumentIdentifier sourceInstrumentID)
        {
            this.NumberOfEvents = numberOfEvents;
            this.SourceInstrumentID = sourceInstrumentID;
        }

        public int NumberOfEvents { get; }

        public InstrumentIdentifier SourceInstrumentID { get; }
    }
}

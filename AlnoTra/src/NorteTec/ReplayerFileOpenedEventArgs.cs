/*
 * Holds the instrument for a replayer file-opened event, set once in the constructor.
 */
using NorneMex.Core.Instruments.Contracts;

namespace AlnoTra.NorteTec
{
    public class ReplayerFileOpenedEventArgs
    {
        public IMultichannelSuiteInstrument Instrument { get; private set; }
        
        public ReplayerFileOpenedEventArgs(IMultichannelSuiteInstrument instrument)
        {
            Instrument = instrument;
        }
    }
}

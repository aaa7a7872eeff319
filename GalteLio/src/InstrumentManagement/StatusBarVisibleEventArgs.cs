/*
 * Event data saying whether an instrument's status bar LED is visible. The constructor takes the
 * identifier before the flag.
 */
using NorneMex.Core.Instruments.Accessories;

namespace GalteLio.InstrumentManagement
{
    public class StatusBarVisibleEventArgs
    {
        public bool LedVisible { get; private set; }
        public InstrumentIdentifier InstrumentID { get; private set; }

        public StatusBarVisibleEventArgs(InstrumentIdentifier id, bool visible)
        {
            this.LedVisible = visible;
            this.InstrumentID = id;
        }
    }
}

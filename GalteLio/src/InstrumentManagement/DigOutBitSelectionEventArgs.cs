using System;
using System.Collections.Generic;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Raised by a stimulator when the digital out bits its stimulators mark are chosen: the
    /// stimulus ID of each bit, -1 for a bit no stimulator uses.
    /// </summary>
    public class DigOutBitSelectionEventArgs : EventArgs
    {
        public DigOutBitSelectionEventArgs(Dictionary<int, int> digitalOutBitToStimulusID)
        {
            this.DigitalOutBitToStimulusID = digitalOutBitToStimulusID;
        }

        public Dictionary<int, int> DigitalOutBitToStimulusID { get; }
    }
}

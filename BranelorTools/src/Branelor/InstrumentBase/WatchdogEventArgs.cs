using System;

namespace Branelor.InstrumentBase
{
    /// <summary>
    /// Report of an instrument's watchdog, passed on by the tools that own the instrument.
    /// </summary>
    public class WatchdogEventArgs : EventArgs
    {
    }
}

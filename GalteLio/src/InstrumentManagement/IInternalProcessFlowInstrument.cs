namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// An instrument that runs processes of its own besides the data flow, which must be stopped
    /// before the data acquisition stops.
    /// </summary>
    public interface IInternalProcessFlowInstrument
    {
        /// <summary>
        /// True while a process runs; processName names it.
        /// </summary>
        bool IsInternalProcessRunning(out string processName);

        void StopInternalProcesses();
    }
}

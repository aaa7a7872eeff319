namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// available sources for an experiment timer
    /// </summary>
    public enum EnExperimentTimer
    {
        /// <summary>
        /// no timer at all, can be used as a counter.
        /// </summary>
        Manual,

        /// <summary>
        /// counting sweeps or epochs.
        /// </summary>
        DataSource,

        /// <summary>
        /// real time timer, based upon system clock.
        /// </summary>
        DedicatedTimer,

        /// <summary>
        /// sweep based, but with wait time between sweeps.
        /// </summary>
        Combined
    }
}

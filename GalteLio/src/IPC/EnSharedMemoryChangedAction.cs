namespace GalteLio.IPC
{
    /// <summary>
    /// Reason a shared-memory update was signalled to other instances.
    /// </summary>
    public enum EnSharedMemoryChangedAction
    {
        /// <summary>
        /// This can actually happen since there is also an update because of layout change etc.
        /// </summary>
        NoActionRequired,

        /// <summary>
        /// can directly retrieved by StreamNo -1.
        /// </summary>
        DeviceAdd,

        /// <summary>
        /// can directly retrieved by StreamNo -1.
        /// </summary>
        DeviceRemove,

        /// <summary>
        /// can directly retrieved by StreamNo -1.
        /// </summary>
        SampleRateChange,

        /// <summary>
        /// can directly retrieved by StreamNo -1.
        /// </summary>
        DataAcquisitionRunningChange,

        /// <summary>
        /// can directly retrieved by StreamNo -1.
        /// </summary>
        W2100HeadstageSelectedChange,

        /// <summary>
        /// can directly retrieved by StreamNo -1.
        /// </summary>
        W2100AudioSettingsChange,
    }
}

namespace AlnoTra.SysaLio.W2100VideoSync
{
    /// <summary>
    /// This interface allows the 2100VideoSync accessory to communicate with the dialog window.
    /// </summary>
    public interface IRemoteSyncDialog
    {
        /// <summary>
        /// Calls for the log message update.
        /// </summary>
        void UpdateLog();
    }
}

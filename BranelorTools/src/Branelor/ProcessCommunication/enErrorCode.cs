namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// What went wrong on a connection.
    /// </summary>
    public enum enErrorCode
    {
        /// <summary>The other side went away.</summary>
        BrokenPipe,

        /// <summary>The other side did not answer in time.</summary>
        Timeout,

        /// <summary>The connection was closed on purpose.</summary>
        Closed,
    }
}

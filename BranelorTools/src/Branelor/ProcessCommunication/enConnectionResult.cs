namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// The outcome of a client's attempt to connect to its server.
    /// </summary>
    public enum enConnectionResult
    {
        Connected,
        Cancel,
        Error,
    }
}

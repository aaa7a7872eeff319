namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// The state of the connection between a client and its server.
    /// </summary>
    public enum enState
    {
        Connected,
        Disconnected,
    }
}

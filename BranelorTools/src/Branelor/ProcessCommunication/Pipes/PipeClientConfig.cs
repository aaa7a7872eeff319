namespace Branelor.ProcessCommunication.Pipes
{
    /// <summary>
    /// How a pipe client presents itself and which pipes it reads and writes.
    /// </summary>
    public class PipeClientConfig
    {
        public PipeClientConfig(string clientName, string incomingPipeName, string outgoingPipeName)
        {
            ClientName = clientName;
            IncomingPipeName = incomingPipeName;
            OutgoingPipeName = outgoingPipeName;
        }

        /// <summary>
        /// Sent to the server as the first line after connecting.
        /// </summary>
        public string ClientName { get; }

        public string IncomingPipeName { get; }

        public string OutgoingPipeName { get; }

        /// <summary>
        /// How long connecting may take, in milliseconds.
        /// </summary>
        public int ConnectTimeout { get; set; } = 3000;
    }
}

using System;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// One end of a connection between two programs, possibly on different machines.
    /// </summary>
    public interface IClientServer : IDisposable
    {
        event EventHandler<ErrorEventArgs> EvtError;

        event EventHandler<StateEventArgs> EvtState;

        bool IsConnected { get; }

        /// <summary>
        /// The host of the other side while connected.
        /// </summary>
        string ConnectedHostname { get; }

        Task<enConnectionResult> Start(string hostname);

        /// <summary>
        /// Ends the connection; with notifyOtherSide the other side is told first.
        /// </summary>
        void Close(bool notifyOtherSide);
    }
}

/*
 * Connects to a server over two named pipes on a background task: it writes lines on one and reads
 * lines on the other. Once both pipes connect, the client sends its name as the first line. A
 * reader task then hands each received line to the message handler. One lock guards the streams,
 * the writer and the hostname, so sending, the connection state and disconnecting never see a
 * half-set connection. Close and the reader both end the connection through Disconnect, and only
 * the caller that actually ends it raises Disconnected.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication.Pipes
{
    /// <summary>
    /// The client end of a connection over two named pipes, one per direction, carrying lines of
    /// text. The lines read are handed to the message handler.
    /// </summary>
    public class PipeClient : IClientServer
    {
        private readonly MessageHandlerBase handler;
        private readonly PipeClientConfig config;
        private readonly object sync = new object();
        private NamedPipeClientStream incoming;
        private NamedPipeClientStream outgoing;
        private StreamWriter writer;

        public PipeClient(MessageHandlerBase handler, PipeClientConfig config)
        {
            this.handler = handler;
            this.config = config;
            // The handler sends through this client, and until a connection exists those sends
            // return false.
            handler.Sender = Send;
        }

        public event EventHandler<ErrorEventArgs> EvtError;

        public event EventHandler<StateEventArgs> EvtState;

        public bool IsConnected
        {
            get
            {
                lock (sync)
                {
                    // incoming needs no null check: it is set and cleared together with outgoing
                    // under the same lock.
                    return outgoing != null && outgoing.IsConnected && incoming.IsConnected;
                }
            }
        }

        public string ConnectedHostname { get; private set; }

        public Task<enConnectionResult> Start(string hostname)
        {
            return Task.Run(() =>
            {
                // Drops any earlier connection first, without raising Disconnected for it.
                Disconnect();
                // "." names the local machine for a pipe client.
                string server = string.Equals(hostname, "Localhost", StringComparison.OrdinalIgnoreCase) ? "." : hostname;
                var newOutgoing = new NamedPipeClientStream(server, config.OutgoingPipeName, PipeDirection.Out);
                var newIncoming = new NamedPipeClientStream(server, config.IncomingPipeName, PipeDirection.In);
                try
                {
                    // The outgoing pipe connects first. Each connect may wait up to ConnectTimeout
                    // milliseconds, so the whole attempt can take twice that.
                    newOutgoing.Connect(config.ConnectTimeout);
                    newIncoming.Connect(config.ConnectTimeout);
                }
                catch (Exception e) when (e is TimeoutException || e is IOException || e is UnauthorizedAccessException)
                {
                    newOutgoing.Dispose();
                    newIncoming.Dispose();
                    return enConnectionResult.Error;
                }
                catch (ObjectDisposedException)
                {
                    // A stream disposed while connecting counts as a cancelled attempt, not an
                    // error.
                    return enConnectionResult.Cancel;
                }

                // Published under the lock so that Send and IsConnected see either the whole new
                // connection or none of it.
                lock (sync)
                {
                    outgoing = newOutgoing;
                    incoming = newIncoming;
                    // AutoFlush pushes every line into the pipe as soon as it is written.
                    writer = new StreamWriter(outgoing) { AutoFlush = true };
                    ConnectedHostname = hostname;
                }

                Send(config.ClientName);
                // The reader keeps its own stream reference so that it can later tell whether its
                // connection is still the current one.
                Task.Run(() => Read(newIncoming));
                EvtState?.Invoke(this, new StateEventArgs(enState.Connected));
                return enConnectionResult.Connected;
            });
        }

        public void Close(bool notifyOtherSide)
        {
            if (notifyOtherSide)
            {
                // The other side learns of the close before the pipes go away. If there is no
                // connection, this send just returns false.
                Send("Close");
            }

            if (Disconnect())
            {
                EvtState?.Invoke(this, new StateEventArgs(enState.Disconnected));
            }
        }

        public void Dispose()
        {
            Disconnect();
        }

        private bool Send(string message)
        {
            // The lock keeps lines from interleaving and keeps a write from racing Disconnect's
            // dispose.
            lock (sync)
            {
                if (writer == null)
                {
                    return false;
                }

                try
                {
                    writer.WriteLine(message);
                    return true;
                }
                catch (IOException)
                {
                    // The reading side notices the lost connection and reports it.
                    return false;
                }
            }
        }

        private void Read(NamedPipeClientStream stream)
        {
            try
            {
                var reader = new StreamReader(stream);
                string line;
                // ReadLine returns null once the other side closes its end.
                while ((line = reader.ReadLine()) != null)
                {
                    handler.HandleMessage(line);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }

            bool lost;
            lock (sync)
            {
                // A connection that was closed here is no longer the current one.
                lost = ReferenceEquals(incoming, stream) && Disconnect();
            }

            // Not lost means this side already ended or replaced the connection, so only Closed is
            // reported and the state event is left to Close.
            if (!lost)
            {
                EvtError?.Invoke(this, new ErrorEventArgs(enErrorCode.Closed, "The connection was closed"));
            }
            else
            {
                EvtError?.Invoke(this, new ErrorEventArgs(enErrorCode.BrokenPipe, "The connection was lost"));
                EvtState?.Invoke(this, new StateEventArgs(enState.Disconnected));
            }
        }

        /// <summary>
        /// True when there was a connection to end.
        /// </summary>
        private bool Disconnect()
        {
            lock (sync)
            {
                if (outgoing == null)
                {
                    return false;
                }

                // With the writer cleared first, any later Send returns false instead of writing
                // to a disposed stream.
                writer = null;
                outgoing.Dispose();
                incoming.Dispose();
                outgoing = null;
                incoming = null;
                ConnectedHostname = null;
                return true;
            }
        }
    }
}

using System;

namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// Handles the text messages a connection receives and sends messages over it. The connection
    /// hands itself in when the handler is given to it.
    /// </summary>
    public abstract class MessageHandlerBase
    {
        internal Func<string, bool> Sender { get; set; }

        public abstract void HandleMessage(string message);

        /// <summary>
        /// False when there is no connection or the message could not be sent.
        /// </summary>
        protected bool Send(string message)
        {
            return Sender?.Invoke(message) ?? false;
        }
    }
}

/*
 * Event data that carries the new connection state of a client.
 */
using System;

namespace Branelor.ProcessCommunication
{
    public class StateEventArgs : EventArgs
    {
        public StateEventArgs(enState state)
        {
            State = state;
        }

        public enState State { get; }
    }
}

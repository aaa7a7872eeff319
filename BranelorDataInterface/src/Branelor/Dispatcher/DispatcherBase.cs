using System;

namespace Branelor.Dispatcher
{
    /// <summary>
    /// Reports the state of a dispatcher that hands recorded data on.
    /// </summary>
    public abstract class DispatcherBase
    {
        public enum enState
        {
            /// <summary>
            /// The dispatcher has reached the end of its data and stopped.
            /// </summary>
            EnStop
        }

        public class StateEventArgs : EventArgs
        {
            public StateEventArgs(enState state)
            {
                State = state;
            }

            public enState State { get; }
        }

        public event EventHandler<StateEventArgs> EvtState;

        protected void OnEvtState(enState state)
        {
            EvtState?.Invoke(this, new StateEventArgs(state));
        }
    }
}

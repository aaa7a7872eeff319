using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.InstrumentBase
{
    /// <summary>
    /// Base of a tool's worker: it is handed raw data packets through DoWork. Start initializes
    /// it, Break stops it; both report the change through EvtState.
    /// </summary>
    public abstract class Instrument<T> where T : struct
    {
        protected Instrument(int id, string name, bool asynchron)
        {
            ID = id;
            Name = name;
        }

        public int ID { get; }

        public string Name { get; }

        /// <summary>
        /// Takes the tool's queue limit; the worker is handed its packets directly and keeps no queue.
        /// </summary>
        public void SetDataQueueLimit(bool enable, long maxItems)
        {
        }

        /// <summary>
        /// Sets the start values; called by Start.
        /// </summary>
        public virtual void Initialize()
        {
        }

        public abstract void DoWork(Dictionary<int, RawDataPacket<T>> packet);

        public void Start()
        {
            Initialize();
            EvtState?.Invoke(this, new StateEventArgs(true));
        }

        public void Break()
        {
            EvtState?.Invoke(this, new StateEventArgs(false));
        }

        public event Action<WatchdogEventArgs> EvtWatchdog;

        public event EventHandler<StateEventArgs> EvtState;

        public class StateEventArgs : EventArgs
        {
            public StateEventArgs(bool running)
            {
                Running = running;
            }

            public bool Running { get; }
        }
    }
}

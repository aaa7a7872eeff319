using System;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Turns the trigger events of a triggered instrument into the working intervals in which it
    /// processes its data. Triggers may arrive out of order; they are kept sorted by time. An
    /// interval is handed out once the data up to its end has arrived, that is once the minimal
    /// progress of the instrument's streams has reached it. All times are in microseconds.
    /// </summary>
    public abstract class TriggerIntervalHandler
    {
        protected readonly object syncLock = new object();

        /// <summary>
        /// The triggers not yet used, sorted by time.
        /// </summary>
        protected readonly List<Tuple<long, Guid?>> triggers = new List<Tuple<long, Guid?>>();

        /// <summary>
        /// How long before a trigger its interval begins; data younger than that must be kept.
        /// </summary>
        public long PreTrigger { get; protected set; }

        /// <summary>
        /// Prepares the handler for a new run: all triggers and any open interval are dropped.
        /// </summary>
        public virtual void Init()
        {
            Reset();
        }

        /// <summary>
        /// Drops the triggers not yet used.
        /// </summary>
        public void Reset()
        {
            lock (syncLock)
            {
                triggers.Clear();
            }
        }

        /// <summary>
        /// Drops the trigger events not yet used, as Reset does.
        /// </summary>
        public void ClearEvents()
        {
            Reset();
        }

        public void AddTriggerEvent(long timestamp, Guid? guidFromEventInfo)
        {
            lock (syncLock)
            {
                int index = triggers.FindLastIndex(t => t.Item1 <= timestamp) + 1;
                triggers.Insert(index, Tuple.Create(timestamp, guidFromEventInfo));
            }
        }

        /// <summary>
        /// Takes the earliest trigger that is not later than <paramref name="minimalProgress"/>;
        /// null if there is none.
        /// </summary>
        public WorkingInterval FindTrigger(long minimalProgress)
        {
            lock (syncLock)
            {
                if (triggers.Count == 0 || triggers[0].Item1 > minimalProgress)
                {
                    return null;
                }

                Tuple<long, Guid?> trigger = TakeFirstTrigger();
                return new WorkingInterval
                {
                    CurrentStart = trigger.Item1,
                    CurrentStop = trigger.Item1,
                    TriggerStart = trigger.Item1,
                    GuidFromEventInfo = trigger.Item2,
                };
            }
        }

        /// <summary>
        /// Takes the intervals, or parts of intervals, whose data is complete up to
        /// <paramref name="minimalProgress"/>, in time order.
        /// </summary>
        public List<WorkingInterval> GetIntervalsUpTo(long minimalProgress)
        {
            lock (syncLock)
            {
                var intervals = new List<WorkingInterval>();
                CollectIntervals(minimalProgress, intervals);
                return intervals;
            }
        }

        /// <summary>
        /// Adds the intervals complete up to <paramref name="minimalProgress"/>; called under the lock.
        /// </summary>
        protected abstract void CollectIntervals(long minimalProgress, List<WorkingInterval> intervals);

        protected bool HasTriggerUpTo(long timestamp)
        {
            return triggers.Count > 0 && triggers[0].Item1 <= timestamp;
        }

        protected Tuple<long, Guid?> TakeFirstTrigger()
        {
            Tuple<long, Guid?> trigger = triggers[0];
            triggers.RemoveAt(0);
            return trigger;
        }
    }
}

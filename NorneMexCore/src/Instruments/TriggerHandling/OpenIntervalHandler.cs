using System;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Base of the handlers whose intervals run from one trigger to a later one and may stay open
    /// for long: an open interval is handed out in parts up to the current progress. The first part
    /// carries the starting trigger, the last part the stopping one; parts between carry neither.
    /// </summary>
    public abstract class OpenIntervalHandler : TriggerIntervalHandler
    {
        private Tuple<long, Guid?> openStart;
        private long handedOutUpTo;
        private bool startReported;

        /// <summary>
        /// Whether the trigger that ends an interval also starts the next one.
        /// </summary>
        protected abstract bool StopTriggerStartsNextInterval { get; }

        public override void Init()
        {
            base.Init();
            lock (syncLock)
            {
                openStart = null;
            }
        }

        protected override void CollectIntervals(long minimalProgress, List<WorkingInterval> intervals)
        {
            while (true)
            {
                if (openStart == null)
                {
                    if (!HasTriggerUpTo(minimalProgress))
                    {
                        return;
                    }

                    openStart = TakeFirstTrigger();
                    handedOutUpTo = openStart.Item1;
                    startReported = false;
                    continue;
                }

                var interval = new WorkingInterval
                {
                    CurrentStart = handedOutUpTo,
                    TriggerStart = startReported ? -1 : openStart.Item1,
                    GuidFromEventInfo = openStart.Item2,
                };

                if (HasTriggerUpTo(minimalProgress))
                {
                    long stop = StopTriggerStartsNextInterval ? triggers[0].Item1 : TakeFirstTrigger().Item1;
                    interval.CurrentStop = stop;
                    interval.TriggerStop = stop;
                    intervals.Add(interval);
                    openStart = null;
                    continue;
                }

                if (minimalProgress > handedOutUpTo || !startReported)
                {
                    interval.CurrentStop = Math.Max(minimalProgress, handedOutUpTo);
                    intervals.Add(interval);
                    handedOutUpTo = interval.CurrentStop;
                    startReported = true;
                }

                return;
            }
        }
    }
}

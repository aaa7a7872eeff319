using System;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    /// <summary>
    /// Each trigger gives one interval, the window from the pre-trigger time before it to the
    /// post-trigger time after it. Windows of close triggers overlap.
    /// </summary>
    public class SweepTriggerIntervalHandler : TriggerIntervalHandler
    {
        private readonly long postTrigger;

        /// <param name="postTriggerTimeMilliSec">The length of the window after the trigger, in milliseconds.</param>
        /// <param name="preTriggerTimeMilliSec">The length of the window before the trigger, in milliseconds.</param>
        public SweepTriggerIntervalHandler(long postTriggerTimeMilliSec, long preTriggerTimeMilliSec)
        {
            postTrigger = postTriggerTimeMilliSec * 1000;
            PreTrigger = preTriggerTimeMilliSec * 1000;
        }

        protected override void CollectIntervals(long minimalProgress, List<WorkingInterval> intervals)
        {
            while (HasTriggerUpTo(minimalProgress - postTrigger))
            {
                Tuple<long, Guid?> trigger = TakeFirstTrigger();
                intervals.Add(new WorkingInterval
                {
                    CurrentStart = trigger.Item1 - PreTrigger,
                    CurrentStop = trigger.Item1 + postTrigger,
                    TriggerStart = trigger.Item1,
                    TriggerStop = trigger.Item1 + postTrigger,
                    GuidFromEventInfo = trigger.Item2,
                });
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;

namespace CommonInstruments.CommonPSTH
{
    /// <summary>
    /// The peri-stimulus time histogram of one electrode: the spikes from PreTrigger ms before to
    /// PostTrigger ms after each trigger, counted in bins of BinWidth µs, bin 0 beginning
    /// PreTrigger ms before the trigger.
    /// </summary>
    public class PsthHistogram
    {
        private readonly long preTriggerInMicroSeconds;
        private readonly long binWidthInMicroSeconds;

        public PsthHistogram(long preTriggerInMilliSeconds, long postTriggerInMilliSeconds, long binWidthInMicroSeconds)
        {
            preTriggerInMicroSeconds = preTriggerInMilliSeconds * 1000;
            this.binWidthInMicroSeconds = binWidthInMicroSeconds;
            Counts = new long[(preTriggerInMilliSeconds + postTriggerInMilliSeconds) * 1000 / binWidthInMicroSeconds];
        }

        public long[] Counts { get; }

        /// <summary>
        /// Counts the spikes in the window of the trigger at <paramref name="triggerTime"/> and
        /// returns their times relative to it; all times in µs.
        /// </summary>
        public List<long> AddTrigger(long triggerTime, IEnumerable<long> spikeTimes)
        {
            var relative = new List<long>();
            foreach (long t in spikeTimes.Select(s => s - triggerTime))
            {
                long offset = t + preTriggerInMicroSeconds;
                if (offset < 0)
                {
                    continue;
                }

                long bin = offset / binWidthInMicroSeconds;
                if (bin < Counts.Length)
                {
                    Counts[bin]++;
                    relative.Add(t);
                }
            }

            return relative;
        }
    }
}

using System.Collections.Generic;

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
        /// Counts the spikes around a trigger; <paramref name="relativeSpikeTimes"/> are in µs
        /// relative to the trigger, spikes outside the window are left out.
        /// </summary>
        public void AddTrigger(IEnumerable<long> relativeSpikeTimes)
        {
            foreach (long t in relativeSpikeTimes)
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
                }
            }
        }
    }
}

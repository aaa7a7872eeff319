using System;
using System.Collections.Generic;

namespace Branelor.NeuroTools
{
    /// <summary>
    /// Detects the bursts of one spike train by the maximum interval method: a burst begins with two
    /// spikes at most MaxIntervalStart apart and goes on while the spikes are at most MaxIntervalEnd
    /// apart; it counts if it has MinSpikeCount spikes and lasts MinDuration, and a burst that begins
    /// less than MinIntervalBetween after the previous one ended is joined to it. Times are in µs and
    /// must come in ascending order.
    /// </summary>
    public class BurstDetectorAlgorithm
    {
        public class BurstEventArgs : EventArgs
        {
            public BurstEventArgs(Burst burst)
            {
                Burst = burst;
            }

            public Burst Burst { get; }
        }

        private readonly int id;

        /// <summary>Spikes of the burst now forming.</summary>
        private readonly List<long> current = new List<long>();

        /// <summary>A finished burst that a following one may still join.</summary>
        private Burst pending;

        /// <summary>Spikes since the end of the pending burst.</summary>
        private int spikesAfterPending;

        /// <summary>The last spike that belongs to no burst yet, or long.MinValue.</summary>
        private long lastSpike = long.MinValue;

        public BurstDetectorAlgorithm(int id)
        {
            this.id = id;
        }

        public long MaxIntervalStart { get; set; }

        public long MaxIntervalEnd { get; set; }

        public long MinIntervalBetween { get; set; }

        public long MinDuration { get; set; }

        public int MinSpikeCount { get; set; }

        /// <summary>Raised when a burst is found.</summary>
        public event EventHandler<BurstEventArgs> EvtBurstStart;

        /// <summary>Raised when a found burst grows by a joined one.</summary>
        public event EventHandler<BurstEventArgs> EvtBurstUpdate;

        /// <summary>Raised when a burst is final.</summary>
        public event EventHandler<BurstEventArgs> EvtBurstEnd;

        public void Reset()
        {
            current.Clear();
            pending = null;
            spikesAfterPending = 0;
            lastSpike = long.MinValue;
        }

        public void AddTimestamps(List<long> timestamps)
        {
            foreach (long t in timestamps)
            {
                SetCurrentTimestamp(t);
                if (current.Count > 0)
                {
                    current.Add(t);
                }
                else if (lastSpike != long.MinValue && t - lastSpike <= MaxIntervalStart)
                {
                    current.Add(lastSpike);
                    current.Add(t);
                    spikesAfterPending--;
                }
                else
                {
                    spikesAfterPending++;
                }

                lastSpike = t;
            }
        }

        /// <summary>
        /// Lets the time pass on to <paramref name="timeStamp"/>: a burst whose next spike can no
        /// longer come in time ends, and a burst that nothing can join any more is final.
        /// </summary>
        public void SetCurrentTimestamp(long timeStamp)
        {
            if (current.Count > 0 && timeStamp - current[current.Count - 1] > MaxIntervalEnd)
            {
                FinishCurrent();
            }

            if (pending != null)
            {
                // The earliest time a following burst can still begin: the first spike of the burst
                // forming, or a spike that may yet start one.
                long earliestStart = current.Count > 0 ? current[0]
                    : lastSpike != long.MinValue && timeStamp - lastSpike <= MaxIntervalStart ? lastSpike : timeStamp;
                if (earliestStart - (pending.Timestamp + pending.Duration) >= MinIntervalBetween)
                {
                    EmitPending();
                }
            }
        }

        /// <summary>
        /// Ends the forming burst and makes every burst final.
        /// </summary>
        public void Flush()
        {
            if (current.Count > 0)
            {
                FinishCurrent();
            }

            if (pending != null)
            {
                EmitPending();
            }
        }

        private void FinishCurrent()
        {
            long start = current[0];
            long end = current[current.Count - 1];
            int count = current.Count;
            current.Clear();
            if (count < MinSpikeCount || end - start < MinDuration)
            {
                spikesAfterPending += count;
                return;
            }

            if (pending != null && start - (pending.Timestamp + pending.Duration) < MinIntervalBetween)
            {
                pending = new Burst(id, pending.Timestamp, end - pending.Timestamp, pending.SpikeCount + spikesAfterPending + count);
                spikesAfterPending = 0;
                lastSpike = long.MinValue;
                EvtBurstUpdate?.Invoke(this, new BurstEventArgs(pending));
                return;
            }

            if (pending != null)
            {
                EmitPending();
            }

            pending = new Burst(id, start, end - start, count);
            spikesAfterPending = 0;
            lastSpike = long.MinValue;
            EvtBurstStart?.Invoke(this, new BurstEventArgs(pending));
        }

        private void EmitPending()
        {
            var burst = pending;
            pending = null;
            spikesAfterPending = 0;
            EvtBurstEnd?.Invoke(this, new BurstEventArgs(burst));
        }
    }
}

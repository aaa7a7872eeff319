/*
 * Wraps a BurstDetectorAlgorithm built for one ID. It forwards that algorithm's five burst
 * settings and re-raises its start, update and end events with this detector as sender. Spike
 * timestamps enter through AddTimestamps, which counts them and passes their raw values on, under
 * the same lock used by the setters, SetCurrentTimestamp and Reset. Each burst-end event adds to
 * running totals, from which the calculated properties derive means and percentages. Reset clears
 * both the algorithm and these totals.
 */
using System;
using System.Linq;
using Branelor.DataStream;
using Branelor.NeuroTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    public class BurstDetector
    {
        private readonly BurstDetectorAlgorithm algorithm;
        /// <summary>
        /// Guards writes to the algorithm's settings and the calls that feed or reset it; the
        /// getters read without taking it.
        /// </summary>
        private readonly object settingsLock = new object();

        public int ID { get; }

        #region Settings access

        public long MaxIntervalStart
        {
            get => algorithm.MaxIntervalStart;
            set
            {
                lock (settingsLock)
                {
                    algorithm.MaxIntervalStart = value;
                }
            }
        }

        public long MaxIntervalEnd
        {
            get => algorithm.MaxIntervalEnd;
            set
            {
                lock (settingsLock)
                {
                    algorithm.MaxIntervalEnd = value;
                }
            }
        }

        public long MinIntervalBetween
        {
            get => algorithm.MinIntervalBetween;
            set
            {
                lock (settingsLock)
                {
                    algorithm.MinIntervalBetween = value;
                }
            }
        }

        public long MinDuration
        {
            get => algorithm.MinDuration;
            set
            {
                lock (settingsLock)
                {
                    algorithm.MinDuration = value;
                }
            }
        }

        public int MinSpikeCount
        {
            get => algorithm.MinSpikeCount;
            set
            {
                lock (settingsLock)
                {
                    algorithm.MinSpikeCount = value;
                }
            }
        }

        #endregion

        public long NumberOfSpikes { get; private set; }

        private long numberOfSpikesInBursts;

        public long NumberOfBursts { get; private set; }

        private long sumOfBurstDurations;
        /// <summary>
        /// long.MinValue marks that no burst has ended yet, so the first burst contributes no
        /// inter-burst interval.
        /// </summary>
        private long endTimeOfLastBurst = long.MinValue;

        private long sumOfInterBurstIntervals;
        /// <summary>
        /// Sum of SpikeFrequency over all ended bursts, averaged over NumberOfBursts in
        /// MeanSpikeRate.
        /// </summary>
        private double spikeRate;

        #region Calculated values

        /// <summary>
        /// The double cast makes the division floating point, so with no spikes this yields NaN
        /// instead of throwing.
        /// </summary>
        public double PercentageSpikesInBursts => 100 * numberOfSpikesInBursts / (double)NumberOfSpikes;

        /// <summary>
        /// Like the other means here, zero bursts gives NaN rather than an exception.
        /// </summary>
        public double MeanBurstDuration => sumOfBurstDurations / (double)NumberOfBursts;

        public double MeanSpikesInBursts => numberOfSpikesInBursts / (double)NumberOfBursts;

        public double MeanSpikeRate => spikeRate / NumberOfBursts;

        /// <summary>
        /// n bursts have n-1 gaps between them, so the sum is divided by NumberOfBursts-1; fewer
        /// than two bursts have no gap and give NaN.
        /// </summary>
        public double MeanInterBurstInterval => (NumberOfBursts == 0 || NumberOfBursts == 1) ? double.NaN : sumOfInterBurstIntervals / (double)(NumberOfBursts - 1);

        #endregion

        #region Events

        public event EventHandler<BurstDetectorAlgorithm.BurstEventArgs> EvtBurstStart;
        public event EventHandler<BurstDetectorAlgorithm.BurstEventArgs> EvtBurstUpdate;
        /// <summary>
        /// Carries the burst plus the gap from the previous burst's end to this burst's start, or
        /// long.MinValue for the first burst since creation or Reset.
        /// </summary>
        public event EventHandler<(BurstDetectorAlgorithm.BurstEventArgs, long)> EvtBurstEnd;

        #endregion

        public BurstDetector(int id)
        {
            ID = id;

            // Subscribed once here; the handlers below keep the totals current for the detector's
            // lifetime.
            algorithm = new BurstDetectorAlgorithm(id);
            algorithm.EvtBurstStart += OnBurstStart;
            algorithm.EvtBurstUpdate += OnBurstUpdate;
            algorithm.EvtBurstEnd += OnBurstEnd;
        }

        public void Reset()
        {
            lock (settingsLock)
            {
                algorithm.Reset();

                NumberOfSpikes = 0;
                numberOfSpikesInBursts = 0;
                NumberOfBursts = 0;
                sumOfBurstDurations = 0;
                endTimeOfLastBurst = long.MinValue;
                sumOfInterBurstIntervals = 0;
                spikeRate = 0.0;
            }
        }

        public void Flush()
        {
            algorithm.Flush();
        }

        public void SetCurrentTimestamp(long timeStamp)
        {
            lock (settingsLock)
            {
                algorithm.SetCurrentTimestamp(timeStamp);
            }
        }

        public void AddTimestamps(TimeStamp[] timeStamps)
        {
            lock (settingsLock)
            {
                // Every incoming spike is counted here, before the algorithm decides which ones
                // belong to bursts.
                NumberOfSpikes += timeStamps.Length;
                var timestampList = timeStamps.Select(e => e.Timestamp).ToList();
                algorithm.AddTimestamps(timestampList);
            }
        }

        private void OnBurstEnd(object sender, BurstDetectorAlgorithm.BurstEventArgs args)
        {
            var burst = args.Burst;
            long interBurstIntervall;
            // Example: a previous burst at 1000 with Duration 200 ended at 1200, so a burst
            // starting at 1500 gives an interval of 300.
            if (endTimeOfLastBurst != long.MinValue)
            {
                interBurstIntervall = burst.Timestamp - endTimeOfLastBurst;
            }
            else
            {
                interBurstIntervall = long.MinValue;
            }

            // Raised before the totals below change, so handlers reading the statistics see them
            // without this burst.
            EvtBurstEnd?.Invoke(this, (args, interBurstIntervall));

            numberOfSpikesInBursts += burst.SpikeCount;

            NumberOfBursts++;
            sumOfBurstDurations += burst.Duration;
            // Skipped for the first burst so the sentinel never enters the sum.
            if (endTimeOfLastBurst != long.MinValue)
            {
                sumOfInterBurstIntervals += interBurstIntervall;
            }

            endTimeOfLastBurst = burst.Timestamp + burst.Duration;
            spikeRate += args.Burst.SpikeFrequency;
        }

        private void OnBurstStart(object sender, BurstDetectorAlgorithm.BurstEventArgs args)
        {
            EvtBurstStart?.Invoke(this, args);
        }

        private void OnBurstUpdate(object sender, BurstDetectorAlgorithm.BurstEventArgs args)
        {
            EvtBurstUpdate?.Invoke(this, args);
        }
    }
}

/*
 * Detects network-wide bursts by driving a NetworkBurstDetectorAlgorithm and keeps running
 * statistics over the bursts it reports. Callers buffer per-channel bursts with CollectBurst and
 * hand them over in AnalyzeCollectedBursts. They feed spikes through AddTimeStamps and advance
 * time with SetCurrentTimestamp, which also trims the spike-count cache. When the algorithm asks
 * for spike counts, the current helper answers; each detected burst is re-raised with its
 * inter-burst interval and added to the totals behind the Mean and Percentage properties.
 */
namespace CommonInstruments.CommonBurstAnalyzer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using Branelor.DataStream;
    using Branelor.NeuroTools;

    public class NetworkBurstDetector
    {
        private readonly NetworkBurstDetectorAlgorithm algorithm;

        private readonly object settingsLock = new object();

        private long numberOfSpikesInBursts;

        private long burstDuration;

        private long sumOfInterBurstIntervals;

        private long currentCacheDuration;

        private double spikeRate;

        private BaseSpikeCountHelper spikeCountHelper;

        private int numberOfChannels;

        /// <summary>
        /// long.MinValue means no burst has been seen yet; while it holds, the next burst gets no
        /// inter-burst interval.
        /// </summary>
        private long endTimeOfLastBurst = long.MinValue;

        public int ID { get; }

        public int MinChannelsActive
        {
            get => this.algorithm.MinChannelsActive;

            set
            {
                lock (this.settingsLock)
                {
                    this.algorithm.MinChannelsActive = value;
                }
            }
        }

        public int MinSimultaneousChannels
        {
            get => this.algorithm.MinSimultaneousChannels;

            set
            {
                lock (this.settingsLock)
                {
                    this.algorithm.MinSimultaneousChannels = value;
                }
            }
        }

        public NetworkBurstDetectorAlgorithm.enSpikeCountMode SpikeCountMode
        {
            get => this.algorithm.SpikeCountMode;

            // Switching mode replaces the spike-count helper and drops any counts the old one
            // cached. Any mode other than the two handled keeps the current helper.
            set
            {
                lock (this.settingsLock)
                {
                    this.algorithm.SpikeCountMode = value;
                    if (value == NetworkBurstDetectorAlgorithm.enSpikeCountMode.TotalSpikeCount)
                    {
                        this.spikeCountHelper = new TotalSpikeCountHelper();
                    }

                    if (value == NetworkBurstDetectorAlgorithm.enSpikeCountMode.BurstSpikeCount)
                    {
                        this.spikeCountHelper = new BurstSpikeCountCacheHelper();
                    }
                }
            }
        }

        public long MaxSpikeBurstDecisionDelay
        {
            get => this.algorithm.MaxSpikeBurstDecisionDelay;

            set
            {
                lock (this.settingsLock)
                {
                    this.algorithm.MaxSpikeBurstDecisionDelay = value;
                }
            }
        }

        public long NumberOfSpikes { get; private set; }

        public long NumberOfBursts { get; private set; }

        /// <summary>
        /// E.g. 30 of 120 spikes in bursts gives 25. While NumberOfSpikes is zero, the double
        /// division returns NaN or infinity rather than throwing.
        /// </summary>
        public double PercentageSpikesInBursts => 100d * this.numberOfSpikesInBursts / this.NumberOfSpikes;

        /// <summary>
        /// These means divide running sums by NumberOfBursts, and the sums are zero before the
        /// first burst, so the result is NaN then.
        /// </summary>
        public double MeanBurstDuration => (double)this.burstDuration / this.NumberOfBursts;

        public double MeanSpikesInBursts => (double)this.numberOfSpikesInBursts / this.NumberOfBursts;

        public double MeanSpikeRate => this.spikeRate / this.NumberOfBursts;

        /// <summary>
        /// n bursts have n-1 gaps. E.g. bursts spanning 0–100, 300–350 and 600–700 have gaps of 200
        /// and 250, a mean of 225.
        /// </summary>
        public double MeanInterBurstInterval => this.NumberOfBursts == 0 || this.NumberOfBursts == 1 ? double.NaN : (double)this.sumOfInterBurstIntervals / (this.NumberOfBursts - 1);

        private readonly Dictionary<int, List<Burst>> burstCache = new Dictionary<int, List<Burst>>();

        public event EventHandler<(NetworkBurstDetectorAlgorithm.NetworkBurstEventArgs eventArgs, long interBurstInterval)> EvtNetworkBurstDetected;

        public NetworkBurstDetector(int id)
        {
            this.ID = id;
            this.spikeCountHelper = new TotalSpikeCountHelper();
            this.currentCacheDuration = 0;
            this.algorithm = new NetworkBurstDetectorAlgorithm(id)
            {
                SpikeCountMode = NetworkBurstDetectorAlgorithm.enSpikeCountMode.TotalSpikeCount,
            };
            this.algorithm.EvtRequestSpikeCount += this.AlgorithmOnEvtRequestSpikeCount;
            this.algorithm.EvtNetworkBurstDetected += this.AlgorithmOnEvtNetworkBurstDetected;
        }

        /// <summary>
        /// The interval runs from the previous burst's end to this burst's start: a previous end of
        /// 1000 and a burst at 1500 lasting 200 give an interval of 500 and a new end of 1700.
        /// Subscribers are notified before the totals change, so statistics read inside a handler
        /// exclude this burst.
        /// </summary>
        private void AlgorithmOnEvtNetworkBurstDetected(object sender, NetworkBurstDetectorAlgorithm.NetworkBurstEventArgs e)
        {
            var burst = e.NetworkBurst;
            var interBurstInterval = this.endTimeOfLastBurst == long.MinValue ? long.MinValue : burst.Timestamp - this.endTimeOfLastBurst;
            this.EvtNetworkBurstDetected?.Invoke(this, (e, interBurstInterval));
            this.burstDuration += burst.Duration;
            this.numberOfSpikesInBursts += burst.SpikeCount;
            this.spikeRate += burst.SpikeFrequency;
            if (this.endTimeOfLastBurst != long.MinValue)
            {
                this.sumOfInterBurstIntervals += burst.Timestamp - this.endTimeOfLastBurst;
            }

            this.endTimeOfLastBurst = burst.Timestamp + burst.Duration;
            this.NumberOfBursts++;

            //always updates the cache
            this.spikeCountHelper.RemoveSpikeCountsFromCache(this.endTimeOfLastBurst);
        }

        /// <summary>
        /// Replies with the helper's spike count between From and To for the participating
        /// channels, plus the count from SetNumberOfChannels, which is 0 until that is called.
        /// </summary>
        private void AlgorithmOnEvtRequestSpikeCount(object sender, NetworkBurstDetectorAlgorithm.SpikeCountRequestEventArgs e)
        {
            var spikes = this.spikeCountHelper.GetSpikeCount(e.From, e.To, e.Participating);
            e.SetSpikeCountCallback.Invoke(spikes, this.numberOfChannels);
        }

        /// <summary>
        /// Settings, the channel count and the widest cache window kept by SetCurrentTimestamp
        /// survive a reset.
        /// </summary>
        public void Reset()
        {
            lock (this.settingsLock)
            {
                this.algorithm.Reset();
                this.burstDuration = 0;
                this.numberOfSpikesInBursts = 0;
                this.endTimeOfLastBurst = long.MinValue;
                this.sumOfInterBurstIntervals = 0;
                this.NumberOfBursts = 0;
                this.NumberOfSpikes = 0;
                this.burstCache.Clear();
                this.spikeRate = 0;
                this.spikeCountHelper.Reset();
            }
        }

        public void Flush()
        {
            lock (this.settingsLock)
            {
                this.algorithm.Flush();
            }
        }

        /// <summary>
        /// Bursts are only buffered here; none reaches the algorithm before AnalyzeCollectedBursts.
        /// </summary>
        public void CollectBurst(int channelID, Burst burst)
        {
            lock (this.settingsLock)
            {
                if (!this.burstCache.ContainsKey(channelID))
                {
                    this.burstCache.Add(channelID, new List<Burst>());
                }

                this.burstCache[channelID].Add(burst);
            }
        }

        /// <summary>
        /// Refreshes the spike cache first. If bursts were collected, it passes the algorithm a
        /// copy with each channel's list sorted by timestamp, then caches spike counts for the
        /// activity still pending in the algorithm. ToDictionary builds new lists, so clearing the
        /// buffer leaves the algorithm's copy intact. The end count is updated even when no bursts
        /// arrived.
        /// </summary>
        public void AnalyzeCollectedBursts()
        {
            lock (this.settingsLock)
            {
                this.spikeCountHelper.UpdateSpikeCache();
                if (this.burstCache.Count > 0)
                {
                    this.algorithm.AddBursts(this.burstCache.ToDictionary(pair => pair.Key, pair => pair.Value.OrderBy(e => e.Timestamp).ToList())); // deterministic order is very important

                    this.spikeCountHelper.UpdateSpikeCountsForPendingActivity(this.algorithm.PendingActivity);
                    this.burstCache.Clear();
                }

                this.spikeCountHelper.UpdateEndCount();
            }
        }

        public void SetCurrentTimestamp(long timeStamp, long packetDuration)
        {
            var newBursts = this.algorithm.SetCurrentTimestamp(timeStamp);

            //this removes all old timestamps from cache
            var duration = 2 * Math.Max(this.MaxSpikeBurstDecisionDelay, packetDuration); //must be 2 times bigger as later used in BSCH
            // The cache keeps the widest window seen so far and is trimmed to it at every call.
            if (duration > this.currentCacheDuration)
            {
                this.currentCacheDuration = duration;
            }

            // E.g. a delay of 50000 and a packet duration of 20000 give a window of 100000. At
            // 250000, timestamps before 150000 are removed; at 60000, the bound clamps to 0.
            var removeTill = Math.Max(0, timeStamp - this.currentCacheDuration);
            this.spikeCountHelper.RemoveTimestampsFromCache(removeTill);
        }

        /// <summary>
        /// Each added timestamp counts toward NumberOfSpikes, the denominator of
        /// PercentageSpikesInBursts.
        /// </summary>
        public void AddTimeStamps(int channelID, TimeStamp[] timeStamps)
        {
            this.spikeCountHelper.AddTimestamps(channelID, timeStamps);
            this.NumberOfSpikes += timeStamps.Length;
        }

        public void SetNumberOfChannels(int channels)
        {
            this.numberOfChannels = channels;
        }
    }
}

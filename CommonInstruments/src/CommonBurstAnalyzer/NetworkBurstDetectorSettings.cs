/*
 * Holds the network burst detector parameters. Only the constructor given true fills in defaults;
 * otherwise every value keeps its type default. MaxSpikeBurstDecisionDelay is left out of YAX
 * serialization and can be derived from burst detector settings with
 * GetMaxSpikeBurstDecisionDelay.
 */
namespace CommonInstruments.CommonBurstAnalyzer
{
    using System;

    using Branelor.NeuroTools;
    using Branelor.Tools;

    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Utilities;

    using YAXLib;

    public class NetworkBurstDetectorSettings : Settings
    {
        public NetworkBurstDetectorSettings()
            : this(false)
        {
        }

        public NetworkBurstDetectorSettings(bool initializeParameters)
        {
            if (initializeParameters)
            {
                this.SetValuesToDefaults();
            }
        }

        private void SetValuesToDefaults()
        {
            this.Version = 1;
            this.MinChannelsActive = 10;
            this.MinSimultaneousChannels = 5;
            this.MaxSpikeBurstDecisionDelay = Branelor.Tools.Convert.Time("50 ms");
            this.SpikeCountMode = NetworkBurstDetectorAlgorithm.enSpikeCountMode.TotalSpikeCount;
        }

        public override string GetXmlString()
        {
            return this.ToXmlString();
        }

        /// <summary>
        /// Returns the larger of MinDuration and MaxIntervalStart plus (MinSpikeCount - 2) times
        /// MaxIntervalEnd. A MinSpikeCount of 2 or less adds no MaxIntervalEnd term. E.g.
        /// MinSpikeCount 5, MaxIntervalStart 100, MaxIntervalEnd 200 and MinDuration 500 give
        /// max(500, 100 + 3·200) = 700.
        /// </summary>
        public static long GetMaxSpikeBurstDecisionDelay(BurstDetectorSettings burstSet)
        {
            int intervalMultiplicator;
            if (burstSet.MinSpikeCount <= 1)
            {
                intervalMultiplicator = 0;
            }
            else
            {
                intervalMultiplicator = burstSet.MinSpikeCount - 2;
            }

            return Math.Max(burstSet.MinDuration, burstSet.MaxIntervalStart + intervalMultiplicator * burstSet.MaxIntervalEnd);
        }

        public int MinChannelsActive { get; set; }

        public int MinSimultaneousChannels { get; set; }

        [YAXDontSerialize]
        public long MaxSpikeBurstDecisionDelay { get; set; }

        public NetworkBurstDetectorAlgorithm.enSpikeCountMode SpikeCountMode { get; set; }
    }
}

/*
 * Holds the five burst-detection parameters as a serializable Settings object, optionally filled
 * with defaults, and renders itself as XML through YaxSerialization.
 */
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;

namespace CommonInstruments.CommonBurstAnalyzer
{
    public class BurstDetectorSettings : Settings
    {
        public long MaxIntervalStart { get; set; }

        public long MaxIntervalEnd { get; set; }

        public long MinIntervalBetween { get; set; }

        public long MinDuration { get; set; }

        public int MinSpikeCount { get; set; }

        /// <summary>
        /// Leaves every parameter at its zero value and does not set Version.
        /// </summary>
        public BurstDetectorSettings()
            : this(false)
        {
        }

        public BurstDetectorSettings(bool initializeParameters)
        {
            if (initializeParameters)
            {
                SetDefaultSettings();
            }
        }

        private void SetDefaultSettings()
        {
            Version = 1;

            // Durations are written as strings with units and converted by
            // Branelor.Tools.Convert.Time into the long values the detector uses.
            MaxIntervalStart = Branelor.Tools.Convert.Time("50 ms");
            MaxIntervalEnd = Branelor.Tools.Convert.Time("50 ms");
            MinIntervalBetween = Branelor.Tools.Convert.Time("100 ms");
            MinDuration = Branelor.Tools.Convert.Time("50 ms");

            MinSpikeCount = 4;
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
    }
}

namespace AlnoTra.SysaLio.RealtimeFeedback
{
    using System.Collections.Generic;

    using YAXLib;

    /// <summary>
    /// The array-specific realtime feedback detection parameters (one instance per array).
    /// </summary>
    public class RealtimeFeedbackDetectionParameter : IRealtimeFeedbackDetectionParameter
    {
        private DetectionType detection;

        private decimal risingStdDevFactor;

        private decimal fallingStdDevFactor;

        private EnSlope slope;

        private Dictionary<int, decimal> risingThresholdValue;

        private Dictionary<int, decimal> fallingThresholdValue;

        /// <summary>
        /// Per-array defaults are plus and minus 5 standard deviations with falling slope. These
        /// differ from the plus and minus 4 fallbacks that the settings class returns when no array
        /// is selected.
        /// </summary>
        public RealtimeFeedbackDetectionParameter()
        {
            this.Detection = DetectionType.Threshold;
            // The rising factor is positive and the falling factor negative, so the falling
            // threshold sits below the baseline, for example -5 times the deviation.
            this.RisingStdDevFactor = 5.0m;
            this.FallingStdDevFactor = -5.0m;
            this.Slope = EnSlope.Falling;
            // Both dictionaries start empty rather than null, so callers can add channel entries
            // straight away.
            this.FallingThresholdValue = new Dictionary<int, decimal>();
            this.RisingThresholdValue = new Dictionary<int, decimal>();
        }

        /// <summary>
        /// Gets or sets the type of detection to perform.
        /// </summary>
        public DetectionType Detection
        {
            get
            {
                return this.detection;
            }

            set
            {
                this.detection = value;
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation factor relative to the root mean square value.
        /// </summary>
        public decimal RisingStdDevFactor
        {
            get
            {
                return this.risingStdDevFactor;
            }

            set
            {
                this.risingStdDevFactor = value;
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation factor relative to the root mean square value.
        /// </summary>
        public decimal FallingStdDevFactor
        {
            get
            {
                return this.fallingStdDevFactor;
            }

            set
            {
                this.fallingStdDevFactor = value;
            }
        }

        /// <summary>
        /// Gets or sets the slope of the threshold crossing detection.
        /// </summary>
        public EnSlope Slope
        {
            get
            {
                return this.slope;
            }

            set
            {
                this.slope = value;
            }
        }

        /// <summary>
        /// Gets or sets a dictionary of rising threshold crossing levels for individual electrode channels.
        /// </summary>
        [YAXSerializeAs("RisingThresholdSettings")]
        [YAXDictionary(EachPairName = "Channel", KeyName = "HardwareID", ValueName = "RisingThreshold", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Attribute)]
        public Dictionary<int, decimal> RisingThresholdValue
        {
            get
            {
                return this.risingThresholdValue;
            }

            set
            {
                this.risingThresholdValue = value;
            }
        }

        /// <summary>
        /// Gets or sets a dictionary of falling threshold crossing levels for individual electrode channels.
        /// </summary>
        [YAXSerializeAs("FallingThresholdSettings")]
        [YAXDictionary(EachPairName = "Channel", KeyName = "HardwareID", ValueName = "FallingThreshold", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Attribute)]
        public Dictionary<int, decimal> FallingThresholdValue
        {
            get
            {
                return this.fallingThresholdValue;
            }

            set
            {
                this.fallingThresholdValue = value;
            }
        }
    }
}

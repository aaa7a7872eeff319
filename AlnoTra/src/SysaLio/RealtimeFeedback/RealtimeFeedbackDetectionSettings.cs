namespace AlnoTra.SysaLio.RealtimeFeedback
{
    using Branelor.MeaConfigurations;

    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Core.Streams;

    using System;
    using System.Collections.Generic;

    using YAXLib;

    /// <summary>
    /// The realtime feedback detection settings implement the design notions that UI control values are proper data object properties.
    /// Realtime Feedback detection UI controls modify these properties directly.
    /// The realtime feedback detection settings are specific to the given MEA layout.
    /// A dictionary of realtime feedback detection parameters will precisely match the dictionary of mono-mode arrays defined for this MEA layout.
    /// This is to facilitate using the same detection parameters for pulse detection and for spontaneous allocation of power measurements.
    /// </summary>
    public class RealtimeFeedbackDetectionSettings : Settings, IRealtimeFeedbackDetectionParameter
    {
        /// <summary>
        /// Stays false until Initialize has run; until then every getter below returns its fallback
        /// and every setter is ignored.
        /// </summary>
        public bool isMeaLayoutNonZero = false;

        /// <summary>
        /// A dictionary of realtime feedback detection parameters for individual arrays.
        /// </summary>
        private Dictionary<int, RealtimeFeedbackDetectionParameter> realtimeFeedbackDetectionParametersPerArray;

        /// <summary>
        /// Index of the array selected for editing.
        /// </summary>
        private int selectedArray;

        /// <summary>
        /// Prepares a new instance of the <see cref="RealtimeFeedbackDetectionSettings"/> class.
        /// </summary>
        public RealtimeFeedbackDetectionSettings()
        {
            // Version 1 tags the serialized format for the Settings base class.
            this.Version = 1;
        }

        /// <summary>
        /// Gets or sets a dictionary of realtime feedback detection parameters for individual arrays.
        /// </summary>
        [YAXSerializeAs("RealtimeFeedbackDetectionSettingsPerArray")]
        [YAXDictionary(EachPairName = "Array", KeyName = "Index", ValueName = "RealtimeFeedbackDetectionParameter", SerializeValueAs = YAXNodeTypes.Element)]
        public Dictionary<int, RealtimeFeedbackDetectionParameter> RealtimeFeedbackDetectionParametersPerArray
        {
            get
            {
                return this.realtimeFeedbackDetectionParametersPerArray;
            }

            private set
            {
                this.realtimeFeedbackDetectionParametersPerArray = value;
            }
        }

        /// <summary>
        /// Gets or sets the array index selected for editing.
        /// </summary>
        [YAXDontSerialize]
        public int SelectedArray
        {
            get
            {
                return this.selectedArray;
            }

            // The upper bound is Count, not Count minus 1, so the index one past the last array is
            // accepted; with no array at that key, the getters return fallbacks and the setters do
            // nothing.
            set
            {
                // Throws if the dictionary is still null, because Count is read before Initialize
                // has created it.
                if (value < 0 || value > this.RealtimeFeedbackDetectionParametersPerArray.Count)
                {
                    throw new ArgumentOutOfRangeException("SelectedArray");
                }

                this.selectedArray = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of detection to perform (one threshold crossing or two threshold crossings).
        /// </summary>
        [YAXDontSerialize]
        public DetectionType Detection
        {
            get
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return DetectionType.Threshold;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    return this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].Detection;
                }

                return DetectionType.Threshold;
            }

            set
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].Detection = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation factor relative to the root mean square value.
        /// </summary>
        [YAXDontSerialize]
        public decimal RisingStdDevFactor
        {
            get
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    // This fallback of 4 differs from the per-array default of 5 set in
                    // RealtimeFeedbackDetectionParameter.
                    return 4.0m;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    return this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].RisingStdDevFactor;
                }

                return 4.0m;
            }

            set
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].RisingStdDevFactor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the standard deviation factor relative to the root mean square value.
        /// </summary>
        [YAXDontSerialize]
        public decimal FallingStdDevFactor
        {
            get
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return -4.0m;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    return this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].FallingStdDevFactor;
                }

                return -4.0m;
            }

            set
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].FallingStdDevFactor = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the slope of the threshold crossing detection.
        /// </summary>
        [YAXDontSerialize]
        public EnSlope Slope
        {
            get
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return EnSlope.Falling;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    return this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].Slope;
                }

                return EnSlope.Falling;
            }

            set
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].Slope = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a dictionary of rising threshold crossing levels for individual electrode channels.
        /// This dictionary is defined for one specific array at a time (see <see cref="RealtimeFeedbackDetectionSettings.SelectedArray"/> property).
        /// </summary>
        [YAXDontSerialize]
        public Dictionary<int, decimal> RisingThresholdValue
        {
            get
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    // Callers must handle null here, because unlike the per-array dictionaries
                    // this can return null.
                    return null;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    return this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].RisingThresholdValue;
                }

                return null;
            }

            set
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    // Replaces the reference held by the selected array; later edits to the
                    // dictionary passed in will show up in that array.
                    this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].RisingThresholdValue = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a dictionary of falling threshold crossing levels for individual electrode channels.
        /// This dictionary is defined for one specific array at a time (see <see cref="SelectedArray"/> property).
        /// </summary>
        [YAXDontSerialize]
        public Dictionary<int, decimal> FallingThresholdValue
        {
            get
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return null;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    return this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].FallingThresholdValue;
                }

                return null;
            }

            set
            {
                if (this.isMeaLayoutNonZero == false)
                {
                    return;
                }

                if (this.RealtimeFeedbackDetectionParametersPerArray?.ContainsKey(this.SelectedArray) == true)
                {
                    this.RealtimeFeedbackDetectionParametersPerArray[this.SelectedArray].FallingThresholdValue = value;
                }
            }
        }

        /// <summary>
        /// Initialize the input from the Init functionality.
        /// </summary>
        /// <param name="meaLayout">MEA layout definition.</param>
        /// <param name="channelStateMap">Channel state map, to determine which bands and test pulse channels to exclude from measurement.</param>
        public void Initialize(MeaLayout meaLayout, ChannelStateMap channelStateMap)
        {
            // Replaces any previous per-array settings, including deserialized ones, with fresh
            // defaults.
            this.RealtimeFeedbackDetectionParametersPerArray = new Dictionary<int, RealtimeFeedbackDetectionParameter>();

            // Loop through arrays defined by the MEA layout
            for (int i = 0; i < meaLayout.GetNumberOfArrays(); i++)
            {
                // Make one set of parameters per array
                RealtimeFeedbackDetectionParameter arrayDetectionParameter = new RealtimeFeedbackDetectionParameter();
                this.RealtimeFeedbackDetectionParametersPerArray.Add(i, arrayDetectionParameter);
            }

            // Must come after the dictionary is built, because the setter reads its Count.
            this.SelectedArray = 0;
            // Set last so the properties only start delegating once the dictionary and the
            // selection are valid.
            this.isMeaLayoutNonZero = true;
        }
    }
}

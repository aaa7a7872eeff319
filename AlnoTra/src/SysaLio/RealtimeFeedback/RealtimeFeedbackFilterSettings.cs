namespace AlnoTra.SysaLio.RealtimeFeedback
{
    using NorneMex.Core.Instruments.Accessories;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using YAXLib;

    /// <summary>
    /// The band pass filter settings.
    /// </summary>
    public class RealtimeFeedbackFilterSettings : Settings
    {
        /// <summary>
        /// Gets or sets a value indicating whether the realtime feedback events are generated in realtime.
        /// Because it requires saving before the realtime feedback measurement, we do not record this flag.
        /// </summary>
        private bool realtimeFeedbackOn;

        /// <summary>
        /// Gets or sets the readout without filter.
        /// If true, high pass and low pass filter is disabled, but the realtime feedback detection is enabled.
        /// </summary>
        private RecordingType recordingType;

        /// <summary>
        /// Gets or sets a value indicating whether the high pass filter is turned on.
        /// </summary>
        private bool highpassOn;

        private double highpassCutoffFrequency;

        /// <summary>
        /// Gets or sets the list of pre-defigyned high pass filter cutoff frequencies.
        /// </summary>
        private List<double> highpassFilterCutoffFrequencies;

        /// <summary>
        /// Gets or sets a value indicating whether the low pass filter is turned on.
        /// </summary>
        private bool lowpassOn;

        private double lowpassCutoffFrequency;

        /// <summary>
        /// Gets or sets the list of pre-defined low pass filter cutoff frequencies.
        /// </summary>
        private List<double> lowpassFilterCutoffFrequencies;

        /// <summary>
        /// Gets or sets a value indicating whether the band pass filter is turned on.
        /// </summary>
        private bool bandpassOn;

        private BandpassFilterVM bandpassFilter;

        /// <summary>
        /// Gets a list of defined band pass filters for the realtime analysis.
        /// </summary>
        [YAXDontSerialize]
        public readonly List<BandpassFilterVM> BandpassFilters;

        /// <summary>
        /// Gets or sets the list of pre-defigyned filter order for spectral filters.
        /// </summary>
        private List<int> filterOrders;

        /// <summary>
        /// Gets or sets the spectral filter order.
        /// </summary>
        private int filterOrder;

        public RealtimeFeedbackFilterSettings()
        {
            // Constructed before BandpassFilter is set, because BandpassFilter defaults to the
            // first entry, Alpha.
            this.BandpassFilters = new List<BandpassFilterVM>()
            {
                new BandpassFilterVM("Alpha", 8m, 13m),
                new BandpassFilterVM("Beta", 13m, 30m),
                new BandpassFilterVM("Gamma", 30m, 120m),
                new BandpassFilterVM("Delta", 0.5m, 4m),
                new BandpassFilterVM("Theta", 4m, 8m)
            };

            this.Version = 1;
            this.HighpassFilterCutoffFrequencies = new List<double> { 10, 20, 50, 100, 200, 300, 400, 500, 1000, 2000 };
            this.HighpassOn = false;
            this.HighpassCutoffFrequency = 10;
            this.LowpassFilterCutoffFrequencies = new List<double> { 50, 100, 200, 300, 400, 500, 600, 700, 800, 900, 1000, 2000 };
            this.LowpassOn = false;
            this.LowpassCutoffFrequency = 1000;
            // After deserialization this can be a separate object rather than an entry of
            // BandpassFilters, so identity comparisons may fail; IsCompatible compares by
            // frequencies instead.
            this.BandpassFilter = this.BandpassFilters[0];
            this.BandpassOn = false;
            // Produces the orders 1 and 2.
            this.FilterOrders = Enumerable.Range(1, 2).ToList();
            this.FilterOrder = 1;
            // Default constructor values remain in effect for any optional fields that are missing
            // when a file is loaded.
            this.RecordingType = RecordingType.RecordRawData;
            this.RealtimeFeedbackOn = false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the realtime feedback events are generated in realtime.
        /// Because it requires saving before the realtime feedback measurement, we do not record this flag.
        /// </summary>
        [YAXDontSerialize]
        public bool RealtimeFeedbackOn
        {
            get
            {
                return this.realtimeFeedbackOn;
            }

            set
            {
                this.realtimeFeedbackOn = value;
            }
        }

        /// <summary>
        /// Gets or sets the readout without filter.
        /// If true, high pass and low pass filter is disabled, but the realtime feedback detection is enabled.
        /// </summary>
        public RecordingType RecordingType
        {
            get
            {
                return this.recordingType;
            }

            set
            {
                this.recordingType = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the high pass filter is turned on.
        /// </summary>
        public bool HighpassOn
        {
            get
            {
                return this.highpassOn;
            }

            set
            {
                this.highpassOn = value;
            }
        }

        public double HighpassCutoffFrequency
        {
            get
            {
                return this.highpassCutoffFrequency;
            }

            set
            {
                this.highpassCutoffFrequency = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of pre-defigyned high pass filter cutoff frequencies.
        /// </summary>
        [YAXDontSerialize]
        public List<double> HighpassFilterCutoffFrequencies
        {
            get
            {
                return this.highpassFilterCutoffFrequencies;
            }

            private set
            {
                this.highpassFilterCutoffFrequencies = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the low pass filter is turned on.
        /// </summary>
        public bool LowpassOn
        {
            get
            {
                return this.lowpassOn;
            }

            set
            {
                this.lowpassOn = value;
            }
        }

        public double LowpassCutoffFrequency
        {
            get
            {
                return this.lowpassCutoffFrequency;
            }

            set
            {
                this.lowpassCutoffFrequency = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of pre-defined low pass filter cutoff frequencies.
        /// </summary>
        [YAXDontSerialize]
        public List<double> LowpassFilterCutoffFrequencies
        {
            get
            {
                return this.lowpassFilterCutoffFrequencies;
            }

            private set
            {
                this.lowpassFilterCutoffFrequencies = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the band pass filter is turned on.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool BandpassOn
        {
            get
            {
                return this.bandpassOn;
            }

            set
            {
                this.bandpassOn = value;
            }
        }

        /// <summary>
        /// A missing filter element is ignored, so the Alpha default from the constructor stays in
        /// place.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
        public BandpassFilterVM BandpassFilter
        {
            get
            {
                return this.bandpassFilter;
            }

            set
            {
                this.bandpassFilter = value;
            }
        }

        /// <summary>
        /// Gets or sets the list of pre-defigyned filter order for spectral filters.
        /// </summary>
        [YAXDontSerialize]
        public List<int> FilterOrders
        {
            get
            {
                return this.filterOrders;
            }

            private set
            {
                this.filterOrders = value;
            }
        }

        /// <summary>
        /// Gets or sets the spectral filter order.
        /// </summary>
        public int FilterOrder
        {
            get
            {
                return this.filterOrder;
            }

            set
            {
                this.filterOrder = value;
            }
        }
    }
}

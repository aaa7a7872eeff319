namespace AlnoTra.SysaLio.RealtimeFeedback
{
    using System;
    using System.Globalization;

    using Branelor.MeaConfigurations;

    /// <summary>
    /// Representation of band pass filter in the View.
    /// </summary>
    public class BandpassFilterVM
    {
        private string name;

        private decimal lowerCutoffFrequency;

        private decimal upperCutoffFrequency;

        /// <summary>
        /// A parameterless constructor is needed so YAXLib can rebuild the filter when
        /// BandpassFilter is deserialized.
        /// </summary>
        public BandpassFilterVM()
        {
        }

        public BandpassFilterVM(string name, decimal lowerCutoffFrequency, decimal upperCutoffFrequency)
        {
            this.Name = name;
            this.LowerCutoffFrequency = lowerCutoffFrequency;
            this.UpperCutoffFrequency = upperCutoffFrequency;
        }

        /// <summary>
        /// Gets or sets the displayed name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the lower cutoff frequency.
        /// </summary>
        public decimal LowerCutoffFrequency
        {
            get
            {
                return this.lowerCutoffFrequency;
            }

            set
            {
                this.lowerCutoffFrequency = value;
            }
        }

        /// <summary>
        /// Gets or sets the upper cutoff frequency.
        /// </summary>
        public decimal UpperCutoffFrequency
        {
            get
            {
                return this.upperCutoffFrequency;
            }

            set
            {
                this.upperCutoffFrequency = value;
            }
        }

        /// <summary>
        /// Gets central frequency of the band pass filter.
        /// </summary>
        public decimal CentralFrequency
        {
            // For example, Beta from 13 to 30 Hz gives (13 + 30) / 2 = 21.5 Hz.
            get
            {
                return (this.LowerCutoffFrequency + this.UpperCutoffFrequency) / 2;
            }
        }

        /// <summary>
        /// Gets the bandwidth of the band pass filter.
        /// </summary>
        public decimal Bandwidth
        {
            // For example, Beta from 13 to 30 Hz gives 17 Hz; this is negative if the cutoffs are
            // reversed.
            get
            {
                return this.UpperCutoffFrequency - this.LowerCutoffFrequency;
            }
        }

        /// <summary>
        /// Decides if the provided central frequency and bandwidth are in acceptable range for the given band pass filter.
        /// </summary>
        /// <param name="centralFrequency">Central frequency to compare.</param>
        /// <param name="bandwidth">Bandwidth to compare.</param>
        /// <param name="sensitivity">Optional sensitivity in Hz (default = 0.1 Hz)</param>
        /// <returns>True if the parameters are the same as the parameters for this filter.</returns>
        public bool IsCompatible(decimal centralFrequency, decimal bandwidth, decimal? sensitivity = null)
        {
            // Both the centre and the bandwidth must lie within the tolerance, and the bounds are
            // inclusive. Without a sensitivity, 0.1 Hz is used, so a centre of 21.6 matches Beta's
            // 21.5.
            if (sensitivity.HasValue)
            {
                if (Math.Abs(centralFrequency - this.CentralFrequency) <= sensitivity.Value)
                {
                    return Math.Abs(bandwidth - this.Bandwidth) <= sensitivity.Value;
                }

                return false;
            }

            if (Math.Abs(centralFrequency - this.CentralFrequency) > 0.1m)
            {
                return false;
            }

            return !(Math.Abs(bandwidth - this.Bandwidth) > 0.1m);
        }

        public override string ToString()
        {
            // Fixed en-US formatting keeps a decimal point in the label regardless of the user's
            // culture, for example "Beta (13 - 30 Hz)".
            return this.Name + " (" + this.LowerCutoffFrequency.ToString(CultureInfo.CreateSpecificCulture("en-US")) + " - " + this.UpperCutoffFrequency.ToString(CultureInfo.CreateSpecificCulture("en-US")) + " Hz)";
        }
    }
}

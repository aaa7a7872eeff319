namespace Branelor.DspFilterNet
{
    /// <summary>
    /// The design parameters of a filter: the sample rate and the frequencies in Hz, the order, and
    /// the pass band ripple of the Chebyshev family in dB.
    /// </summary>
    public class ParamsNet
    {
        public decimal SampleRate { get; set; }

        /// <summary>
        /// The cutoff frequency, the centre frequency of a band pass, or the frequency a notch
        /// removes.
        /// </summary>
        public decimal Frequency { get; set; }

        public int Order { get; set; }

        public decimal RippleDb { get; set; }

        public decimal BandwidthHz { get; set; }
    }
}

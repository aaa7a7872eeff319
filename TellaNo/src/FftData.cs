/*
 * Holds raw double samples per integer key plus a single sample rate for all keys.
 */
using System.Collections.Generic;

namespace TellaNo
{
    public class FftData
    {
        public Dictionary<int, List<double>> RawData { get; set; }
        public decimal SampleRate { get; set; }

        public FftData()
        {
            RawData = new Dictionary<int, List<double>>();
        }
    }
}

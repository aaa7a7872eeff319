using System;

namespace Branelor.DspFilterNet
{
    /// <summary>
    /// A digital IIR filter as a cascade of second order sections (direct form II transposed). It
    /// keeps its state from one block of samples to the next.
    /// </summary>
    public class FilterNet
    {
        private readonly double[][] sections;
        private readonly double[][] state;

        /// <param name="sections">Each section as b0, b1, b2, a1, a2 (a0 = 1).</param>
        public FilterNet(double[][] sections)
        {
            this.sections = sections;
            state = new double[sections.Length][];
            for (int i = 0; i < sections.Length; i++)
            {
                state[i] = new double[2];
            }
        }

        /// <summary>
        /// Filters the samples in place, rounded to whole numbers.
        /// </summary>
        public void Process(int[] data)
        {
            for (int n = 0; n < data.Length; n++)
            {
                double x = data[n];
                for (int s = 0; s < sections.Length; s++)
                {
                    double[] c = sections[s];
                    double[] z = state[s];
                    double y = c[0] * x + z[0];
                    z[0] = c[1] * x - c[3] * y + z[1];
                    z[1] = c[2] * x - c[4] * y;
                    x = y;
                }

                data[n] = (int)Math.Round(Math.Max(int.MinValue, Math.Min(int.MaxValue, x)));
            }
        }
    }
}

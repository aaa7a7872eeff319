/*
 * Builds IIR filters for FilterNet as cascades of second order sections. CreateFilter sends a
 * notch straight to CreateNotch. Every other family goes through GetPrototypePoles, then a
 * frequency transform chosen by the pass type, then Bilinear, which maps the analog roots to the z
 * plane and groups them through Pair and Polynomial into sections. The analog design is carried as
 * lists of zeros and poles plus one real gain, and each step multiplies that gain so the overall
 * level survives every transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using MathNet.Numerics;

namespace Branelor.DspFilterNet
{
    /// <summary>
    /// Designs IIR filters: the analog low pass prototype of the family (cutoff 1 rad/s) is moved to
    /// the wanted band and made digital by the bilinear transform with prewarped frequencies; a notch
    /// is a single second order section.
    /// </summary>
    public static class FilterFactoryNet
    {
        /// <summary>
        /// The quality factor of a notch that is given no bandwidth.
        /// </summary>
        private const double DefaultNotchQuality = 10;

        /// <summary>
        /// The decimal parameters are converted to double once here, and the returned filter starts
        /// with zeroed state.
        /// </summary>
        public static FilterNet CreateFilter(FamilyType family, FilterType passType, ParamsNet parameters)
        {
            double fs = (double)parameters.SampleRate;
            if (family == FamilyType.Notch)
            {
                // The notch ignores passType, Order and RippleDb, and it is handled before the
                // order test, so a notch with order 0 is accepted.
                return CreateNotch(fs, (double)parameters.Frequency, (double)parameters.BandwidthHz);
            }

            if (parameters.Order < 1)
            {
                throw new ArgumentException("The filter order must be at least 1");
            }

            // The prototype is a low pass with no zeros and cutoff 1 rad/s, and gain is set so its
            // response at DC is 1, or the bottom of the ripple for an even order Chebyshev filter.
            List<Complex> poles = GetPrototypePoles(family, parameters.Order, (double)parameters.RippleDb, out double gain);
            var zeros = new List<Complex>();
            switch (passType)
            {
                case FilterType.Low_Pass:
                {
                    double w = Prewarp((double)parameters.Frequency, fs);
                    // Replacing s by s/w multiplies every pole by w, so each of the n factors 1/(s
                    // - p) needs one factor w to keep the DC gain.
                    gain *= Math.Pow(w, poles.Count);
                    poles = poles.Select(p => p * w).ToList();
                    break;
                }
                case FilterType.High_Pass:
                {
                    double w = Prewarp((double)parameters.Frequency, fs);
                    // Replacing s by w/s turns g/∏(s - p) into g·sⁿ/(∏(-p)·∏(s - w/p)), giving n
                    // zeros at the origin, poles w/p, and a gain divided by ∏(-p).
                    gain *= (1 / Product(poles.Select(p => -p))).Real;
                    zeros = poles.Select(p => Complex.Zero).ToList();
                    poles = poles.Select(p => w / p).ToList();
                    break;
                }
                case FilterType.Band_Pass:
                {
                    // Each band edge is prewarped on its own, so both Frequency ± BandwidthHz/2
                    // must lie strictly between 0 and fs/2, and the centre used is the geometric
                    // one, sqrt(w1·w2).
                    double half = (double)parameters.BandwidthHz / 2;
                    double w1 = Prewarp((double)parameters.Frequency - half, fs);
                    double w2 = Prewarp((double)parameters.Frequency + half, fs);
                    double bw = w2 - w1;
                    double w0Square = w1 * w2;
                    gain *= Math.Pow(bw, poles.Count);
                    zeros = poles.Select(p => Complex.Zero).ToList();
                    // Replacing s by (s² + w0²)/(bw·s) turns each pole p into the two roots of s²
                    // - p·bw·s + w0², which doubles the order, adds n zeros at the origin and
                    // multiplies the gain by bwⁿ.
                    poles = poles.SelectMany(p =>
                    {
                        Complex root = Complex.Sqrt(p * bw * p * bw - 4 * w0Square);
                        return new[] { (p * bw + root) / 2, (p * bw - root) / 2 };
                    }).ToList();
                    break;
                }
                default:
                    // FilterType.None ends here.
                    throw new ArgumentException("No filter for pass type " + passType);
            }

            return Bilinear(zeros, poles, gain, fs);
        }

        private static double Prewarp(double frequency, double fs)
        {
            // For example, fs = 1000 Hz and frequency = 100 Hz give 2000·tan(0.1π) ≈ 649.8 rad/s
            // rather than 628.3, so after the bilinear transform the cutoff lands on 100 Hz; at
            // fs/2 the tangent is infinite.
            if (frequency <= 0 || frequency >= fs / 2)
            {
                throw new ArgumentException("The filter frequency must lie between 0 and half the sample rate");
            }

            return 2 * fs * Math.Tan(Math.PI * frequency / fs);
        }

        private static List<Complex> GetPrototypePoles(FamilyType family, int order, double rippleDb, out double gain)
        {
            var poles = new List<Complex>();
            switch (family)
            {
                case FamilyType.Butterworth:
                    for (int k = 1; k <= order; k++)
                    {
                        // For n = 2 the poles are at angles 3π/4 and 5π/4 on the unit circle in
                        // the left half plane, and for any n the product of their negatives is 1,
                        // hence gain 1.
                        poles.Add(Complex.Exp(Complex.ImaginaryOne * Math.PI * (2 * k + order - 1) / (2 * order)));
                    }

                    gain = 1;
                    break;
                case FamilyType.ChebyshevTypeI:
                {
                    // For example, rippleDb = 1 gives epsilon ≈ 0.509, and the poles lie on an
                    // ellipse with semi-axes sinh(mu) and cosh(mu).
                    double epsilon = Math.Sqrt(Math.Pow(10, rippleDb / 10) - 1);
                    double mu = Trig.Asinh(1 / epsilon) / order;
                    for (int k = 1; k <= order; k++)
                    {
                        double theta = Math.PI * (2 * k - 1) / (2 * order);
                        poles.Add(new Complex(-Math.Sinh(mu) * Math.Sin(theta), Math.Cosh(mu) * Math.Cos(theta)));
                    }

                    gain = Product(poles.Select(p => -p)).Real;
                    // An even order response has its minimum, 1/sqrt(1 + epsilon²), at DC, so the
                    // gain is lowered to put the ripple peaks at 1.
                    if (order % 2 == 0)
                    {
                        gain /= Math.Sqrt(1 + epsilon * epsilon);
                    }

                    break;
                }
                case FamilyType.Bessel:
                {
                    // Roots of the reverse Bessel polynomial, scaled so that the gain is -3 dB at 1 rad/s.
                    var coefficients = new double[order + 1];
                    // Each coefficient of s^k is (2n - k)!/(2^(n-k)·k!·(n-k)!), stored in
                    // ascending order as FindRoots.Polynomial reads them and built from log
                    // factorials so no factorial is formed; n = 2 gives 3, 3, 1.
                    for (int k = 0; k <= order; k++)
                    {
                        coefficients[k] = Math.Exp(SpecialFunctions.FactorialLn(2 * order - k) - (order - k) * Math.Log(2)
                                                   - SpecialFunctions.FactorialLn(k) - SpecialFunctions.FactorialLn(order - k));
                    }

                    var roots = FindRoots.Polynomial(coefficients).ToList();
                    double low = 0, high = 10;
                    // This bisects [0, 10] rad/s for the frequency where the DC normalised
                    // magnitude ∏(-r)/∏(iw - r) falls to sqrt(0.5); a larger magnitude means the
                    // crossing lies higher, so low moves up.
                    for (int i = 0; i < 100; i++)
                    {
                        double w = (low + high) / 2;
                        double magnitude = (Product(roots.Select(r => -r)) / Product(roots.Select(r => new Complex(0, w) - r))).Magnitude;
                        if (magnitude > Math.Sqrt(0.5))
                        {
                            low = w;
                        }
                        else
                        {
                            high = w;
                        }
                    }

                    // Dividing the roots by the crossing moves the -3 dB point to 1 rad/s, and
                    // gain = ∏(-p) gives DC gain 1.
                    poles = roots.Select(r => r / low).ToList();
                    gain = Product(poles.Select(p => -p)).Real;
                    break;
                }
                default:
                    throw new ArgumentException("No prototype for filter family " + family);
            }

            return poles;
        }

        private static FilterNet Bilinear(List<Complex> zeros, List<Complex> poles, double gain, double fs)
        {
            // With s = k(z - 1)/(z + 1), each factor (s - r) becomes (k - r)(z - (k + r)/(k -
            // r))/(z + 1), which yields the gain ratio, the digital roots, and a zero at z = -1
            // for each pole lacking a zero.
            double k = 2 * fs;
            gain *= (Product(zeros.Select(z => k - z)) / Product(poles.Select(p => k - p))).Real;
            var digitalZeros = zeros.Select(z => (k + z) / (k - z)).ToList();
            while (digitalZeros.Count < poles.Count)
            {
                digitalZeros.Add(-Complex.One);
            }

            var digitalPoles = poles.Select(p => (k + p) / (k - p)).ToList();
            var sections = new List<double[]>();
            var polePairs = Pair(digitalPoles);
            var zeroPairs = Pair(digitalZeros);
            // The whole gain goes into the numerator of the first section, since a cascade
            // multiplies the gains of its sections.
            for (int i = 0; i < polePairs.Count; i++)
            {
                double[] b = Polynomial(zeroPairs[i]);
                double[] a = Polynomial(polePairs[i]);
                double g = i == 0 ? gain : 1;
                sections.Add(new[] { g * b[0], g * b[1], g * b[2], a[1], a[2] });
            }

            return new FilterNet(sections.ToArray());
        }

        /// <summary>
        /// Groups the roots in twos, each complex root with its conjugate; a lone real root is paired
        /// with nothing.
        /// </summary>
        private static List<List<Complex>> Pair(List<Complex> roots)
        {
            const double tolerance = 1e-9;
            // Only roots above the real axis are taken, each completed by its conjugate; roots
            // within 1e-9 of the axis count as real and lose their imaginary part.
            var complexRoots = roots.Where(r => r.Imaginary > tolerance).OrderBy(r => r.Phase).ToList();
            var realRoots = roots.Where(r => Math.Abs(r.Imaginary) <= tolerance).Select(r => new Complex(r.Real, 0)).OrderBy(r => r.Real).ToList();
            var pairs = complexRoots.Select(r => new List<Complex> { r, Complex.Conjugate(r) }).ToList();
            // Sorted real roots are paired with their neighbours, and an odd count leaves a group
            // of one.
            for (int i = 0; i < realRoots.Count; i += 2)
            {
                pairs.Add(realRoots.Skip(i).Take(2).ToList());
            }

            return pairs;
        }

        /// <summary>
        /// The coefficients 1, c1, c2 of the polynomial with the given (at most two) roots.
        /// </summary>
        private static double[] Polynomial(List<Complex> roots)
        {
            if (roots.Count == 1)
            {
                // A single root r gives 1 - r·z⁻¹, a first order section.
                return new[] { 1, -roots[0].Real, 0 };
            }

            return new[] { 1, -(roots[0] + roots[1]).Real, (roots[0] * roots[1]).Real };
        }

        private static Complex Product(IEnumerable<Complex> values)
        {
            // An empty input gives 1.
            return values.Aggregate(Complex.One, (a, b) => a * b);
        }

        private static FilterNet CreateNotch(double fs, double frequency, double bandwidth)
        {
            // The result has zeros on the unit circle at ±w0 and poles just inside it; for
            // example, 50 Hz at fs = 1000 Hz with a 5 Hz bandwidth gives quality 10 and alpha ≈
            // 0.0155, and a bandwidth of zero or below falls back to quality 10.
            double w0 = 2 * Math.PI * frequency / fs;
            double quality = bandwidth > 0 ? frequency / bandwidth : DefaultNotchQuality;
            double alpha = Math.Sin(w0) / (2 * quality);
            double a0 = 1 + alpha;
            return new FilterNet(new[]
            {
                new[] { 1 / a0, -2 * Math.Cos(w0) / a0, 1 / a0, -2 * Math.Cos(w0) / a0, (1 - alpha) / a0 }
            });
        }
    }
}

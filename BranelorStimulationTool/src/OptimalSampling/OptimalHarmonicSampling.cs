/*
 * Builds a reduced set of sample points for one cycle of a sine wave. The cycle is first sampled
 * at evenly spaced angles. Any point that lies within the precision of the straight line between
 * its kept neighbours is then dropped, and passes repeat until one drops nothing. The integer
 * overload turns stimulator units into half-amplitude, radians, precision and a base sample count,
 * then hands them to the double overload, which returns the kept angles in X and the values in Y.
 */
using System;
using System.Collections.Generic;

namespace Branelor.StimulationTool.OptimalSampling
{
    public class OptimalHarmonicSampling
    {
        public double Amplitude { get; private set; }
        public double Phase { get; private set; }
        public double Baseline { get; private set; }
        public double Precision { get; private set; }
        public List<double> X { get; private set; }
        public List<double> Y { get; private set; }

        /// <summary>
        /// Example: amplitude 1000, phase 90, period 1000 and tick 20 give a half-amplitude of 500,
        /// a phase of π/2, a precision of 0.2 and 50 base samples; period / tick is integer
        /// division and truncates.
        /// </summary>
        public static OptimalHarmonicSampling FindOptimalSampling(int amplitude, int phase, int period, double baseLineShift = 0, int tick = 20)
        {
            //Maximum amplitude is 5000uV, therefore the amplitude is half of that
            double amplitudeD = amplitude / 2d;

            //This assumes that a single cycle is 360 degrees, and 0 degree phase aligns with baseline
            double phaseD = phase * Math.PI / 180;

            double precision = amplitude / 5000d;
            int baseSamplingPerCyclePeriod = period / tick;
            return FindOptimalSampling(amplitudeD, phaseD, baseLineShift, precision, baseSamplingPerCyclePeriod);
        }

        /// <summary>
        /// X is measured in radians from 0 to 2π, not in time units, so the caller must rescale it
        /// to the period if needed.
        /// </summary>
        public static OptimalHarmonicSampling FindOptimalSampling(double amplitude, double phase, double baseLineShift, double precision, int baseSamplingPerCyclePeriod)
        {
            const double period = 2 * Math.PI;

            //base sampling points to approximate the curve
            double step = period / baseSamplingPerCyclePeriod;
            //store the optimized sampling points (eliminate points where linear approximation between neighbouring points is close enough example in 1.8)
            OptimalHarmonicSampling ret = new OptimalHarmonicSampling();
            ret.Amplitude = amplitude;
            ret.Phase = phase;
            ret.Precision = precision;
            ret.Baseline = baseLineShift;
            // Each array has one extra slot so that a closing point at 2π can repeat the first
            // value and close the cycle.
            double[] yArr = new double[baseSamplingPerCyclePeriod + 1];
            double[] xArr = new double[baseSamplingPerCyclePeriod + 1];
            bool[] kept = new bool[baseSamplingPerCyclePeriod + 1];
            for (int i = 0; i < baseSamplingPerCyclePeriod; i++)
            {
                xArr[i] = i * step;
                yArr[i] = amplitude * Math.Sin(i * step + phase);
                kept[i] = true;
            }
            xArr[baseSamplingPerCyclePeriod] = period;
            yArr[baseSamplingPerCyclePeriod] = yArr[0];
            kept[baseSamplingPerCyclePeriod] = true;

            bool complete = false;
            int i1, i2;
            double r;
            // Each pass walks triples of consecutive kept points (i1, i2, i3) and tests whether
            // the middle one can be dropped.
            while (!complete)
            {
                i1 = 0;
                complete = true;
                while (i1 < baseSamplingPerCyclePeriod - 1)
                {
                    if (kept[i1])
                    {
                        i2 = i1 + 1;
                        while (i2 < baseSamplingPerCyclePeriod)
                        {
                            if (kept[i2])
                            {
                                int i3 = i2 + 1;
                                while (i3 <= baseSamplingPerCyclePeriod)
                                {
                                    if (kept[i3])
                                    {
                                        //Linear interpolation
                                        r = LinInt(xArr[i2], xArr[i1], yArr[i1], xArr[i3], yArr[i3]);
                                        //if diff less than precision then it will be eliminated and we search again
                                        if (Math.Abs(yArr[i2] - r) < precision)
                                        {
                                            // After a drop, i1 becomes i3 once the outer loop
                                            // increments it, so i1 is not retested against its new
                                            // neighbour in this pass; the next pass covers that,
                                            // which is why the loop repeats.
                                            kept[i2] = false;
                                            complete = false;
                                            i1 = i3 - 1;
                                            i2 = baseSamplingPerCyclePeriod; i3 = baseSamplingPerCyclePeriod;
                                        }
                                        else
                                        {
                                            // The middle point stays, so the triple shifts by one:
                                            // i2 ends up at the old i3 after its increment.
                                            i1 = i2;
                                            i2 = i3 - 1;
                                        }
                                        i3 = baseSamplingPerCyclePeriod;
                                    }
                                    i3++;
                                }
                            }
                            i2++;
                        }
                    }
                    i1++;
                }

            }
            // The lists are first filled with zeros to the kept count and then overwritten in
            // index order, so X stays ascending.
            int keptCount = 0;
            for (int i = 0; i <= baseSamplingPerCyclePeriod; i++) if (kept[i]) keptCount++;
            ret.X = new List<double>();
            ret.Y = new List<double>();
            for (int i = 0; i < keptCount; i++)
            {
                ret.X.Add(0);
                ret.Y.Add(0);
            }

            int j = 0;
            for (int i = 0; i <= baseSamplingPerCyclePeriod; i++)
            {
                if (kept[i])
                {
                    ret.X[j] = xArr[i];
                    // The baseline is added only here, so it has no effect on which points are
                    // dropped.
                    ret.Y[j] = yArr[i] + baseLineShift;
                    j++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Evaluates at x the line through (x1, y1) and (x2, y2); kept indices strictly increase,
        /// so x1 and x2 differ whenever the step is nonzero.
        /// </summary>
        private static double LinInt(double x, double x1, double y1, double x2, double y2)
        {
            return ((((y2 - y1) / (x2 - x1)) * (x - x1)) + y1);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using GalteLio.Parameter;

namespace CommonInstruments.CommonSweepAnalyzer
{
    /// <summary>
    /// Measures a sweep within a region of interest: extremes (µV) and their times (µs after the
    /// trigger), peak-to-peak amplitude, the slope between the extremes and between 10 %/90 %,
    /// 20 %/80 % and 30 %/70 % of that edge (µV/s), and the area (µV*ms).
    /// </summary>
    public static class SweepAnalyzerAlgorithm
    {
        /// <summary>
        /// An event per region of interest of the sweep; with two regions, a third one with the
        /// paired pulse ratios. Region bounds are in ns after the trigger; the sweep begins
        /// <paramref name="preTriggerInMilliSeconds"/> ms (its PreInterval) before the trigger.
        /// </summary>
        public static List<SweepAnalyzerEvent> AnalyzeSweep(int hwid, long timestamp, double[] samples, long preTriggerInMilliSeconds, double sampleInterval, List<Roi> rois)
        {
            double firstSampleTime = -preTriggerInMilliSeconds * 1000.0;
            var events = rois.Select(roi => new SweepAnalyzerEvent(hwid, timestamp,
                Analyze(samples, firstSampleTime, sampleInterval, roi.From / 1000.0, roi.To / 1000.0))).ToList();
            if (events.Count == 2)
            {
                events.Add(new SweepAnalyzerEvent(hwid, timestamp, PairedPulse(events[0].ParameterValues, events[1].ParameterValues)));
            }

            return events;
        }

        /// <param name="samples">The sweep in µV, its first sample <paramref name="firstSampleTime"/> µs after the trigger.</param>
        /// <param name="sampleInterval">µs between two samples.</param>
        /// <param name="from">Start of the region of interest, µs after the trigger.</param>
        /// <param name="to">End of the region of interest (exclusive), µs after the trigger.</param>
        public static Dictionary<EnSweepAnalyzerParameter, double> Analyze(double[] samples, double firstSampleTime, double sampleInterval, double from, double to)
        {
            int first = Math.Max(0, (int)Math.Ceiling((from - firstSampleTime) / sampleInterval));
            int last = Math.Min(samples.Length - 1, (int)Math.Ceiling((to - firstSampleTime) / sampleInterval) - 1);
            var values = new Dictionary<EnSweepAnalyzerParameter, double>();
            if (last < first)
            {
                foreach (EnSweepAnalyzerParameter p in new[] { EnSweepAnalyzerParameter.Minimum, EnSweepAnalyzerParameter.Maximum, EnSweepAnalyzerParameter.PeakPeak,
                    EnSweepAnalyzerParameter.TimeMinimum, EnSweepAnalyzerParameter.TimeMaximum, EnSweepAnalyzerParameter.Slope, EnSweepAnalyzerParameter.Slope1090,
                    EnSweepAnalyzerParameter.Slope2080, EnSweepAnalyzerParameter.Slope3070, EnSweepAnalyzerParameter.Area })
                {
                    values[p] = double.NaN;
                }

                return values;
            }

            int min = first, max = first;
            double area = 0;
            for (int i = first; i <= last; i++)
            {
                if (samples[i] < samples[min])
                {
                    min = i;
                }

                if (samples[i] > samples[max])
                {
                    max = i;
                }

                area += samples[i] * sampleInterval / 1000;
            }

            double Time(int index) => firstSampleTime + index * sampleInterval;
            int start = Math.Min(min, max);
            int end = Math.Max(min, max);
            values[EnSweepAnalyzerParameter.Minimum] = samples[min];
            values[EnSweepAnalyzerParameter.Maximum] = samples[max];
            values[EnSweepAnalyzerParameter.PeakPeak] = samples[max] - samples[min];
            values[EnSweepAnalyzerParameter.TimeMinimum] = Time(min);
            values[EnSweepAnalyzerParameter.TimeMaximum] = Time(max);
            values[EnSweepAnalyzerParameter.Slope] = Slope(samples, start, end, 0, sampleInterval);
            values[EnSweepAnalyzerParameter.Slope1090] = Slope(samples, start, end, 0.1, sampleInterval);
            values[EnSweepAnalyzerParameter.Slope2080] = Slope(samples, start, end, 0.2, sampleInterval);
            values[EnSweepAnalyzerParameter.Slope3070] = Slope(samples, start, end, 0.3, sampleInterval);
            values[EnSweepAnalyzerParameter.Area] = area;
            return values;
        }

        /// <summary>
        /// The paired pulse ratios of the second region of interest to the first, in thousandths.
        /// </summary>
        public static Dictionary<EnSweepAnalyzerParameter, double> PairedPulse(Dictionary<EnSweepAnalyzerParameter, double> first, Dictionary<EnSweepAnalyzerParameter, double> second)
        {
            return new Dictionary<EnSweepAnalyzerParameter, double>
            {
                { EnSweepAnalyzerParameter.PairedPulseMinimum, Ratio(first, second, EnSweepAnalyzerParameter.Minimum) },
                { EnSweepAnalyzerParameter.PairedPulseMaximum, Ratio(first, second, EnSweepAnalyzerParameter.Maximum) },
                { EnSweepAnalyzerParameter.PairedPulsePeakPeak, Ratio(first, second, EnSweepAnalyzerParameter.PeakPeak) },
                { EnSweepAnalyzerParameter.PairedPulseTimeMinimum, Ratio(first, second, EnSweepAnalyzerParameter.TimeMinimum) },
                { EnSweepAnalyzerParameter.PairedPulseTimeMaximum, Ratio(first, second, EnSweepAnalyzerParameter.TimeMaximum) },
                { EnSweepAnalyzerParameter.PairedPulseSlope, Ratio(first, second, EnSweepAnalyzerParameter.Slope) },
                { EnSweepAnalyzerParameter.PairedPulseSlope1090, Ratio(first, second, EnSweepAnalyzerParameter.Slope1090) },
                { EnSweepAnalyzerParameter.PairedPulseSlope2080, Ratio(first, second, EnSweepAnalyzerParameter.Slope2080) },
                { EnSweepAnalyzerParameter.PairedPulseSlope3070, Ratio(first, second, EnSweepAnalyzerParameter.Slope3070) },
                { EnSweepAnalyzerParameter.PairedPulseArea, Ratio(first, second, EnSweepAnalyzerParameter.Area) },
            };
        }

        private static double Ratio(Dictionary<EnSweepAnalyzerParameter, double> first, Dictionary<EnSweepAnalyzerParameter, double> second, EnSweepAnalyzerParameter parameter)
        {
            return second[parameter] / first[parameter] * 1000;
        }

        /// <summary>
        /// The slope (µV/s) of the edge from sample <paramref name="start"/> to <paramref name="end"/>
        /// between the levels <paramref name="fraction"/> and 1 - fraction of the edge's height.
        /// </summary>
        private static double Slope(double[] samples, int start, int end, double fraction, double sampleInterval)
        {
            if (end == start)
            {
                return 0;
            }

            double low = samples[start] + fraction * (samples[end] - samples[start]);
            double high = samples[start] + (1 - fraction) * (samples[end] - samples[start]);
            double lowTime = CrossingTime(samples, start, end, low);
            double highTime = CrossingTime(samples, start, end, high);
            return highTime == lowTime ? 0 : (high - low) / ((highTime - lowTime) * sampleInterval) * 1e6;
        }

        /// <summary>
        /// The first time (in samples, interpolated) at which the edge reaches <paramref name="level"/>.
        /// </summary>
        private static double CrossingTime(double[] samples, int start, int end, double level)
        {
            bool rising = samples[end] >= samples[start];
            for (int i = start; i < end; i++)
            {
                bool reached = rising ? samples[i + 1] >= level : samples[i + 1] <= level;
                if (reached)
                {
                    double step = samples[i + 1] - samples[i];
                    return i + (step == 0 ? 1 : (level - samples[i]) / step);
                }
            }

            return end;
        }
    }
}

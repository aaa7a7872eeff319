/*
 * Keeps the chart data and summary figures for an analyzer display and raises a change notice for
 * each property it updates. Timestamped min, max and peak-to-peak samples come in through
 * AddAnalyzerData, or whole series are replaced through the Add…ValuesData methods;
 * AddAnalyzerData also tracks the overall extremes and when they occurred. Separate calls update
 * the averages, the FFT spectrum and the visible time window; currentTimestamp links
 * SetCurrentTimestamp to the two SetXAxisRange methods. ExportTraces writes the series as a
 * tab-separated table, pairing points by index across the three series. Voltages are divided by
 * 1000 wherever they are shown in mV.
 */
using ExampleUserControls.Utilities;
using MathNet.Numerics.IntegralTransforms;
using TellaNo;
using SciChart.Charting.Model.DataSeries;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace ExampleUserControls.DataAnalyzerDisplay
{
    public class DataAnalyzerParameterDisplayViewModel : TraceDisplayViewModelBase
    {
        /// <summary>
        /// NaN means no sample has been seen yet. The constructor and ClearAllData set it, and
        /// AddAnalyzerData then takes the first incoming minimum as the starting extreme.
        /// </summary>
        private double overallMinValue;
        public double OverallMinValue
        {
            get
            {
                return overallMinValue;
            }
            set
            {
                overallMinValue = value;
                OnChanged("OverallMinValue");
                OnChanged("OverallMinValueString");
            }
        }

        private double overallMinTime;
        public double OverallMinTime
        {
            get
            {
                return overallMinTime;
            }
            set
            {
                overallMinTime = value;
                OnChanged("OverallMinTime");
            }
        }

        public string OverallMinValueString
        {
            get
            {
                if (double.IsNaN(overallMinValue))
                {
                    return "Total Min: N/A";
                }
                // For example, a minimum of -1500 at 2.34 s is shown as "Total Min: 2.3s
                // -1.500mV".
                return $"Total Min: {this.OverallMinTime:F1}s {overallMinValue / 1000:F3}mV";
            }
        }

        private double overallMaxTime;
        public double OverallMaxTime
        {
            get
            {
                return overallMaxTime;
            }
            set
            {
                overallMaxTime = value;
                OnChanged("OverallMaxTime");
            }
        }

        private double overallMaxValue;
        
        public double OverallMaxValue
        {
            get
            {
                return overallMaxValue;
            }
            set
            {
                overallMaxValue = value;
                OnChanged("OverallMaxValue");
                OnChanged("OverallMaxValueString");
            }
        }

        public string OverallMaxValueString
        {
            get
            {
                if (double.IsNaN(overallMaxValue))
                {
                    return "Total Max: N/A";
                }
                return $"Total Max: {this.OverallMaxTime:F1}s {overallMaxValue / 1000:F3}mV";
            }
        }

        private IDataSeries<double, double> maxSeries;
        private IDataSeries<double, double> minSeries;
        private IDataSeries<double, double> peakPeakSeries;


        /// <summary>
        /// Timestamp in microseconds. SetCurrentTimestamp sets it, the SetXAxisRange methods read
        /// it, and SetXAxisRangeFromZero and ClearAllData reset it to 0.
        /// </summary>
        private long currentTimestamp;

        public IDataSeries<double, double> MaxValues
        {
            get
            {
                return maxSeries;
            }
            set
            {
                maxSeries = value;
                OnChanged("MaxValues");
            }
        }

        public IDataSeries<double, double> MinValues
        {
            get
            {
                return minSeries;
            }
            set
            {
                minSeries = value;
                OnChanged("MinValues");
            }
        }

        private IDataSeries<double, double> fftValues;
        public IDataSeries<double, double> FftValues
        {
            get
            {
                return fftValues;
            }
            set
            {
                fftValues = value;
                OnChanged("FftValues");
            }
        }

        public IDataSeries<double, double> PeakPeakValues
        {
            get
            {
                return peakPeakSeries;
            }
            set
            {
                peakPeakSeries = value;
                OnChanged("PeakPeakValues");
            }
        }

        private decimal averageMinValue;

        public decimal AverageMinValue
        {
            get
            {
                return this.averageMinValue;
            }
            set
            {
                this.averageMinValue = value;
                this.OnChanged("AverageMinValue");
                this.OnChanged("MinValueInMilliV");
            }
        }

        public string MinValueInMilliV
        {
            get
            {
                // Decimal division keeps the exact digits and no format is applied, so 1234 is
                // shown as "1.234 mV" and 1000 as "1 mV".
                return $"{this.averageMinValue / 1000} mV";
            }
        }

        private decimal averageMaxValue;

        public decimal AverageMaxValue
        {
            get
            {
                return this.averageMaxValue;
            }
            set
            {
                this.averageMaxValue = value;
                this.OnChanged("AverageMaxValue");
                OnChanged("MaxValueInMilliV");
            }
        }

        public string MaxValueInMilliV
        {
            get
            {
                return $"{this.averageMaxValue / 1000} mV";
            }
        }
        private decimal averagePeakPeakValue;

        public decimal AveragePeakPeakValue
        {
            get
            {
                return this.averagePeakPeakValue;
            }
            set
            {
                this.averagePeakPeakValue = value;
                this.OnChanged("AveragePeakPeakValue");
                OnChanged("PeakPeakValueInMilliV");

            }
        }

        public string PeakPeakValueInMilliV
        {
            get
            {
                return $"{this.averagePeakPeakValue / 1000} mV";
            }
        }
        /// <summary>
        /// These flags are only stored and announced for binding. No method here reads them.
        /// </summary>
        private bool isMinTraceVisible;
        private bool isMaxTraceVisible;
        private bool isPeakPeakTraceVisible;
        public bool IsMinTraceVisible
        {
            get
            {
                return this.isMinTraceVisible;
            }
            set
            {
                this.isMinTraceVisible = value;
                this.OnChanged("IsMinTraceVisible");
            }
        }

        public bool IsMaxTraceVisible
        {
            get
            {
                return this.isMaxTraceVisible;
            }
            set
            {
                this.isMaxTraceVisible = value;
                this.OnChanged("IsMaxTraceVisible");
            }
        }

        public bool IsPeakPeakTraceVisible
        {
            get
            {
                return this.isPeakPeakTraceVisible;
            }
            set
            {
                this.isPeakPeakTraceVisible = value;
                this.OnChanged("IsPeakPeakTraceVisible");
            }
        }

        private double frequencyOfMax;
        public double FrequencyOfMax
        {
            get
            {
                return this.frequencyOfMax;
            }
            set
            {
                this.frequencyOfMax = value;
                this.OnChanged("FrequencyOfMax");
            }
        }
        /// <summary>
        /// Resetting both extremes to NaN makes the next AddAnalyzerData call start the overall min
        /// and max again from its first sample. The two setters also refresh the summary strings to
        /// "N/A".
        /// </summary>
        public void ClearAllData()
        {
            currentTimestamp = 0;
            MinValues.Clear();
            MaxValues.Clear();
            PeakPeakValues.Clear();
            FftValues.Clear();
            OverallMinValue = double.NaN;
            OverallMaxValue = double.NaN;
        }

        public DataAnalyzerParameterDisplayViewModel() : base()
        {
            minSeries = new XyDataSeries<double, double>();
            maxSeries = new XyDataSeries<double, double>();
            peakPeakSeries = new XyDataSeries<double, double>();
            // The initial window spans 0 to 10 s until SetCurrentTimestamp or a SetXAxisRange
            // method replaces it.
            xAxisRange = new DoubleRange(0, 10);
            currentTimestamp = 0;
            fftValues = new XyDataSeries<double, double>();
            OverallMinValue = double.NaN;
            OverallMaxValue = double.NaN;
        }

        /// <summary>
        /// Each of the three value lists in values must have at least as many entries as
        /// voltageDataTimestamps, because they are indexed by the same j. Points are appended, so
        /// earlier data stays in the series.
        /// </summary>
        public void AddAnalyzerData(List<long> voltageDataTimestamps, VoltageDataLists values)

        {
            for (int j = 0; j < voltageDataTimestamps.Count; j++)
            {
                // The raw timestamp in microseconds is divided by 1,000,000 into seconds, keeping
                // the fraction. The same value is used as X for all three series and for the
                // extreme times.
                double timeInSeconds = voltageDataTimestamps[j] / 1000000.0;

                this.MinValues.Append(timeInSeconds, values.minValues[j]);

                this.MaxValues.Append(timeInSeconds, values.maxValues[j]);

                PeakPeakValues.Append(timeInSeconds, values.peakPeakValues[j]);

                // The first sample after a reset seeds the extreme unconditionally, because any
                // comparison with NaN is false and would never replace it.
                if(double.IsNaN(overallMinValue)) {
                    OverallMinValue = values.minValues[j];
                    this.OverallMinTime = timeInSeconds; 
                } else {
                    // A strict comparison keeps the earliest time when the same minimum occurs
                    // again.
                    if (values.minValues[j] < overallMinValue)
                    {
                        OverallMinValue = values.minValues[j];
                        this.OverallMinTime = timeInSeconds;
                    }
                }



                if (double.IsNaN(overallMaxValue))
                {
                    this.OverallMaxValue = values.maxValues[j];
                    this.OverallMaxTime = timeInSeconds;
                } else
                {
                    // A strict comparison here too keeps the time of the first occurrence of an
                    // equal maximum.
                    if (values.maxValues[j] > overallMaxValue)
                    {
                        OverallMaxValue = values.maxValues[j];
                        this.OverallMaxTime = timeInSeconds;
                    }
                }
            }
        }

        /// <summary>
        /// The visible window has a width of xAxisRangeInSeconds and ends at ts. For example, ts =
        /// 25,000,000 µs with a range of 10 gives 15 to 25 s, while ts = 4,000,000 gives 0 to 4 s
        /// because the lower bound is clamped at zero.
        /// </summary>
        public void SetCurrentTimestamp(long ts, decimal xAxisRangeInSeconds)
        {
            currentTimestamp = ts;
            double upperBoundInS = ts / 1000000.0;
            double lowerBoundInSec = upperBoundInS > (double)xAxisRangeInSeconds ? upperBoundInS - (double)xAxisRangeInSeconds : 0.0;
            // The existing range object is changed in place rather than assigned, so the
            // XAxisRange notice is raised by hand on the next line.
            xAxisRange.SetMinMax(lowerBoundInSec, upperBoundInS);
            this.OnChanged("XAxisRange");
        }

        public void SetVoltageRange(int min, int max)
        {
            // The range object is created on the first call and reused after that, so the same
            // instance is passed through each later notice.
            if (voltageRange == null)
            {
                voltageRange = new DoubleRange(min, max);
            }
            else
            {
                voltageRange.SetMinMax(min, max);
            }

            OnChanged("VoltageRange");
        }

        public void SetXAxisRange(decimal range)
        {
            // The window starts at the current time and runs for range seconds. For example,
            // currentTimestamp = 5,000,000 with range 10 gives 5 to 15 s. The sum is worked out in
            // decimal before it is converted.
            IRange<double> axisRange = new DoubleRange(currentTimestamp / 1000000.0, (double)(range + (decimal)currentTimestamp / 1000000));
            this.XAxisRange = axisRange;
        }

        public void SetXAxisRangeFromZero(decimal range)
        {
            IRange<double> axisRange = new DoubleRange(0.0, (double)(range + (decimal)currentTimestamp / 1000000));
            // The old timestamp has already been used for the upper bound above, so it is reset
            // only after the range is built.
            currentTimestamp = 0;
            this.XAxisRange = axisRange;
        }

        public void AddMinValuesData(IList<double> xvalues, IList<double> yvalues) {


            // The whole series is replaced. Empty input leaves it cleared, and Append is not
            // called with empty lists.
            MinValues.Clear();
            if(xvalues.Count > 0)
            {
                this.MinValues.Append(xvalues, yvalues);
            }
            

        }
            public void AddMaxValuesData(IList<double> xvalues, IList<double> yvalues)
        {
            MaxValues.Clear();
            if(xvalues.Count > 0)
            {
                this.MaxValues.Append(xvalues, yvalues);
            }
            
        }

        public void AddPeakPeakValuesData(IList<double> xvalues, IList<double> yvalues)
        {
            PeakPeakValues.Clear();
            if(xvalues.Count > 0)
            {
                this.PeakPeakValues.Append(xvalues, yvalues);
            }

        }
    
        /// <summary>
        /// Converting double to decimal throws OverflowException for NaN, infinity or values
        /// outside the decimal range.
        /// </summary>
        public void AddAverageData(AverageVoltageValues averageVals)
        {

            AverageMinValue = (decimal)averageVals.AverageMinValue;
            AverageMaxValue = (decimal)averageVals.AverageMaxValue;
            AveragePeakPeakValue = (decimal)averageVals.AveragePeakPeakValue;

        }

        /// <summary>
        /// Adds FFT data to graph and stores the frequency of the maximum
        /// </summary>
        /// <param name="data">FFT values of the analyzed signal</param>
        /// <param name="sampleRate">Sample Rate of the signal acquisition</param>
        /// <returns>Frequency of maximum</returns>
        public double AddFftData(Complex[] data, decimal sampleRate)
        {
            // If data has fewer than two elements, the loop does not run and the method returns 0
            // as the frequency.
            double max = Double.MinValue;
            double frequencyOfMax = 0;
            int N = data.Length;
            double[] freq = Fourier.FrequencyScale(N, (double)sampleRate);
            FftValues.XValues.Clear();
            FftValues.YValues.Clear();
            // Only the first N/2 bins are used. For these, FrequencyScale gives non-negative
            // frequencies of i·sampleRate/N. For example, N = 8 at a rate of 1000 plots 0, 125,
            // 250 and 375 Hz.
            for (int i = 0; i < (N / 2); i++)
            {
                double val = data[i].Magnitude / 1000.0;
               
                // The plotted value is also scaled by 2/N as a one-sided amplitude, while the
                // search for the peak compares the unscaled val. Both have the same order, so the
                // chosen bin is the same.
                FftValues.Append(freq[i], val * (2.0 / data.Length));
                // Strict greater-than keeps the lowest frequency when several bins share the peak.
                if (val > max)
                {
                    max = val;
                    frequencyOfMax = freq[i];
                }
            }
           
            

            this.FrequencyOfMax = frequencyOfMax;
      
            return frequencyOfMax;

        }

        /// <summary>
        /// StreamWriter creates the file or overwrites an existing one. The interpolated numbers
        /// use the current culture, so the decimal separator can differ between machines.
        /// </summary>
        public void ExportTraces(string filePath)
        {
            
            var values = CreateExportValues();
            using (var sw = new System.IO.StreamWriter(filePath))
            {
                //write table header - first line
                var header = "Time\tMin\tMax\tP-P";
                sw.WriteLine(header);

                //write units - second line
                var unitLine = "[s]\t[mV]\t[mV]\t[mV]";
                sw.WriteLine(unitLine);

                foreach (var value in values)
                {
                    var line = $"{value.Item1:F2}\t{value.Item2 / 1000.0:F3}\t{value.Item3 / 1000.0:F3}\t{value.Item4 / 1000.0:F3}";
                    sw.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// The Min series gives the row count and the time column. The Max and PeakPeak series need
        /// at least as many points, or the index access throws.
        /// </summary>
        private List<Tuple<double, double, double, double>> CreateExportValues()
        {
            List<Tuple<double, double, double, double>> values = new List<Tuple<double, double, double, double>>();
            

            for (int i = 0; i < MinValues.XValues.Count; i++)
            {
                var t = Tuple.Create(MinValues.XValues[i], MinValues.YValues[i], MaxValues.YValues[i], PeakPeakValues.YValues[i]);
                values.Add(t);
            }

            return values;
        }

    }

}

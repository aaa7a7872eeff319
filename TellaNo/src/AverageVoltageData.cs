/*
 * Keeps one latest set of averaged min, max and peak-to-peak values per integer key, with that
 * set's timestamp held in a parallel dictionary under the same key. Add inserts both entries the
 * first time a key appears and overwrites them afterwards, so each key holds only its most recent
 * reading.
 */
using System.Collections.Generic;

namespace TellaNo
{
    public class AverageVoltageData
    {
        public Dictionary<int, AverageVoltageValues> AverageData { get; set; }

        public Dictionary<int, long> AverageDataTimestamps { get; set; }

        public AverageVoltageData()
        {
            AverageData = new Dictionary<int, AverageVoltageValues>();
            AverageDataTimestamps = new Dictionary<int, long>();
        }

        public bool IsEmpty()
        {
            return AverageData.Count == 0;
        }

        /// <summary>
        /// maxValue and peakValue go to AverageMaxValue and AveragePeakPeakValue; the peak value is
        /// stored as passed, not computed from min and max.
        /// </summary>
        public void Add(int key, long timestamp, int averageMinValue, int maxValue, int peakValue)
        {
            if (!AverageData.ContainsKey(key))
            {
                AverageData.Add(key, new AverageVoltageValues(averageMinValue, maxValue, peakValue));
                AverageDataTimestamps.Add(key, timestamp);
            }
            else
            {
                // Updates mutate the existing AverageVoltageValues object rather than replacing
                // it, so any held reference to it sees the new values.
                AverageData[key].AverageMinValue = averageMinValue;
                AverageData[key].AverageMaxValue = maxValue;
                AverageData[key].AveragePeakPeakValue = peakValue;
                AverageDataTimestamps[key] = timestamp;
            }
        }
    }

    public class AverageVoltageValues
    {
        public AverageVoltageValues(int minValue, int maxValue, int peakValue)
        {
            AverageMinValue = minValue;
            AverageMaxValue = maxValue;
            AveragePeakPeakValue = peakValue;
        }

        public int AverageMinValue { get; set; }
        public int AverageMaxValue { get; set; }
        public int AveragePeakPeakValue { get; set; }
    }
}

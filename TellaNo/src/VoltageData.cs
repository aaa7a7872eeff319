/*
 * Accumulates a history of min and max readings per integer key, appending each reading to per-key
 * lists and its timestamp to a parallel list, so index i in one matches index i in the other.
 * VoltageDataLists derives peak-to-peak as max minus min on every append. Add creates a key's
 * lists on first use.
 */
using System.Collections.Generic;
using System.Linq;

namespace TellaNo
{
    public class VoltageData
    {
        public Dictionary<int, VoltageDataLists> VoltageDataLists { get; set; }

        public Dictionary<int, List<long>> VoltageDataTimestamps { get; set; }

        /// <summary>
        /// Reads only each key's final timestamp and returns the largest, or 0 when there are no
        /// keys; lists {5, 9} and {7} give 9.
        /// </summary>
        public long LastTimestamp
        {
            get
            {
                long lastTimestamp = 0;
                foreach (KeyValuePair<int, List<long>> channelTimestamps in VoltageDataTimestamps)
                {
                    if (channelTimestamps.Value.Last() > lastTimestamp)
                    {
                        lastTimestamp = channelTimestamps.Value.Last();
                    }
                }

                return lastTimestamp;
            }
        }

        public VoltageData()
        {
            VoltageDataLists = new Dictionary<int, VoltageDataLists>();
            VoltageDataTimestamps = new Dictionary<int, List<long>>();
        }

        public void Add(int key, long timestamp, int minValue, int maxValue)
        {
            if (!VoltageDataLists.ContainsKey(key))
            {
                VoltageDataLists.Add(key, new VoltageDataLists());
                VoltageDataTimestamps.Add(key, new List<long>());
            }

            VoltageDataLists[key].Add(minValue, maxValue);
            VoltageDataTimestamps[key].Add(timestamp);
        }

        /// <summary>
        /// Emptiness is judged by each key's minValues list, so this is true both with no keys and
        /// with keys holding no readings.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (KeyValuePair<int, VoltageDataLists> channel in VoltageDataLists)
            {
                if (channel.Value.minValues.Count > 0)
                    return false;
            }

            return true;
        }
    }

    public class VoltageDataLists
    {
        public List<int> minValues { get; set; }

        public List<int> maxValues { get; set; }

        public List<int> peakPeakValues { get; set; }

        public VoltageDataLists()
        {
            minValues = new List<int>();
            maxValues = new List<int>();
            peakPeakValues = new List<int>();
        }

        /// <summary>
        /// Min 3 and max 10 append 3, 10 and 7, keeping the three lists the same length.
        /// </summary>
        public void Add(int minValue, int maxValue)
        {
            minValues.Add(minValue);
            maxValues.Add(maxValue);
            peakPeakValues.Add(maxValue - minValue);
        }
    }
}

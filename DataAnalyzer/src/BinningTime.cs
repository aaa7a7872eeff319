/*
 * Pairs a binning interval in milliseconds with the label shown for it. ToString returns the label
 * so lists display it, and GetFromTime maps a stored interval back to a list entry.
 */
using System.Collections.Generic;

namespace DataAnalyzer
{
    public class BinningTime
    {
        /// <summary>
        /// Interavl in ms
        /// </summary>
        public int Interval { get; set; }

        public string DisplayString { get; set; }

        public BinningTime(int interval, string displayString)
        {
            Interval = interval;
            DisplayString = displayString;
        }

        public override string ToString()
        {
            return DisplayString;
        }

        /// <summary>
        /// Searches the list in order for the first entry whose Interval equals binningTime
        /// exactly; returns null when none matches, e.g. 150 against the standard list.
        /// </summary>
        public static BinningTime GetFromTime(int binningTime, List<BinningTime> availableBinningTimes)
        {
            foreach (BinningTime p in availableBinningTimes)
            {
                if (binningTime == p.Interval)
                {
                    return p;
                }
            }

            return null;
        }
    }
}

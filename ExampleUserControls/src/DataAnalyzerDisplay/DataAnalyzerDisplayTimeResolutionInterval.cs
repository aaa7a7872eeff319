/*
 * Builds a time-interval selector from a fixed list of seven millisecond values, each paired with
 * a label from "10 s" to "2 h", and hands that list to the base class through TimeRange. The
 * constructor picks the starting entry by exact value match and falls back to the 10000 ms entry.
 */
using System;
using System.Collections.Generic;
using ExampleUserControls.Utilities;

namespace ExampleUserControls.DataAnalyzerDisplay
{
    public class DataAnalyzerDisplayTimeResolutionInterval : TimeResolutionIntervalBase
    {
        private const decimal DefaultTimeRange = 10000.0M;

        private List<Tuple<decimal, string>> timeRange;

        protected override List<Tuple<decimal, string>> TimeRange
        {
            get
            {
                return timeRange;
            }
        }

        public DataAnalyzerDisplayTimeResolutionInterval()
            : this(DefaultTimeRange)
        {
        }

        /// <summary>
        /// Returns a new instance of a TimeResolutionInterval initialized to the time represented by the specific string
        /// </summary>
        /// <param name="timeValueInMilliSeconds">Time value in milliseconds</param>
        private DataAnalyzerDisplayTimeResolutionInterval(decimal timeValueInMilliSeconds)
        {
            timeBaseFactor = 1000;
            // Each instance fills its own list, so one selector never changes another selector's
            // entries.
            timeRange = new List<Tuple<decimal, string>>();
            timeRange.Add(new Tuple<decimal, string>(10000.0M, "10 s"));
            timeRange.Add(new Tuple<decimal, string>(30000.0M, "30 s"));
            timeRange.Add(new Tuple<decimal, string>(60000.0M, "1 min"));
            timeRange.Add(new Tuple<decimal, string>(300000.0M, "5 min"));
            timeRange.Add(new Tuple<decimal, string>(900000.0M, "15 min"));
            timeRange.Add(new Tuple<decimal, string>(3600000.0M, "1 h"));
            timeRange.Add(new Tuple<decimal, string>(7200000.0M, "2 h"));
            // The public constructor always passes 10000, which matches the first entry, so
            // actualTimeRange starts at 0. An unlisted value such as 45000 finds -1 and falls back
            // to that same index.
            int index = timeRange.FindIndex(time => time.Item1 == timeValueInMilliSeconds);
            this.actualTimeRange = index < 0
                                       ? this.timeRange.FindIndex(time => time.Item1 == DefaultTimeRange)
                                       : index;
        }
    }
}

/*
 * Base for a selectable list of time steps, held by a subclass as (scaled value, label) pairs in
 * ascending order, together with an index marking the current step. Values are stored multiplied
 * by timeBaseFactor and divided back when read as seconds, so the subclass must set the factor
 * before ActualValueInSeconds is used. Selection changes by exact value or label, by one step at a
 * time, or by adding a new step, after which the index is found again by its stored value.
 */
using System.Collections.Generic;

namespace ExampleUserControls.Utilities
{
    public abstract class TimeResolutionIntervalBase
    {
        /// <summary>
        /// Multiplier between seconds and stored values; decimal division by zero throws, so it
        /// must be non-zero before ActualValueInSeconds is read.
        /// </summary>
        protected int timeBaseFactor;

        protected int actualTimeRange;

        protected abstract List<System.Tuple<decimal, string>> TimeRange { get; }

        public decimal ActualValueInSeconds
        {
            get
            {
                // With timeBaseFactor 1000, a stored 5 reads as 0.005 s.
                return this.TimeRange[this.actualTimeRange].Item1 / this.timeBaseFactor;
            }
            set
            {
                // Scales the seconds back up before the exact match, e.g. 0.005 s × 1000 = 5;
                // values with no matching step are ignored.
                var timeIndex = this.TimeRange.FindIndex(time => time.Item1 == value * this.timeBaseFactor);
                if (timeIndex > -1)
                {
                    this.actualTimeRange = timeIndex;
                }
            }
        }

        public double ActualValueInSecondsD
        {
            get
            {
                return (double)this.ActualValueInSeconds;
            }
        }

        public string ActualDescription
        {
            get
            {
                return this.TimeRange[actualTimeRange].Item2;
            }
            set
            {
                var timeIndex = this.TimeRange.FindIndex(time => time.Item2 == value);
                if (timeIndex > -1)
                {
                    this.actualTimeRange = timeIndex;
                }

            }
        }

        public bool HasPredecessor
        {
            get
            {
                return this.actualTimeRange > 0;
            }
        }

        public bool HasSuccessor
        {
            get
            {
                return this.actualTimeRange < this.TimeRange.Count - 1;
            }
        }

        public void Decrement()
        {
            if (this.actualTimeRange > 0)
            {
                this.actualTimeRange -= 1;
            }
        }

        public void Increment()
        {
            if (this.actualTimeRange < this.TimeRange.Count - 1)
            {
                this.actualTimeRange += 1;
            }
        }

        /// <summary>
        /// Compares against the stored values, which are already scaled; this is why AddTimeRange
        /// passes the scaled value here.
        /// </summary>
        public bool ContainsTimeValueInSeconds(decimal value)
        {
            return this.TimeRange.FindIndex(time => time.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return this.TimeRange.FindIndex(time => time.Item2 == description) > -1;
        }

        /// <summary>
        /// The new value is scaled by timeBaseFactor before storing; duplicates or blank descriptions are
        /// refused and false is returned.
        /// </summary>
        public bool AddTimeRange(decimal timeValueInSeconds, string description)
        {
            if (timeValueInSeconds < 0 || string.IsNullOrWhiteSpace(description))
            {
                return false;
            }
            var timeValueScaled = timeValueInSeconds * this.timeBaseFactor;
            if(this.ContainsTimeValueInSeconds(timeValueScaled) || this.ContainsDescription(description))
            {
                return false;
            }
            // store the value for reselecting in list
            var actualStoredValue = this.TimeRange[actualTimeRange].Item1;

            // Inserting before the first larger stored value keeps the list ascending. Add and
            // Insert change whatever list the TimeRange getter returns, so the new step persists
            // only if that getter returns the same instance each time.
            var index = this.TimeRange.FindIndex(time => timeValueScaled < time.Item1);

            if (index == -1) //larger than any other
            {
                this.TimeRange.Add(new System.Tuple<decimal, string>(timeValueScaled, description));
            }
            else
            {
                this.TimeRange.Insert(index, new System.Tuple<decimal, string>(timeValueScaled, description));
            }

            // index could have been changed: reselect value from stored values
            this.actualTimeRange = this.TimeRange.FindIndex(time => time.Item1 == actualStoredValue);

            return true;
        }

        /// <summary>
        /// Same effect as assigning ActualDescription: an unknown label leaves the selection
        /// unchanged.
        /// </summary>
        public void SelectTimeRange(string description)
        {
            var index = this.TimeRange.FindIndex(time => time.Item2 == description);
            if(index > -1)
            {
                this.actualTimeRange = index;
            }
        }

        public List<string> GetAllDescriptions()
        {
            List<string> timeRangeDescriptions = new List<string>();
            this.TimeRange.ForEach(time => timeRangeDescriptions.Add(time.Item2));
            return timeRangeDescriptions;
        }

        public override string ToString()
        {
            return this.ActualDescription;
        }
    }
}

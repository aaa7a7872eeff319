/*
 * Holds an ordered table of signed voltage steps in microvolts, from -5 V up to +2 V with no zero
 * entry, and a cursor that marks the selected step. Each entry carries the value, a display label,
 * a unit name and the number of microvolts per unit, and every getter reads the entry under the
 * cursor. The cursor moves by exact value or label, by one step up or down, or to the entry
 * nearest another instance's value. Lookups that find nothing leave it unchanged. New entries can
 * be inserted in sorted position, after which the cursor is found again by value.
 */
using System;
using System.Collections.Generic;

namespace ExampleUserControls.Utilities
{
    public class LowerVoltageRanges
    {
        /// <summary>
        /// Entries are (microvolts, label, unit, microvolts per unit), ascending by value;
        /// Increment, Decrement and the sorted insert in AddVoltage rely on that order. Dividing
        /// the value by the factor gives the number shown in the label, e.g. -500000 / 1000 = -500
        /// mV.
        /// </summary>
        private List<Tuple<int, string, string, int>> voltageRange =
            new List<Tuple<int, string, string, int>>
                {
                    new Tuple<int, string, string, int>(-5000000, "-5 V", "V", 1000000),
                    new Tuple<int, string, string, int>(-2000000, "-2 V", "V", 1000000),
                    new Tuple<int, string, string, int>(-1000000, "-1 V", "V", 1000000),
                    new Tuple<int, string, string, int>(-500000, "-500 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(-200000, "-200 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(-100000, "-100 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(-50000, "-50 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(-20000, "-20 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(-10000, "-10 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(-5000, "-5 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(-2000, "-2 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(-1000, "-1 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(-500, "-500 µV", "µV", 1),
                    new Tuple<int, string, string, int>(-200, "-200 µV", "µV", 1),
                    new Tuple<int, string, string, int>(-100, "-100 µV", "µV", 1),
                    new Tuple<int, string, string, int>(-50, "-50 µV", "µV", 1),
                    new Tuple<int, string, string, int>(-20, "-20 µV", "µV", 1),
                    new Tuple<int, string, string, int>(-10, "-10 µV", "µV", 1),
                    new Tuple<int, string, string, int>(-5, "-5 µV", "µV", 1),
                    new Tuple<int, string, string, int>(-2, "-2 µV", "µV", 1),
                    new Tuple<int, string, string, int>(-1, "-1 µV", "µV", 1),
                    new Tuple<int, string, string, int>(1, "+1 µV", "µV", 1),
                    new Tuple<int, string, string, int>(2, "+2 µV", "µV", 1),
                    new Tuple<int, string, string, int>(5, "+5 µV", "µV", 1),
                    new Tuple<int, string, string, int>(10, "+10 µV", "µV", 1),
                    new Tuple<int, string, string, int>(20, "+20 µV", "µV", 1),
                    new Tuple<int, string, string, int>(50, "+50 µV", "µV", 1),
                    new Tuple<int, string, string, int>(100, "+100 µV", "µV", 1),
                    new Tuple<int, string, string, int>(200, "+200 µV", "µV", 1),
                    new Tuple<int, string, string, int>(500, "+500 µV", "µV", 1),
                    new Tuple<int, string, string, int>(1000, "+1 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(2000, "+2 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(5000, "+5 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(10000, "+10 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(20000, "+20 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(50000, "+50 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(100000, "+100 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(200000, "+200 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(500000, "+500 mV", "mV", 1000),
                    new Tuple<int, string, string, int>(1000000, "+1 V", "V", 1000000),
                    new Tuple<int, string, string, int>(2000000, "+2 V", "V", 1000000),
                };

        /// <summary>
        /// Looked up by value rather than by index, so it still resolves after AddVoltage has
        /// inserted entries before it.
        /// </summary>
        private const int DefaultVoltageResolutionInterval = -100;
        /// <summary>
        /// Index of the selected entry in voltageRange; every Actual* getter indexes with it, so it
        /// must stay within 0..Count-1.
        /// </summary>
        private int actualVoltage;

        public int ActualValueInMicroVolt
        {
            get
            {
                return this.voltageRange[actualVoltage].Item1;
            }
            set
            {
                // Only an exact match moves the selection; setting 300, for example, finds no
                // entry, and the previous step stays selected.
                int index = this.voltageRange.FindIndex(volt => volt.Item1 == value);
                if (index > -1)
                {
                    this.actualVoltage = index;
                }
            }
        }

        public string ActualDescription
        {
            get
            {
                return this.voltageRange[actualVoltage].Item2;
            }
            set
            {
                int index = this.voltageRange.FindIndex(volt => volt.Item2 == value);
                if (index > -1)
                {
                    this.actualVoltage = index;
                }
            }
        }

        public string ActualUnit
        {
            get
            {
                return this.voltageRange[actualVoltage].Item3;
            }
        }

        /// <summary>
        /// Microvolts per displayed unit: 1000000 for V, 1000 for mV and 1 for µV.
        /// </summary>
        public int ActualUnitFactor
        {
            get
            {
                return this.voltageRange[actualVoltage].Item4;
            }
        }

        /// <summary>
        /// True unless the lowest entry is selected, i.e. whenever Decrement would move the cursor.
        /// </summary>
        public bool HasPredecessor
        {
            get
            {
                return this.actualVoltage > 0;
            }
        }

        public bool HasSuccessor
        {
            get
            {
                return this.actualVoltage < this.voltageRange.Count - 1;
            }
        }

        public LowerVoltageRanges() : this(DefaultVoltageResolutionInterval)
        {
        }

        public LowerVoltageRanges(int voltageValueInMicrovolt)
        {
            // An exact value match is required; 0 is not in the table, so new
            // LowerVoltageRanges(0) starts at -100 µV.
            var foundIndex = this.voltageRange.FindIndex(volt => volt.Item1 == voltageValueInMicrovolt);

            //if there is no matching voltage value => set to default
            this.actualVoltage = foundIndex < 0 ?
                                    this.voltageRange.FindIndex(volt => volt.Item1 == DefaultVoltageResolutionInterval) :
                                    foundIndex;
        }

        public void Decrement()
        {
            if (this.actualVoltage > 0)
            {
                this.actualVoltage -= 1;
            }
        }

        public void Increment()
        {
            // Stops at the last entry, so further increments at +2 V do nothing.
            if (this.actualVoltage < this.voltageRange.Count - 1)
            {
                this.actualVoltage += 1;
            }
        }

        public bool ContainsVoltageValueInMicrovolt(int value)
        {
            return this.voltageRange.FindIndex(volt => volt.Item1 == value) > -1;
        }

        public bool ContainsDescription(string description)
        {
            return this.voltageRange.FindIndex(volt => volt.Item2 == description) > -1;
        }

        public bool AddVoltage(int voltageValueInMicrovolt, string description, string unit, int factor)
        {
            // Accepts only non-negative values, non-blank labels and units, and a factor of at
            // least 1; the next check refuses duplicates by value or by label.
            if (voltageValueInMicrovolt < 0 || string.IsNullOrWhiteSpace(description) || string.IsNullOrWhiteSpace(unit) || factor < 1)
            {
                return false;
            }
            if (this.ContainsVoltageValueInMicrovolt(voltageValueInMicrovolt) || this.ContainsDescription(description))
            {
                return false;
            }
            // store the value for reselecting in list
            var actualValueInMicrovolt = this.voltageRange[actualVoltage].Item1;

            // Finds the first entry larger than the new value; inserting there keeps the table
            // ascending. Adding 300 to the default table lands between +200 µV and +500 µV and
            // shifts every later index by one.
            var index = this.voltageRange.FindIndex(volt => voltageValueInMicrovolt < volt.Item1);

            if (index == -1) //larger than any other
            {
                this.voltageRange.Add(new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
            }
            else
            {
                this.voltageRange.Insert(index, new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
            }

            // index could have been changed: reselect value from stored values
            this.actualVoltage = this.voltageRange.FindIndex(volt => volt.Item1 == actualValueInMicrovolt);

            return true;
        }

        public void SetToNearestResolutionIntervalOf(LowerVoltageRanges voltageResolutionInterval)
        {
            // Values below 1 µV first select the default -100 µV entry; the nearest-value search
            // below still runs for every input and sets the final selection.
            if (voltageResolutionInterval.ActualValueInMicroVolt < 1)
            {
                // default (can occur at startup)
                this.actualVoltage = this.voltageRange.FindIndex(volt => volt.Item1 == DefaultVoltageResolutionInterval);
            }

            int minDif = int.MaxValue;
            for (int i = 0; i < this.voltageRange.Count; i++)
            {
                // Picks the entry with the smallest absolute distance to the other instance's
                // value, and the strict < keeps the lower entry on a tie. For 300 µV, +200
                // (distance 100) beats +500 (distance 200), giving +200 µV. For 150 µV, +100 and
                // +200 are both 50 away, and +100 wins.
                if (Math.Abs(this.voltageRange[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt) < minDif)
                {
                    this.actualVoltage = i;
                    minDif = Math.Abs(this.voltageRange[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt);
                }
            }
        }

        /// <summary>
        /// Shows the label of the selected entry, e.g. "-100 µV" after default construction.
        /// </summary>
        public override string ToString()
        {
            return this.ActualDescription;
        }



        /// <summary>
        /// Changes the operand in place and returns the same instance, so v++ and ++v both leave v
        /// on the next step and both expressions refer to that same object.
        /// </summary>
        public static LowerVoltageRanges operator ++(LowerVoltageRanges voltageResolution)
        {
            voltageResolution.Increment();
            return voltageResolution;
        }

        public static LowerVoltageRanges operator --(LowerVoltageRanges voltageResolution)
        {
            voltageResolution.Decrement();
            return voltageResolution;
        }
    }
}

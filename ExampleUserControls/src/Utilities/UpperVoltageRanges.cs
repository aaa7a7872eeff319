/*
 * Keeps an ascending table of signed voltage steps in microvolts, from -2 V up to +5 V with no
 * zero entry, plus an index that marks the chosen step. Each entry pairs the value with a label, a
 * unit name and the microvolts per unit, and the Actual* getters read the entry at that index. The
 * index moves on an exact value or label match, by single steps, or to the entry closest to
 * another instance's value. Searches that match nothing leave it where it was. AddVoltage inserts
 * entries in order and then finds the chosen step again by its value.
 */
using System;
using System.Collections.Generic;

namespace ExampleUserControls.Utilities
{
    public class UpperVoltageRanges
    {
        /// <summary>
        /// Each tuple is (microvolts, label, unit, microvolts per unit), sorted ascending; stepping
        /// and the insert position in AddVoltage depend on this order. Value divided by factor
        /// reproduces the label's number, e.g. 2000000 / 1000000 = +2 V.
        /// </summary>
        private List<Tuple<int, string, string, int>> voltageRange =
            new List<Tuple<int, string, string, int>>
                {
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
                    new Tuple<int, string, string, int>(5000000, "+5 V", "V", 1000000)
                };

        /// <summary>
        /// The fallback step, found by value rather than by position, so inserts before it do not
        /// break the lookup.
        /// </summary>
        private const int DefaultVoltageResolutionInterval = 100;
        /// <summary>
        /// Position of the chosen entry in voltageRange; all Actual* getters index with it, so it
        /// has to remain within 0..Count-1.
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
                // Requires an exact match; assigning 300, for example, matches nothing, and the
                // current step is kept.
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
        /// How many microvolts one displayed unit holds: 1000000 for V, 1000 for mV, 1 for µV.
        /// </summary>
        public int ActualUnitFactor
        {
            get
            {
                return this.voltageRange[actualVoltage].Item4;
            }
        }

        public bool HasPredecessor
        {
            get
            {
                return this.actualVoltage > 0;
            }
        }

        /// <summary>
        /// False only when the last entry is chosen: +5 V, or a larger value that AddVoltage has
        /// appended.
        /// </summary>
        public bool HasSuccessor
        {
            get
            {
                return this.actualVoltage < this.voltageRange.Count - 1;
            }
        }

        public UpperVoltageRanges() : this(DefaultVoltageResolutionInterval)
        {
        }

        public UpperVoltageRanges(int voltageValueInMicrovolt)
        {
            // Only an exact value is found; 0 has no entry, so new UpperVoltageRanges(0) begins at
            // +100 µV.
            var foundIndex = this.voltageRange.FindIndex(volt => volt.Item1 == voltageValueInMicrovolt);

            //if there is no matching voltage value => set to default
            this.actualVoltage = foundIndex < 0 ?
                                    this.voltageRange.FindIndex(volt => volt.Item1 == DefaultVoltageResolutionInterval) :
                                    foundIndex;
        }

        public void Decrement()
        {
            // Cannot go below the first entry, so stepping down at -2 V has no effect.
            if (this.actualVoltage > 0)
            {
                this.actualVoltage -= 1;
            }
        }

        public void Increment()
        {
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
            // Rejects negative values, blank labels or units and factors under 1; the following
            // check also rejects a value or label already present.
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

            // The first entry above the new value marks the insert position, which keeps ascending
            // order. Adding 7000000 finds no larger entry, so the index is -1 and the step is
            // appended after +5 V.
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

        public void SetToNearestResolutionIntervalOf(UpperVoltageRanges voltageResolutionInterval)
        {
            // Inputs below 1 µV first select the +100 µV fallback; the closest-value loop below
            // still runs for every input and decides the final step.
            if (voltageResolutionInterval.ActualValueInMicroVolt < 1)
            {
                // default (can occur at startup)
                this.actualVoltage = this.voltageRange.FindIndex(volt => volt.Item1 == DefaultVoltageResolutionInterval);
            }

            int minDif = int.MaxValue;
            for (int i = 0; i < this.voltageRange.Count; i++)
            {
                // Keeps the entry closest in absolute terms to the other instance's value, and the
                // strict < keeps the earlier entry on a tie. For -300 µV, -200 (distance 100)
                // beats -500 (distance 200). For -150 µV, -200 and -100 are both 50 away, and -200
                // is kept because it comes first.
                if (Math.Abs(this.voltageRange[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt) < minDif)
                {
                    this.actualVoltage = i;
                    minDif = Math.Abs(this.voltageRange[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt);
                }
            }
        }

        public override string ToString()
        {
            return this.ActualDescription;
        }

        /// <summary>
        /// Steps the operand itself and returns that same object, so prefix and postfix use both
        /// leave the variable on the next step.
        /// </summary>
        public static UpperVoltageRanges operator ++(UpperVoltageRanges voltageResolution)
        {
            voltageResolution.Increment();
            return voltageResolution;
        }

        public static UpperVoltageRanges operator --(UpperVoltageRanges voltageResolution)
        {
            voltageResolution.Decrement();
            return voltageResolution;
        }
    }
}

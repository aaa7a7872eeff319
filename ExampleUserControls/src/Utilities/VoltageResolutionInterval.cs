using System;
using System.Collections.Generic;

namespace ExampleUserControls.Utilities
{
    /// <summary>
    /// Holds one position in a fixed ascending ladder of voltage ranges; every getter reads the
    /// entry at that position, so it must stay a valid index.
    /// </summary>
    public class VoltageResolutionInterval
    {
        private const int DefaultVoltageResolutionInterval = 100;
        /// <summary>
        /// Each entry is value in microvolts, display text, unit and microvolts per unit. The list
        /// must stay sorted ascending by value, because stepping, AddVoltage and nearest-match all
        /// rely on that order. Example: "±5 mV" is 5000 µV with factor 1000, so it shows as 5 mV.
        /// </summary>
        private List<Tuple<int, string, string, int>> voltageRange = new List<Tuple<int, string, string, int>>()
                                                                    {
                                                                        new Tuple<int, string, string, int>(1, "±1 µV", "µV", 1),
                                                                        new Tuple<int, string, string, int>(2, "±2 µV", "µV", 1),
                                                                        new Tuple<int, string, string, int>(5, "±5 µV", "µV", 1),
                                                                        new Tuple<int, string, string, int>(10, "±10 µV", "µV", 1),
                                                                        new Tuple<int, string, string, int>(20, "±20 µV", "µV", 1),
                                                                        new Tuple<int, string, string, int>(50, "±50 µV", "µV", 1),
                                                                        new Tuple<int, string, string, int>(100, "±100 µV", "µV", 1),
                                                                        new Tuple<int, string, string, int>(200, "±200 µV", "µV", 1),
                                                                        new Tuple<int, string, string, int>(500, "±500 µV", "µV", 1),
                                                                        new Tuple<int, string, string, int>(1000, "±1 mV", "mV", 1000),
                                                                        new Tuple<int, string, string, int>(2000, "±2 mV", "mV", 1000),
                                                                        new Tuple<int, string, string, int>(5000, "±5 mV", "mV", 1000),
                                                                        new Tuple<int, string, string, int>(10000, "±10 mV", "mV", 1000),
                                                                        new Tuple<int, string, string, int>(20000, "±20 mV", "mV", 1000),
                                                                        new Tuple<int, string, string, int>(50000, "±50 mV", "mV", 1000),
                                                                        new Tuple<int, string, string, int>(100000, "±100 mV", "mV", 1000),
                                                                        new Tuple<int, string, string, int>(200000, "±200 mV", "mV", 1000),
                                                                        new Tuple<int, string, string, int>(500000, "±500 mV", "mV", 1000),
                                                                        new Tuple<int, string, string, int>(1000000, "±1 V", "V", 1000000),
                                                                        new Tuple<int, string, string, int>(2000000, "±2 V", "V", 1000000),
                                                                        new Tuple<int, string, string, int>(5000000, "±5 V", "V", 1000000),
                                                                    };

        private int actualVoltage;

        /// <summary>
        /// Gets or sets a value of the actual voltage value in microvolts
        /// </summary>
        public int ActualValueInMicroVolt
        {
            get
            {
                return voltageRange[actualVoltage].Item1;
            }

            set
            {
                // An unknown value is ignored and the current position is kept, so assigning a
                // value not in the list never throws.
                int index = voltageRange.FindIndex(volt => volt.Item1 == value);
                if (index > -1)
                {
                    this.actualVoltage = index;
                }
            }
        }

        /// <summary>
        /// Gets or sets the description of the actual voltage interval
        /// </summary>
        public string ActualDescription
        {
            get
            {
                return voltageRange[actualVoltage].Item2;
            }

            set
            {
                // Matches the exact display text, including the ± sign and unit spacing; any other
                // text leaves the position unchanged.
                int index = voltageRange.FindIndex(volt => volt.Item2 == value);
                if (index > -1)
                {
                    this.actualVoltage = index;
                }
            }
        }

        /// <summary>
        /// Gets the current string representing the unit
        /// </summary>
        public string ActualUnit
        {
            get
            {
                return voltageRange[actualVoltage].Item3;
            }
        }

        /// <summary>
        /// Gets the factor between the lowest voltage unit and the current voltage unit
        /// </summary>
        public int ActualUnitFactor
        {
            get
            {
                return voltageRange[actualVoltage].Item4;
            }
        }

        /// <summary>
        /// Gets a value indicating if the voltage range has a predecessor to the current voltage interval
        /// </summary>
        public bool HasPredecessor
        {
            get
            {
                // Equals the guard in Decrement, so callers can disable the down step exactly when
                // Decrement would do nothing.
                return actualVoltage > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating if the voltage range has a successor to the current voltage interval
        /// </summary>
        public bool HasSuccessor
        {
            get
            {
                // Equals the guard in Increment.
                return actualVoltage < voltageRange.Count - 1;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VoltageResolutionInterval"/> class.
        /// </summary>
        public VoltageResolutionInterval()
            : this(DefaultVoltageResolutionInterval)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VoltageResolutionInterval"/> class.
        /// </summary>
        /// <param name="voltageValueInMicrovolt">The voltage in microvolt that this instance will be initialized with</param>
        public VoltageResolutionInterval(int voltageValueInMicrovolt)
        {
            // A value not in the list falls back to 100 µV rather than failing. If the default
            // were removed from the list, both lookups would return -1 and every getter would
            // throw.
            int index = voltageRange.FindIndex(volt => volt.Item1 == voltageValueInMicrovolt);
            actualVoltage = index < 0
                                ? voltageRange.FindIndex(volt => volt.Item1 == DefaultVoltageResolutionInterval)
                                : index;
        }

        /// <summary>
        /// Decrements the current voltage interval by one step.
        /// </summary>
        public void Decrement()
        {
            // Clamps at the smallest range; stepping past the end is a silent no-op, not an error.
            if (actualVoltage > 0)
            {
                actualVoltage--;
            }
        }

        /// <summary>
        /// Increment the current voltage interval by one step.
        /// </summary>
        public void Increment()
        {
            if (actualVoltage < voltageRange.Count - 1)
            {
                actualVoltage++;
            }
        }

        /// <summary>
        /// Determines if the current VoltageResolutionRange can be set to the value
        /// as defined as parameter
        /// </summary>
        /// <param name="value">Value which shall be checked to as possible value</param>
        /// <returns>True, value can be set; otherwise false</returns>
        public bool ContainsVoltageValueInMicrovolt(int value)
        {
            return voltageRange.FindIndex(volt => volt.Item1 == value) > -1;
        }

        /// <summary>
        /// Determines if the  current VoltageReolutionRange contains the specified description.
        /// </summary>
        /// <param name="description">Description which shall be checked for]</param>
        /// <returns>True, description was found; otherwise false</returns>
        public bool ContainsDescription(string description)
        {
            return voltageRange.FindIndex(volt => volt.Item2 == description) > -1;
        }

        /// <summary>
        /// Inserts a new voltage value into the range of possible voltage values.
        /// </summary>
        /// <param name="voltageValueInMicrovolt">Voltage in microvolt</param>
        /// <param name="description">Description which shall be shown to the user</param>
        /// <param name="unit">Current unit which shall be used</param>
        /// <param name="factor">Factor of the lowest unit to the current on</param>
        /// <returns>True, if the insert was successful; otherwise false.</returns>
        public bool AddVoltage(int voltageValueInMicrovolt, string description, string unit, int factor)
        {
            // check valid parameters
            if (voltageValueInMicrovolt < 0 || string.IsNullOrWhiteSpace(description) || string.IsNullOrWhiteSpace(unit) || factor < 1)
            {
                return false;
            }

            // check duplicates
            if (ContainsVoltageValueInMicrovolt(voltageValueInMicrovolt) || ContainsDescription(description))
            {
                return false;
            }

            // Remember the current value, because inserting below it shifts its index.
            int actualValueInMicrovolt = voltageRange[actualVoltage].Item1;
            // The first larger entry is the insertion point, which keeps the list sorted; if none
            // is larger, the new entry goes at the end.
            int index = voltageRange.FindIndex(volt => voltageValueInMicrovolt < volt.Item1);
            if (index == -1)
            {
                this.voltageRange.Add(new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
            }
            else
            {
                this.voltageRange.Insert(index, new Tuple<int, string, string, int>(voltageValueInMicrovolt, description, unit, factor));
            }

            // Restores the position to the same voltage it had before the insert.
            actualVoltage = voltageRange.FindIndex(volt => volt.Item1 == actualValueInMicrovolt);

            return true;
        }

        /// <summary>
        /// Sets the voltage resolution interval to an existing interval between min and max interval which corresponds
        /// most to the new value
        /// </summary>
        /// <param name="voltageResolutionInterval">Interval which has to be transformed in this instance</param>
        public void SetToNearestResolutionIntervalOf(VoltageResolutionInterval voltageResolutionInterval)
        {
            // A non-positive source value resets to the 100 µV default instead of searching.
            if (voltageResolutionInterval.ActualValueInMicroVolt < 1)
            {
                this.actualVoltage = voltageRange.FindIndex(volt => volt.Item1 == DefaultVoltageResolutionInterval);
                return;
            }

            int diff = int.MaxValue;

            for (int i = 0; i < this.voltageRange.Count; i++)
            {
                // Strict less-than keeps the lower entry on a tie. Example: 150 µV is 50 away from
                // both 100 and 200, so 100 is chosen.
                if (Math.Abs(this.voltageRange[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt) < diff)
                {
                    this.actualVoltage = i;
                    diff = Math.Abs(this.voltageRange[i].Item1 - voltageResolutionInterval.ActualValueInMicroVolt);
                }
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return ActualDescription;
        }

        /// <summary>
        /// Prefix increment operator
        /// </summary>
        /// <param name="voltageResolution">Voltage resolution interval which shall be incremented</param>
        /// <returns>Incremented voltage resolution interval</returns>
        public static VoltageResolutionInterval operator ++(VoltageResolutionInterval voltageResolution)
        {
            // Changes the operand itself and returns the same instance, so x++ and ++x both alter
            // x and return the same object.
            voltageResolution.Increment();
            return voltageResolution;
        }

        /// <summary>
        /// Prefix decrement operator
        /// </summary>
        /// <param name="voltageResolution">Voltage resolution interval which shall be decremented</param>
        /// <returns>Decremented voltage resolution interval</returns>
        public static VoltageResolutionInterval operator --(VoltageResolutionInterval voltageResolution)
        {
            voltageResolution.Decrement();
            return voltageResolution;
        }
    }
}

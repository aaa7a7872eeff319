/*
 * Stores a unit, an integer exponent and one or more integer values, which are parsed from and
 * written to XML attributes and text. A measurement is either single-valued (set with SetValue,
 * read with Value) or a series (set with SetValues, read with Values). The setters and Value guard
 * against mixing the two modes. SetUnit turns the Unit attribute text into an EnUnit, and
 * UnitString turns it back.
 */
using System;
using System.Collections.Generic;

namespace GrapheneCalibIO
{
    public class Measurement
    {
        private const string VpD = "VpD";
        public enum EnUnit
        {
            Unknown = 0,
            Volt = 1,
            Ampere,
            VoltPerDigit,
            AmperePerVolt,
            One,
            Digits
        }

        public EnUnit Unit { get; private set; }

        public int Exponent { get; }

        public int Value
        {
            get
            {
                // Only exactly one stored value counts, so an empty series throws as well.
                if (Values.Count == 1)
                {
                    return Values[0];
                }
                throw new InvalidOperationException("Measurement is not a single value");
            }
        }

        public List<int> Values { get; private set; }

        public string UnitString
        {
            get
            {
                var unit = string.Empty;
                // On a round trip, "Volt per Digit" and "VpD" both read as VoltPerDigit but are
                // written back as "VpD". An unrecognized unit is written as "N/A".
                switch (Unit)
                {
                    case EnUnit.Unknown:
                        unit = "N/A";
                        break;
                    case EnUnit.Volt:
                        unit = "V";
                        break;
                    case EnUnit.Ampere:
                        unit = "A";
                        break;
                    case EnUnit.VoltPerDigit:
                        unit = VpD;
                        break;
                    case EnUnit.AmperePerVolt:
                        unit = "Ampere per Volt";
                        break;
                    case EnUnit.One:
                        unit = "1";
                        break;
                    case EnUnit.Digits:
                        unit = "digits";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                return unit;
            }
        }

        public Measurement(string unit, int exponent)
        {
            Values = new List<int>();
            SetUnit(unit);
            Exponent = exponent;
        }

        /// <summary>
        /// Matching is exact and case-sensitive. A null attribute (a missing Unit) or any other
        /// text falls to Unknown.
        /// </summary>
        private void SetUnit(string unitString)
        {
            switch (unitString)
            {
                case "V":
                    Unit = EnUnit.Volt;
                    break;
                case "A":
                    Unit = EnUnit.Ampere;
                    break;
                case "VpD":
                case "Volt per Digit":
                    Unit = EnUnit.VoltPerDigit;
                    break;
                case "Ampere per Volt":
                    Unit = EnUnit.AmperePerVolt;
                    break;
                case "1":
                    Unit = EnUnit.One;
                    break;
                case "digits":
                    Unit = EnUnit.Digits;
                    break;
                default:
                    Unit = EnUnit.Unknown;
                    break;
            }
        }

        public void SetValue(int v)
        {
            // Allowed on zero or one stored value: the first call adds the value, and later calls
            // overwrite index 0.
            if (Values.Count > 1)
            {
                throw new InvalidOperationException("Measurement is not a single value");
            }

            if (Values.Count == 0)
            {
                Values.Add(v);
            }
            else
            {
                Values[0] = v;
            }
        }

        public void SetValues(List<int> values)
        {
            // Refuses only when exactly one value is held, for example after SetValue(5). An empty
            // or multi-value measurement is replaced by a copy of the given list, so later changes
            // to the caller's list do not affect it.
            if (Values.Count == 1)
            {
                throw new InvalidOperationException("Measurement is a single value");
            }
            Values = new List<int>(values);
        }
    }
}

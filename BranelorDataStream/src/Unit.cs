/*
 * Describes physical units as an SI type from enUnit plus a power-of-ten exponent, and renders
 * them as display symbols such as "mV" or "kHz". A Unit stores only Type and Exponent, and Symbol
 * is recomputed on every read by GetSymbol. For most types GetSymbol joins a prefix from GetPrefix
 * to a fixed unit letter, while kg and sqm use their own tables. Equality, hashing and ToString
 * all work through Type, Exponent and Symbol, so two Unit objects holding the same pair compare
 * equal. IsValid keeps a separate table of allowed type and exponent pairs, which GetSymbol does
 * not consult.
 */
using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// Available Types
    /// </summary>
    public enum enUnit
    {
        /// <summary>
        /// No Unit
        /// </summary>
        NoUnit,
        /// <summary>
        /// The symbol is saved as a string
        /// </summary>
        Symbol,
        /// <summary>
        /// Second
        /// </summary>
        s,
        /// <summary>
        /// Meter
        /// </summary>
        m,
        /// <summary>
        /// Mass in Kilogram
        /// </summary>
        kg,
        /// <summary>
        /// Ampere
        /// </summary>
        A,
        /// <summary>
        /// Temperature in Kelvin (°K)
        /// </summary>
        K,
        /// <summary>
        /// Amount of substance (Mol)
        /// </summary>
        mol,
        /// <summary>
        /// Lichtstaerke (Candela)
        /// </summary>
        cd,
        /// <summary>
        /// Voltage (Volt)
        /// </summary>
        V,
        /// <summary>
        /// Resistance (Ohm)
        /// </summary>
        ohm,
        /// <summary>
        /// Leitwert (Siemens)
        /// </summary>
        S,
        /// <summary>
        /// Frequency (Hertz)
        /// </summary>
        Hz,
        /// <summary>
        /// Square-Meter
        /// </summary>
        sqm,
        /// <summary>
        /// Liter
        /// </summary>
        l,
        /// <summary>
        /// Bits per second
        /// </summary>
        Bps,
        /// <summary>
        /// Gravity
        /// </summary>
        g,
        /// <summary>
        /// Degree per second
        /// </summary>
        DegreePerSecond,
        /// <summary>
        /// Other names of the units above (same values)
        /// </summary>
        Unknown = NoUnit,
        /// <summary>
        /// These aliases carry the same numeric values as the members they name, so a switch on
        /// enUnit.UnitV takes the V branch and UnitRps takes the DegreePerSecond branch. They add
        /// no new unit types.
        /// </summary>
        UnitNone = NoUnit,
        Second = s,
        Volt = V,
        UnitV = V,
        UnitA = A,
        UnitG = g,
        UnitRps = DegreePerSecond
    }

    /// <summary>
    /// A scaling unit
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// Gets the Unit Type
        /// </summary>
        public enUnit Type { get; private set; }
        /// <summary>
        /// Gets the Unit Exponent
        /// </summary>
        public int Exponent { get; private set; }

        /// <summary>
        /// Gets the symbol
        /// </summary>
        public string Symbol { get { return GetSymbol(Type, Exponent); } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">Type</param>
        /// <param name="exponent">Exponent</param>
        public Unit(enUnit type, int exponent)
        {
            // Any type and exponent are stored as given. A pair outside the symbol tables, such as
            // (V, 1), reads back from Symbol as "Prefix ErrorV", because GetPrefix(1) falls to its
            // default case.
            Type = type;
            Exponent = exponent;
        }

        /// <summary>
        /// The source must not be null, since its Type and Exponent are read directly.
        /// </summary>
        public Unit(Unit unit)
        {
            Type = unit.Type;
            Exponent = unit.Exponent;
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public Unit()
        {
            // NoUnit with exponent 0, whose Symbol is the text "NoUnit".
            Type = enUnit.NoUnit;
            Exponent = 0;
        }

        /// <summary>
        /// Copies the UNit from Unit
        /// </summary>
        /// <param name="unit"></param>
        public void Copy(Unit unit)
        {
            // Overwrites both fields in place, so this instance's Symbol, Equals result and
            // GetHashCode change to match the source. The unit argument must not be null.
            Type = unit.Type;
            Exponent = unit.Exponent;
        }

        /// <summary>
        /// returns the symbol of a unit combination string
        /// </summary>
        /// <param name="type">SI Type</param>
        /// <param name="exponent">Exponent of 10</param>
        /// <returns>symbol</returns>
        private static string GetSymbol(enUnit type, int exponent)
        {
            // The result starts empty, so a case with no assignment returns an empty string. This
            // covers Symbol, and kg with an exponent outside its table.
            var str = "";
            switch (type) {
                case enUnit.NoUnit:
                    str = "NoUnit";
                    break;
                case enUnit.Symbol:
                    break;
                case enUnit.s:
                    str = GetPrefix(exponent) + type;
                    break;
                case enUnit.m:
                    // s, m, Bps and DegreePerSecond append the enum member's name through its
                    // ToString. For example, m at exponent -3 gives "mm" and Bps at exponent 3
                    // gives "kBps".
                    str = GetPrefix(exponent) + type;
                    break;
                case enUnit.kg:
                    // kg uses its own table because the exponent is counted relative to kilograms:
                    // -3 yields "g", -6 yields "mg" and 0 yields "Kg". Any exponent that is not
                    // listed leaves the result empty.
                    switch (exponent) {
                        case -12:
                            str = "ng";
                            break;
                        case -9:
                            str = "µg";
                            break;
                        case -6:
                            str = "mg";
                            break;
                        case -3:
                            str = "g";
                            break;
                        case 0:
                            str = "Kg";
                            break;
                        case 3:
                            str = "Mg";
                            break;
                    }

                    break;
                case enUnit.A:
                    // These types append a fixed symbol to the prefix, so A at -6 gives "µA". ohm
                    // uses the "Ω" sign, so exponent 3 gives "kΩ".
                    str = GetPrefix(exponent) + "A";
                    break;
                case enUnit.K:
                    str = GetPrefix(exponent) + "K";
                    break;
                case enUnit.mol:
                    str = GetPrefix(exponent) + "mol";
                    break;
                case enUnit.cd:
                    str = GetPrefix(exponent) + "cd";
                    break;
                case enUnit.V:
                    str = GetPrefix(exponent) + "V";
                    break;
                case enUnit.ohm:
                    str = GetPrefix(exponent) + "Ω";
                    break;
                case enUnit.S:
                    str = GetPrefix(exponent) + "S";
                    break;
                case enUnit.Hz:
                    str = GetPrefix(exponent) + "Hz";
                    break;
                case enUnit.sqm:
                    // GetPrefix is not used for square metres because the exponent applies to the
                    // area: -6 maps to "mm²" (a millimetre squared) and -4 maps to "cm²". Any
                    // other exponent yields "Unit Error".
                    switch (exponent) {
                        case -12:
                            str = "µm²";
                            break;
                        case -6:
                            str = "mm²";
                            break;
                        case -4:
                            str = "cm²";
                            break;
                        case 0:
                            str = "m²";
                            break;
                        default:
                            str = "Unit Error";
                            break;
                    }

                    break;
                case enUnit.l:
                    str = GetPrefix(exponent) + "l";
                    break;
                case enUnit.Bps:
                    str = GetPrefix(exponent) + type;
                    break;
                case enUnit.g:
                    // This type also renders as "g" at exponent 0, which is the same text kg gives
                    // at -3. The two units still differ in Equals because their Type differs.
                    str = GetPrefix(exponent) + "g";
                    break;
                case enUnit.DegreePerSecond:
                    str = GetPrefix(exponent) + type;
                    break;
            }

            return str;
        }

        /// <summary>
        /// returns the prefix for the exponent of 10
        /// </summary>
        /// <param name="exponent">exponent of 10</param>
        /// <returns>prefix</returns>
        private static string GetPrefix(int exponent)
        {
            var exp = exponent;
            string str;

            // Offsetting the exponent by 12 makes the cases start at 0. Exponent -3 gives 9 and
            // "m", -12 gives 0 and "p", and 3 gives 15 and "k". An unlisted exponent such as 1
            // gives 13 and falls through to "Prefix Error".
            switch (exp + 12) {
                case 0:
                    str = "p";
                    break;
                case 3:
                    str = "n";
                    break;
                case 6:
                    str = "µ";
                    break;
                case 9:
                    str = "m";
                    break;
                case 10:
                    str = "c";
                    break;
                case 11:
                    str = "d";
                    break;
                case 12:
                    // Exponent 0 yields no prefix, so the bare unit symbol is used, as in "V".
                    str = "";
                    break;
                case 15:
                    str = "k";
                    break;
                case 18:
                    str = "M";
                    break;
                case 21:
                    str = "G";
                    break;
                default:
                    str = "Prefix Error";
                    break;
            }

            return str;
        }

        /// <summary>
        /// Checks if the unit type and exponent combination is valid.
        /// </summary>
        /// <param name="type">Enumeration of SI unit type</param>
        /// <param name="exponent">10^x exponent for unit</param>
        /// <returns></returns>
        private bool IsValid(enUnit type, int exponent)
        {
            // Returns true only for the pairs listed under each type, while NoUnit and Symbol
            // accept any exponent. V accepts -12, -9, -6, -3, -2, -1, 0 and 3, and Hz accepts -3
            // to 9 in steps of three. So (Hz, 6) is valid and (V, 6) is not.
            switch (type) {
                case enUnit.NoUnit:
                case enUnit.Symbol:
                    return true;
                case enUnit.s:
                case enUnit.A:
                case enUnit.V:
                case enUnit.S:
                    switch (exponent) {
                        case -12:
                        case -9:
                        case -6:
                        case -3:
                        case -2:
                        case -1:
                        case 0:
                        case 3:
                            return true;
                    }

                    break;
                case enUnit.m:
                case enUnit.mol:
                case enUnit.l:
                    switch (exponent) {
                        case -9:
                        case -6:
                        case -3:
                        case 0:
                            return true;
                    }

                    break;
                case enUnit.K:
                case enUnit.g:
                case enUnit.cd:
                case enUnit.DegreePerSecond:
                    // K, g, cd and DegreePerSecond allow only milli (-3) and the base unit (0).
                    if (exponent == -3 || exponent == 0)
                        return true;
                    break;
                case enUnit.sqm:
                    switch (exponent) {
                        case -12:
                            return true;
                        case -6:
                            return true;
                        case -4:
                            return true;
                        case 0:
                            return true;
                    }

                    break;
                case enUnit.kg:
                    switch (exponent) {
                        case -12:
                        case -9:
                        case -6:
                        case -3:
                        case 0:
                            return true;
                    }

                    break;
                case enUnit.ohm:
                case enUnit.Hz:
                    switch (exponent) {
                        case -3:
                        case 0:
                        case 3:
                        case 6:
                        case 9:
                            return true;
                    }

                    break;
                case enUnit.Bps:
                    switch (exponent) {
                        case 0:
                        case 3:
                        case 6:
                            return true;
                    }

                    break;
            }

            // A type with no case, or an exponent missing from its type's list, ends here as
            // invalid.
            return false;
        }

        /// <summary>
        /// Gets a presentation string of the unit
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // Gives the same text as Symbol, so new Unit(enUnit.Hz, 6) prints "MHz".
            return Symbol;
        }

        /// <summary>
        /// object method
        /// </summary>
        /// <param name="obj">Object</param>
        /// <returns>true/false</returns>
        public override bool Equals(object obj)
        {
            // Type and Exponent decide the result. The final Symbol comparison follows from them,
            // because Symbol is derived from those two fields alone.
            if (obj == null)
                return false;

            var unit = obj as Unit;
            if (unit == null)
                return false;
            if (Type != unit.Type) return false;
            if (Exponent != unit.Exponent) return false;
            return Symbol == unit.Symbol;
        }

        /// <summary>
        /// object method
        /// </summary>
        /// <param name="unit">Object</param>
        /// <returns>true/false</returns>
        public bool Equals(Unit unit)
        {
            // The cast makes the null test a plain reference check that bypasses the overloaded ==
            // operator.
            if ((object)unit == null)
                return false;
            if (Type != unit.Type) return false;
            if (Exponent != unit.Exponent) return false;
            return Symbol == unit.Symbol;
        }

        /// <summary>
        /// object method
        /// </summary>
        /// <returns>hash</returns>
        public override int GetHashCode()
        {
            // All three parts derive from Type and Exponent, so units that are equal under Equals
            // always produce the same hash.
            return Type.GetHashCode() ^ Exponent ^ Symbol.GetHashCode();
        }

        /// <summary>
        /// object method
        /// </summary>
        /// <param name="unit1">Unit 1</param>
        /// <param name="unit2">Unit 2</param>
        /// <returns>true/false</returns>
        public static bool operator ==(Unit unit1, Unit unit2)
        {
            // ReferenceEquals covers the same instance, and also the case where both sides are
            // null, which returns true.
            if (ReferenceEquals(unit1, unit2))
                return true;

            // Casting to object stops these null tests from calling this operator again, which
            // would recurse without end.
            if ((object)unit1 == null || (object)unit2 == null)
                return false;
            if (unit1.Type != unit2.Type) return false;
            if (unit1.Exponent != unit2.Exponent) return false;
            return unit1.Symbol == unit2.Symbol;
        }

        /// <summary>
        /// Operator !=.
        /// </summary>
        /// <param name="unit1">Unit 1</param>
        /// <param name="unit2">Unit 2</param>
        /// <returns>Result of not equals</returns>
        public static bool operator !=(Unit unit1, Unit unit2)
        {
            // This is the exact negation of ==, so null handling matches it: a null and a non-null
            // Unit are unequal.
            return !(unit1 == unit2);
        }
    }
}

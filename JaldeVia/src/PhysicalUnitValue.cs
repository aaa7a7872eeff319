using System;
using System.Xml;
using Branelor.Usb;
using Branelor.DataStream;
using System.Diagnostics.CodeAnalysis;

namespace JaldeVia
{
    /// <summary>
    ///        "Label": "Electrodes Min Range",
    ///        "RawValue" : 262144,
    ///        "Exponent" : -6,
    ///        "Unit"     : "V",
    ///        </summary>
    ///
    [ExcludeFromCodeCoverage]
    public class PhysicalUnitValue
    {
        /// <summary>
        /// Example value: raw 262144 with exponent -6 in volts.
        /// </summary>
        public string Label { get; set; }
        // "Electrodes Min Range";

        public int RawValue { get; set; }
        // 262144;

        public int Exponent { get; set; }
        // -6;

        public AnalogUnitEnumNet Unit { get; set; }
        // AnalogUnitEnumNet.Volt

        public string UnitString
        {
            // Any unit other than the three mapped ones shows as "N/A".
            get
            {
                string str = "N/A";
                switch (Unit)
                {
                    case AnalogUnitEnumNet.Volt:
                        str = "V";
                        break;
                    case AnalogUnitEnumNet.Ampere:
                        str = "A";
                        break;
                    case AnalogUnitEnumNet.Kelvin:
                        str = "K";
                        break;
                }

                return str;
            }
        }

        /// <summary>
        /// Raises value to the given power by walking the power's bits from the top, squaring each
        /// step and multiplying by value where a bit is set. A power of 0 gives 1 and a power of 1
        /// gives value; ScaleByPowerOfTen only passes a non-negative power.
        /// </summary>
        private static int IntPower(int value, int power)
        {
            if (power == 0) return 1;
            var result = 1;
            for (var j = power; j != 1; j >>= 1)
            {
                var i = 31;
                while ((j <<= 1) >= 0) i--;
                result = value;
                for (i -= 1; i > 0; i--)
                    result = result * result * ((j <<= 1) < 0 ? value : 1);
                return result;
            }

            return value;
        }

        /// <summary>
        /// Scales rawValue by ten to the power (targetExponent - exponent) and rounds to int. A
        /// negative difference divides instead, e.g. a difference of -1 turns 25 into 2.5.
        /// Math.Round on decimal rounds halves to even, so that 2.5 becomes 2.
        /// </summary>
        private static int ScaleByPowerOfTen(int targetExponent, int rawValue, int exponent)
        {
            for (var difference = targetExponent - exponent;; difference = 0)
            {
                decimal pow;
                if (difference < 0)
                    pow = 1.0m / IntPower(10, -difference);
                else
                    pow = IntPower(10, difference);
                return (int)Math.Round(rawValue * pow);
            }
        }

        public int GetValueInMicroUnits()
        {
            // An Exponent of 6 leaves RawValue unchanged.
            return ScaleByPowerOfTen(6, RawValue, Exponent);
        }

        public void Write(XmlWriter writer)
        {
            // Unit is not written, so after Read it keeps its default value.
            writer.WriteStartElement("PhysicalUnitValue");
            writer.WriteElementString("Label", Label);
            writer.WriteElementString("RawValue", RawValue.ToString());
            writer.WriteElementString("Exponent", Exponent.ToString());

            writer.WriteEndElement();
        }

        public void Read(XmlReader reader)
        {
            // Expects Label, RawValue and Exponent in exactly this order. The reader is left after
            // this element's end tag, ready for the next sibling.
            reader.ReadStartElement("PhysicalUnitValue");
            reader.MoveToContent();
            while (true)
            {
                Label = reader.ReadElementContentAsString("Label", string.Empty);
                reader.MoveToContent();
                RawValue = reader.ReadElementContentAsInt("RawValue", string.Empty);
                reader.MoveToContent();
                Exponent = reader.ReadElementContentAsInt("Exponent", string.Empty);
                reader.ReadEndElement();
                break;
            }
        }

        public int GetValueInPicoUnits()
        {
            // Works in int, so large raw values or exponent differences can exceed its range.
            return ScaleByPowerOfTen(12, RawValue, Exponent);
        }
    }
}

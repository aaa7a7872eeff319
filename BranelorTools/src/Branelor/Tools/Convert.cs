using System;
using System.Globalization;

namespace Branelor.Tools
{
    /// <summary>
    /// Conversions between text, decimal and integral representations.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Converts a time given as text, a number followed by a unit (s, ms, us, µs or ns), e.g. "50 ms",
        /// into a timestamp in microseconds.
        /// </summary>
        public static long Time(string time)
        {
            string text = time.Trim();
            int unitStart = text.Length;
            while (unitStart > 0 && char.IsLetter(text[unitStart - 1]))
            {
                unitStart--;
            }

            decimal value = decimal.Parse(text.Substring(0, unitStart).Trim(), CultureInfo.InvariantCulture);
            switch (text.Substring(unitStart))
            {
                case "s":
                    return (long)(value * 1000000m);
                case "ms":
                    return (long)(value * 1000m);
                case "us":
                case "µs":
                case "":
                    return (long)value;
                case "ns":
                    return (long)(value / 1000m);
                default:
                    throw new FormatException("Unknown time unit in \"" + time + "\"");
            }
        }

        /// <summary>
        /// Splits a decimal into an integral mantissa and a power of ten, value = mantissa * 10^exponent.
        /// </summary>
        /// <param name="value">The value to split.</param>
        /// <param name="maxFractionDigits">The number of fraction digits kept (the value is rounded to them);
        /// a negative number keeps all of them.</param>
        /// <returns>The mantissa and the exponent (0 or negative). Throws OverflowException if the mantissa exceeds a long.</returns>
        public static Tuple<long, int> DecimalFractionToLongExp(decimal value, int maxFractionDigits)
        {
            if (maxFractionDigits >= 0)
            {
                value = Math.Round(value, Math.Min(maxFractionDigits, 28));
            }

            int exponent = 0;
            while (value % decimal.One != decimal.Zero)
            {
                value *= 10m;
                exponent--;
            }

            return Tuple.Create(decimal.ToInt64(value), exponent);
        }
    }
}

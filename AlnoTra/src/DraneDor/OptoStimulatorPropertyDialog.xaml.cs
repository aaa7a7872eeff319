/*
 * Checks text from a WPF binding as a whole number in the inclusive range Min to Max, and reports
 * either the parse error or the allowed range.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace AlnoTra.DraneDor
{
    public class MinMaxValidationRule : ValidationRule
    {
        public long Min { private get; set; }
        public long Max { private get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            long number = 0;
            try
            {
                // Empty text skips parsing and stays 0, so it passes only when 0 lies between Min
                // and Max.
                if (((string) value).Length > 0)
                {
                    // Non-digit or overflowing text throws here, and the catch reports it.
                    number = long.Parse((String) value);
                }
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }
            if ((number < Min) || (number > Max))
            {
                return new ValidationResult(false,
                    "Please enter value in the range: " + Min + " - " + Max + ".");
            }
            return new ValidationResult(true, null);
        }
    }
}

namespace WelraTra.Helper.Extensions {
  using System;

  /// <summary>
  /// Extended Methods for Doubles.
  /// </summary>
  internal static class DoubleExtensions {
    /// <summary>
    /// Determines whether the double is valid or not.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    internal static bool IsValid(this double value) {
      // MaxValue and MinValue are rejected too, matching their use as markers for missing values.
      if (Double.IsNaN(value) || Double.IsInfinity(value) || Double.MaxValue.Equals(value) ||
          Double.MinValue.Equals(value)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Rounds the value to the nearest integer (midpoints to even).
    /// </summary>
    /// <param name="value">The value to round.</param>
    /// <returns>The rounded value.</returns>
    internal static double CompleteRound(this double value) {
      return Math.Round(value);
    }

    /// <summary>
    /// Rounds the value to the nearest integer using the given rounding mode.
    /// </summary>
    /// <param name="value">The value to round.</param>
    /// <param name="mode">The Rounding Mode.</param>
    /// <returns>The rounded value.</returns>
    internal static double CompleteRound(this double value, MidpointRounding mode) {
      return CompleteRound(value, 0, mode);
    }

    /// <summary>
    /// Rounds the value to the given number of decimals using the given rounding mode.
    /// </summary>
    /// <param name="value">The value to round.</param>
    /// <param name="decimals">The number of decimals</param>
    /// <param name="mode">The Rounding Mode.</param>
    /// <returns>The rounded value.</returns>
    internal static double CompleteRound(this double value, int decimals, MidpointRounding mode) {
      switch (mode) {
        case MidpointRounding.ToEven:
          return Math.Round(value, decimals);
        case MidpointRounding.AwayFromZero:
          // Math.Pow is exact for small whole powers of ten, but the decimal conversion overflows
          // when decimals is too large.
          var multiplier = Convert.ToDecimal(Math.Pow(10, decimals));
          var signo = Math.Sign(value);
          // Adding 0.5 with the sign of the value and then truncating rounds halves away from
          // zero, e.g. 2.345 with two decimals gives 234.5 + 0.5 = 235, truncated and divided back
          // to 2.35. Casting NaN, infinity or values outside the decimal range to decimal throws.
          return (double)(Decimal.Truncate(((decimal)value) * multiplier + (0.5M * signo)) / multiplier);
      }

      // Reached only for MidpointRounding values other than the two handled, which come back
      // unrounded.
      return value;
    }
  }
}

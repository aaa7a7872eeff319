namespace WelraTra.Helper {
  using System;
  using System.Linq;

  /// <summary>
  /// Methods for number operations.
  /// </summary>
  internal static class NumberUtilities {
    /// <summary>
    /// Constant for machine epsilon (1e-10).
    /// </summary>
    private const double Epsilon = 1e-10;

    /// <summary>
    /// Rounds the offset up to nearest snap interval step.
    /// </summary>
    /// <param name="offsetValue">The offset to round.</param>
    /// <param name="snapInterval">The snap interval step.</param>
    /// <returns>The rounded offset up value.</returns>
    internal static double RoundUp(double offsetValue, double snapInterval) {
      // Example: 7.3 with interval 2 gives Ceiling(3.65) * 2 = 8. A zero interval divides by zero
      // and yields NaN or infinity.
      return Math.Ceiling(offsetValue / snapInterval) * snapInterval;
    }

    /// <summary>
    /// Rounds the offset down to nearest snap interval step.
    /// </summary>
    /// <param name="offsetValue">The offset to round.</param>
    /// <param name="snapInterval">The snap interval step.</param>
    /// <returns>The rounded offset down value.</returns>
    internal static double RoundDown(double offsetValue, double snapInterval) {
      // Example: 7.3 with interval 2 gives Floor(3.65) * 2 = 6; negative offsets move away from
      // zero, e.g. -7.3 gives -8.
      return Math.Floor(offsetValue / snapInterval) * snapInterval;
    }

    /// <summary>
    /// Checks whether a value is a multiple of another value.
    /// </summary>
    /// <param name="valueToCheck">The value to check.</param>
    /// <param name="baseValue">The base value.</param>
    /// <returns>True if the valueToCheck is a multiple of the baseValue, otherwise false.</returns>
    internal static bool IsMultipleOf(double valueToCheck, double baseValue) {
      // A zero base would divide by zero, so it is never a multiple of anything, not even of zero.
      if (baseValue == 0) {
        return false;
      }

      // as the base value may be negative we need the absolute value of the
      // factor
      var factor = Math.Abs(valueToCheck / baseValue);

      // tolerance relative to the size of the factor
      var delta = Epsilon * factor;

      // factor may e.g. be 10.2, we need to check whether the fraction part is
      // too different from 0.0
      return Math.Abs(factor - Math.Round(factor)) <= delta;
    }
  }
}

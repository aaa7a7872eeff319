namespace WelraTra.Helper.Extensions {
  using System;

  /// <summary>
  /// Extensions for the common string class.
  /// </summary>
  internal static class StringExtensions {
    /// <summary>
    /// Determines whether the given string is null, empty or only spaces.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>True or False</returns>
    internal static bool IsBlank(this string value) {
      // Only the space character counts as blank; tabs and line breaks make the string non-blank.
      return String.IsNullOrEmpty(value) || String.Equals(value, new string(' ', value.Length));
    }
  }
}

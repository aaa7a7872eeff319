namespace WelraTra.Helper.Extensions {
  using System;
  using System.Reflection;

  /// <summary>
  /// Extended Methods for Assemblies.
  /// </summary>
  internal static class AssemblyExtensions {
    /// <summary>
    /// Gets the name of a given assembly. It is returning text before the
    /// first comma of the assembly full name.
    /// </summary>
    /// <param name="assembly">The assembly the name should be determined of.</param>
    /// <returns>The assembly name.</returns>
    internal static string Name(this Assembly assembly) {
      // A full name has the form "Name, Version=..., Culture=..., PublicKeyToken=...", so the text
      // before the first comma is the simple name.
      var commaPosition = assembly.FullName.IndexOf(",");
      // Substring throws when the full name has no comma, because IndexOf then returns -1.
      return assembly.FullName.Substring(0, commaPosition);
    }
  }
}

namespace WelraTra.Helper {
  using System;
  using System.Linq;
  using System.Reflection;

  /// <summary>
  /// Provides helper methods for C# Interfaces. More Informations at https://msdn.microsoft.com/en-us/library/87d83y5b.aspx
  /// </summary>
  internal static class InterfaceHelper {
    /// <summary>
    /// Copies all properties of the given type parameter (T0) from the first provided object to the second provided object.
    /// </summary>
    /// <typeparam name="T0">Any interface type.</typeparam>
    /// <param name="sourceOfProperites">The source of the properties, i.e. the object to copy the properties from.</param>
    /// <param name="targetOfProperities">The target of the properties, i.e. the object to copy the properties to.</param>
    public static void CopyInterfaceProperties<T0>(T0 sourceOfProperites, T0 targetOfProperities) {
      // Checking for an interface first limits the copy to the properties that T0 declares, not
      // those of the concrete class.
      ThrowExceptionOnTypeIsNotAnInterface<T0>();
      // GetProperties on an interface type returns only properties declared on that interface, not
      // those of the interfaces it inherits.
      PropertyInfo[] props = typeof(T0).GetProperties();
      foreach (PropertyInfo property in props) {
        // Read-only or write-only properties are skipped without notice.
        if (property.CanRead && property.CanWrite) {
          property.SetValue(targetOfProperities, property.GetValue(sourceOfProperites, null), null);
        }
      }
    }

    /// <summary>
    /// Checks whether the type parameter T0 represents an interface. If it does not, an Exception is thrown.
    /// </summary>
    /// <typeparam name="T0">Any type parameter.</typeparam>
    private static void ThrowExceptionOnTypeIsNotAnInterface<T0>() {
      if (!typeof(T0).IsInterface) {
        throw new Exception(
          string.Format("Unable to copy interface properties - type parameter {0} is not an interface",
            typeof(T0)));
      }
    }
  }
}

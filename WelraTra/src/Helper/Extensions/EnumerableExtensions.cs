namespace WelraTra.Helper.Extensions {
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Extended Methods for Enumerables.
  /// </summary>
  internal static class EnumerableExtensions {
    /// <summary>
    /// Tests whether a list is null or empty.
    /// </summary>
    /// <typeparam name="T0">The List type.</typeparam>
    /// <param name="list">The list.</param>
    /// <returns>True if the list is empty or null.</returns>
    internal static bool IsNullOrEmpty<T0>(this IEnumerable<T0> list) {
      // Count() walks the whole sequence when it is not a collection, and may enumerate a lazy
      // sequence a second time for the caller.
      return list == null || list.Count() == 0;
    }

    /// <summary>
    /// Performs an action for each element of the given enumerable.
    /// </summary>
    /// <typeparam name="T0">The List type.</typeparam>
    /// <param name="list">The list.</param>
    /// <param name="action">The action to be performed for each element.</param>
    internal static void ForEach<T0>(this IEnumerable<T0> list, Action<T0> action)
    {
      // A null sequence does nothing, whereas a null action throws once the sequence has elements.
      if (null == list)
      {
        return;
      }

      foreach (var key in list)
      {
        action(key);
      }
    }
  }
}

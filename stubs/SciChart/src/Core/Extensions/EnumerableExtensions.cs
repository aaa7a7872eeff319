// Stand-in for SciChart's EnumerableExtensions (SciChart.Core.Extensions), part of a chart library
// that no registry serves: removes the items of a collection that match a condition.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SciChart.Core.Extensions
{
    public static class EnumerableExtensions
    {
        public static void RemoveWhere<T>(this ICollection<T> collection, Predicate<T> match)
        {
            foreach (T item in collection.Where(i => match(i)).ToList())
            {
                collection.Remove(item);
            }
        }
    }
}

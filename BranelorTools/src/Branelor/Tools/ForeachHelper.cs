using System.Collections.Generic;

namespace Branelor.Tools
{
    /// <summary>
    /// Lets a foreach loop see the index of each element and whether it is the last one.
    /// </summary>
    public static class ForeachHelper
    {
        public sealed class Item<T>
        {
            public int Index { get; set; }

            public T Value { get; set; }

            public bool IsLast { get; set; }
        }

        public static IEnumerable<Item<T>> WithIndex<T>(this IEnumerable<T> enumerable)
        {
            using (IEnumerator<T> enumerator = enumerable.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    yield break;
                }

                int index = 0;
                bool isLast = false;
                while (!isLast)
                {
                    T current = enumerator.Current;
                    isLast = !enumerator.MoveNext();
                    yield return new Item<T> { Index = index++, Value = current, IsLast = isLast };
                }
            }
        }
    }
}

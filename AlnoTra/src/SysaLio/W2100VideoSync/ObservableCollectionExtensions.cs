/*
 * Sorts an ObservableCollection in place with Move calls, so bound views see moves rather than a
 * reset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AlnoTra.SysaLio.W2100VideoSync
{
    static class ObservableCollectionExtensions
    {
        public static void SortCollection<T>(this ObservableCollection<T> collection) where T : System.IComparable
        {
            List<T> list = collection.OrderBy(x => x).ToList();
            // E.g. [3,1,2]: 1 moves to index 0, giving [1,3,2], then 2 moves to index 1, giving
            // [1,2,3].
            for (int i = 0; i < list.Count; i++)
                collection.Move(collection.IndexOf(list[i]), i);
        }
        public static void AddSortedElement<T>(this ObservableCollection<T> collection, T item) where T : System.IComparable
        {
            if (!collection.Contains(item))
            {
                collection.Add(item);
                SortCollection(collection);
            }
        }
    }
}

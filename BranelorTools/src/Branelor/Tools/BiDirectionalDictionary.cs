using System.Collections;
using System.Collections.Generic;

namespace Branelor.Tools
{
    /// <summary>
    /// A one-to-one map that is looked up in both directions: by key for the value and by value for the key.
    /// </summary>
    public class BiDirectionalDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> keyToValue = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> valueToKey = new Dictionary<TValue, TKey>();

        public int Count => keyToValue.Count;

        public TValue this[TKey key] => keyToValue[key];

        public TKey this[TValue value] => valueToKey[value];

        /// <summary>
        /// Adds a pair. Throws ArgumentException if the key or the value is present already.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            valueToKey.Add(value, key);
            try
            {
                keyToValue.Add(key, value);
            }
            catch
            {
                valueToKey.Remove(value);
                throw;
            }
        }

        public bool ContainsKey(TKey key) => keyToValue.ContainsKey(key);

        public bool ContainsValue(TValue value) => valueToKey.ContainsKey(value);

        public bool TryGetValue(TKey key, out TValue value) => keyToValue.TryGetValue(key, out value);

        public bool TryGetKey(TValue value, out TKey key) => valueToKey.TryGetValue(value, out key);

        public void Clear()
        {
            keyToValue.Clear();
            valueToKey.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => keyToValue.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

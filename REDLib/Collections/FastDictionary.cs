/*
 * Wraps Dictionary so that reads with a null or missing key give default or false instead of
 * throwing, while writes and Add keep Dictionary's own rules.
 */
using System.Collections;
using System.Collections.Generic;

namespace REDLib.Collections
{
    /// <summary>
    /// A dictionary whose indexer gives default(TValue) for a missing key.
    /// </summary>
    public class FastDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> Items = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get => key != null && Items.TryGetValue(key, out var value) ? value : default(TValue);
            // Unlike the getter, a null key reaches Dictionary here and throws; an existing key is
            // overwritten.
            set => Items[key] = value;
        }

        public IEnumerable<TValue> Values => Items.Values;

        /// <summary>
        /// Throws on a duplicate key, unlike the indexer's setter.
        /// </summary>
        public void Add(TKey key, TValue value) => Items.Add(key, value);

        public bool ContainsKey(TKey key) => key != null && Items.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value)
        {
            // Assigned first because the null check can short-circuit past TryGetValue, which
            // would leave the out value unset.
            value = default(TValue);
            return key != null && Items.TryGetValue(key, out value);
        }

        public bool Remove(TKey key) => key != null && Items.Remove(key);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

/*
 * Wraps ConcurrentDictionary behind Add, TryGetValue and Remove, so several threads can share one
 * map.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace REDLib.Collections
{
    public class FastConcurrentDictionary<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, TValue> Items = new ConcurrentDictionary<TKey, TValue>();

        public IEnumerable<TValue> Values => Items.Values;

        /// <summary>
        /// A duplicate key is ignored: TryAdd's false result is dropped and the first value stays.
        /// </summary>
        public void Add(TKey key, TValue value) => Items.TryAdd(key, value);

        public bool TryGetValue(TKey key, out TValue value) => Items.TryGetValue(key, out value);

        public bool Remove(TKey key, out TValue value) => Items.TryRemove(key, out value);
    }
}

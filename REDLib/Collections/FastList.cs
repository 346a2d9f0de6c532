/*
 * Wraps List<T> with an indexer that never throws, copying helpers such as Filter and Take, and
 * three members that share one lock. Filter and Take build fresh FastLists from the chosen items,
 * so chained calls leave the source list as it is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace REDLib.Collections
{
    /// <summary>
    /// A list whose indexer gives default(T) outside its range, so Filter(...)[0] tests for "none".
    /// </summary>
    public class FastList<T> : IEnumerable<T>
    {
        private readonly List<T> Items;
        /// <summary>
        /// Only AddSafe, Clear and ToArray lock on this, so they exclude one another but not the
        /// unlocked members.
        /// </summary>
        private readonly object SyncRoot = new object();

        public FastList()
        {
            Items = new List<T>();
        }

        public FastList(IEnumerable<T> items)
        {
            Items = new List<T>(items);
        }

        public int Count => Items.Count;

        /// <summary>
        /// Gives -1 on an empty list, so a loop from 0 to UpperBound runs no times.
        /// </summary>
        public int UpperBound => Items.Count - 1;

        public int GetUpperBound() => Items.Count - 1;

        /// <summary>
        /// Example: with two items, index 2 or -1 gives default(T), which is null for reference
        /// types.
        /// </summary>
        public T this[int index] => index >= 0 && index < Items.Count ? Items[index] : default(T);

        public void Add(T item) => Items.Add(item);

        public void AddSafe(T item)
        {
            lock (SyncRoot)
                Items.Add(item);
        }

        public void AddRange(IEnumerable<T> items) => Items.AddRange(items);

        public bool Remove(T item) => Items.Remove(item);

        public int RemoveAll(Predicate<T> match) => Items.RemoveAll(match);

        public void RemoveRange(int index, int count) => Items.RemoveRange(index, count);

        public void Clear()
        {
            lock (SyncRoot)
                Items.Clear();
        }

        public bool Contains(T item) => Items.Contains(item);

        public bool Exists(Predicate<T> match) => Items.Exists(match);

        public void Sort(Comparison<T> comparison) => Items.Sort(comparison);

        public void ForEach(Action<T> action) => Items.ForEach(action);

        /// <summary>
        /// FindAll copies the matches, so later changes to either list leave the other alone.
        /// </summary>
        public FastList<T> Filter(Predicate<T> match) => new FastList<T>(Items.FindAll(match));

        /// <summary>
        /// The first count items as a new list; this list is left as it is.
        /// </summary>
        public FastList<T> Take(int count) => new FastList<T>(Items.Take(count));

        public T[] ToArray()
        {
            lock (SyncRoot)
                return Items.ToArray();
        }

        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

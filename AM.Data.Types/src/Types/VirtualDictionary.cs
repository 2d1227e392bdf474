/*
 * Wraps a Dictionary behind the IDictionary interface and forwards every member to it, so a
 * subclass can override single operations such as Add, Remove or the indexer to add checks or side
 * effects while storage stays a plain Dictionary. Every constructor builds a fresh Dictionary,
 * including those given an existing dictionary, whose entries are copied, so later changes to the
 * source are not seen here.
 */
using System.Collections;
using System.Collections.Generic;

namespace BraviDor.Data.Types
{
    public class VirtualDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// Protected and not readonly, so a subclass can reach or replace the storage directly;
        /// access through this field skips the virtual members.
        /// </summary>
        protected IDictionary<TKey, TValue> WrappedDictionary;

        public VirtualDictionary()
        {
            this.WrappedDictionary = new Dictionary<TKey, TValue>();
        }

        public VirtualDictionary(int capacity)
        {
            this.WrappedDictionary = new Dictionary<TKey, TValue>(capacity);
        }

        public VirtualDictionary(IEqualityComparer<TKey> comparer)
        {
            this.WrappedDictionary = new Dictionary<TKey, TValue>(comparer);
        }

        public VirtualDictionary(int capacity, IEqualityComparer<TKey> comparer)
        {
            this.WrappedDictionary = new Dictionary<TKey, TValue>(capacity, comparer);
        }

        public VirtualDictionary(IDictionary<TKey, TValue> dictionary)
        {
            this.WrappedDictionary = new Dictionary<TKey, TValue>(dictionary);
        }

        /// <summary>
        /// The Dictionary constructor throws if the source holds keys that collide under the given
        /// comparer, e.g. "A" and "a" with a case-insensitive comparer.
        /// </summary>
        public VirtualDictionary(IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer)
        {
            this.WrappedDictionary = new Dictionary<TKey, TValue>(dictionary, comparer);
        }

        public virtual void Add(TKey key, TValue value)
        {
            this.WrappedDictionary.Add(key, value);
        }

        public virtual bool ContainsKey(TKey key)
        {
            return this.WrappedDictionary.ContainsKey(key);
        }

        /// <summary>
        /// Returns the wrapped dictionary's live key collection, so it reflects later additions and
        /// removals.
        /// </summary>
        public virtual ICollection<TKey> Keys
        {
            get { return this.WrappedDictionary.Keys; }
        }

        public virtual bool Remove(TKey key)
        {
            return this.WrappedDictionary.Remove(key);
        }

        public virtual bool TryGetValue(TKey key, out TValue value)
        {
            return this.WrappedDictionary.TryGetValue(key, out value);
        }

        public virtual ICollection<TValue> Values
        {
            get { return this.WrappedDictionary.Values; }
        }

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key; the setter adds or overwrites
        /// and, unlike Add, never throws on an existing key.
        /// </summary>
        public virtual TValue this[TKey key]
        {
            get { return this.WrappedDictionary[key]; }
            set { this.WrappedDictionary[key] = value; }
        }

        public virtual void Add(KeyValuePair<TKey, TValue> item)
        {
            this.WrappedDictionary.Add(item);
        }

        public virtual void Clear()
        {
            this.WrappedDictionary.Clear();
        }

        public virtual bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return this.WrappedDictionary.Contains(item);
        }

        public virtual void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            this.WrappedDictionary.CopyTo(array, arrayIndex);
        }

        public virtual int Count
        {
            get { return this.WrappedDictionary.Count; }
        }

        public virtual bool IsReadOnly
        {
            get { return this.WrappedDictionary.IsReadOnly; }
        }

        public virtual bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return this.WrappedDictionary.Remove(item);
        }

        /// <summary>
        /// Both enumerators are explicit and not virtual, so enumeration always walks the wrapped
        /// dictionary even when a subclass overrides the other members.
        /// </summary>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return this.WrappedDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.WrappedDictionary.GetEnumerator();
        }
    }
}

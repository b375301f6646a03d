/*
 * Wraps a plain Dictionary and raises CollectionChanged whenever an entry is added, replaced or
 * removed, so bound views can follow the contents. Each change event carries KeyValuePair items
 * rather than bare values. Writes go through Add, AddOrReplace or Remove, and the indexer setter
 * routes to AddOrReplace. Reads and enumeration go straight to the inner dictionary and raise
 * nothing.
 */
using System.Collections;
using System.Collections.Specialized;

namespace Calteto.Data
{
    /// <summary>
    /// A dictionary that reports added, replaced and removed entries.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged
    {
        /// <summary>
        /// Holds the real entries; every change event is raised only after this dictionary has
        /// already been updated.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _items = new();

        /// <summary>
        /// No event is raised while nothing is subscribed, because every call site invokes it with
        /// a null check.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => _items.Count;

        public TValue this[TKey key]
        {
            // Reading a missing key throws KeyNotFoundException from the inner dictionary.
            get => _items[key];
            // Assigning through the indexer raises an Add event for a new key and a Replace event
            // for an existing one.
            set => AddOrReplace(key, value);
        }

        public bool ContainsKey(TKey key) => _items.ContainsKey(key);

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws here, before the event, so a failed Add raises nothing.
            _items.Add(key, value);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        /// <summary>
        /// True when the key was new; false when an existing value was replaced.
        /// </summary>
        public bool AddOrReplace(TKey key, TValue value)
        {
            // TryGetValue keeps the old value, so a Replace event can carry both the new pair and
            // the old one.
            if (!_items.TryGetValue(key, out var old))
            {
                Add(key, value);
                return true;
            }
            _items[key] = value;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old)));
            return false;
        }

        public bool Remove(TKey key)
        {
            // Removing a missing key returns false and raises no event.
            if (!_items.Remove(key, out var old))
                return false;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, old)));
            return true;
        }

        /// <summary>
        /// Entries come back in the inner dictionary's order; no change event is raised while
        /// enumerating.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

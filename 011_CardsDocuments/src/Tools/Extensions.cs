/*
 * Helpers for a document store kept as a dictionary from each document's runtime type to an
 * ObservableDictionary keyed by Id, plus small collection utilities. Adding, updating, finding and
 * removing all locate a document first by item.GetType() and then by item.Id, and the add paths
 * create the inner dictionary the first time a type appears. ObservableSelectCollection watches a
 * source collection through a CollectionChangedManager and holds a converted copy of its items. It
 * also keeps a map from each source item to its converted value, so that later removals and
 * replacements can find the right element.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Calteto.Data;


namespace Cards.Documents.Tools {
    /// <summary>
    /// Sorts by LastName and then FirstName, but equality and hashing use only Id, so two employees
    /// with the same names compare as 0 yet count as unequal.
    /// </summary>
    public class EmployeeComparer : IComparer<employee>, IEqualityComparer<employee>
    {
        public int Compare(employee x, employee y) {
            // string.CompareTo is culture-sensitive and throws NullReferenceException when
            // x.LastName is null.
            int LastResult = x.LastName.CompareTo(y.LastName);
            if (LastResult == 0) {
                return x.FirstName.CompareTo(y.FirstName);
            }
            else {
                return LastResult;
            }
        }

        public bool Equals(employee x, employee y) {
            return x.Id == y.Id;
        }

        public int GetHashCode(employee obj) {
            return obj.Id.GetHashCode();
        }
    }

    public static class IEnumerableEX {
        /// <summary>
        /// Matches only the exact runtime type, so an instance of a derived type is skipped, and a
        /// null element throws NullReferenceException at GetType.
        /// </summary>
        public static IEnumerable OfType(this IEnumerable items, Type type) {
            foreach (object o in items) {
                if (o.GetType() == type) {
                    yield return o;
                }
            }
        }

        /// <summary>
        /// Copies into a new List&lt;object&gt;, so the result is a mutable snapshot separate from
        /// items.
        /// </summary>
        public static IList ToIList(this IEnumerable items) {
            List<object> list = new List<object>();
            foreach (object o in items) {
                list.Add(o);
            }
            return list;
        }
    }

    public static class ObservableDictionaryEX {
        /// <summary>
        /// Inserts or replaces item under its runtime type and Id. onAdd runs only when
        /// AddOrReplace returns true, which the code treats as a new key. Returns the Id as object.
        /// </summary>
        public static object UpdateOrAdd<TDocument>(this IDictionary<Type, ObservableDictionary<string, TDocument>> dict, TDocument item, Action<TDocument, int>? replace = null, Action? onAdd = null) where TDocument: Document {
            Type       type = item.GetType();
            string     id   = item.Id;
            if (!dict.ContainsKey(type)) {
                dict.Add(type, new ObservableDictionary<string, TDocument>());
            }
            if (dict[type].AddOrReplace(id, item)) {
                // new item added to dictionary.
                if (onAdd != null) {
                    onAdd.Invoke();
                }
            }
            return id;
        }

        /// <summary>
        /// Unlike UpdateOrAdd, this leaves an existing entry with the same Id untouched and returns
        /// false.
        /// </summary>
        public static bool AddNew<TDocument>(this IDictionary<Type, ObservableDictionary<string, TDocument>> dict, TDocument item) where TDocument:Document {
            Type       type = item.GetType();
            string     id   = item.Id;
            if (!dict.ContainsKey(type)) {
                dict.Add(type, new ObservableDictionary<string, TDocument>());
            }
            if (!dict[type].ContainsKey(id)) {
                dict[type].Add(item.Id, item);
                return true;

            }
            return false;
        }

        /// <summary>
        /// Returns the stored instance, not item, after mapping onto it, or returns null without
        /// mapping when no document with that runtime type and Id is stored.
        /// </summary>
        public static TDocument UpdateProperties<TDocument>(this IDictionary<Type, ObservableDictionary<string, TDocument>> dict, TDocument item, IEnumerable<string> changedProperties) where TDocument:Document {
            Type                type             = item.GetType();
            string              id               = item.Id;
            TDocument?          existing         = dict.GetItem(id, item.GetType());
            IEnumerable<string> ignoredProperties = type.GetIgnoredProperties();
            // Names that appear in both lists are kept twice.
            IEnumerable<string> allProperties     = ignoredProperties.Concat(changedProperties);
            if (existing != null) {
                Mapper.AutoMap(item, existing, null, allProperties);
            }
            return existing;
        }
       

        public static IEnumerable<string> GetIgnoredProperties(this Type type)
        {
            // GetRuntimeProperties also includes non-public properties, and inherit false means
            // attributes on overridden base declarations are not counted.
            return type.GetRuntimeProperties().Where(p => p.GetCustomAttributes(typeof(IgnoreAttribute), false).Any()).Select(p => p.Name);
        }

        /// <summary>
        /// Takes the type explicitly, so a caller can look under any type key. Returns null when
        /// either the type or the Id level misses.
        /// </summary>
        public static TDocument? GetItem<TDocument>(this IDictionary<Type, ObservableDictionary<string, TDocument>> dict, string id, Type type) where TDocument: Document {
            if (dict.ContainsKey(type)) {
                if (dict[type].ContainsKey(id)) {
                    return dict[type][id];
                }
            }
            return null;
        }

        public static bool ContainsItem<TDocument>(this IDictionary<Type, ObservableDictionary<string, TDocument>> dict, TDocument item) where TDocument: Document {
            string id = item.Id;
            Type   type = item.GetType();
            return dict.ContainsKey(type) && dict[type].ContainsKey(id);
        }

        public static bool RemoveItem<TDocument>(this IDictionary<Type, ObservableDictionary<string, TDocument>> dict, TDocument item) where TDocument : Document {
            string id = item.Id;
            Type   type = item.GetType();
            // Removes only the inner entry, so an emptied inner dictionary stays in dict.
            return dict.ContainsKey(type) && dict[type].Remove(id);
        }

        /// <summary>
        /// Flat variant keyed only by Id; it removes whatever is stored under item.Id, even if that
        /// is a different instance.
        /// </summary>
        public static bool RemoveItem<TDocument>(this IDictionary<string, TDocument> dict, TDocument item) where TDocument : Document
        {
            string id = item.Id;
            if (dict.ContainsKey(id))
            {
                dict.Remove(id);
                return true;
            }
            return false;
        }
    }

    public class ObservableSelectCollection<C, T, S> : ObservableCollection<S> where C : INotifyCollectionChanged, ICollection<T> {
        C _baseCol;
        CollectionChangedManager _colManager;
        /// <summary>
        /// Source items must be distinct and non-null under T's equality, because a second equal
        /// item makes Dictionary.Add throw ArgumentException.
        /// </summary>
        IDictionary<T, S> _mappings;

        public ObservableSelectCollection(C col, Func<T, S> convert) {
            Convert = convert;
            _baseCol = col;
            _mappings = new Dictionary<T, S>();
            // The constructor copies none of col's existing items, so this collection stays empty
            // until an add or reset event arrives.
            _colManager = new CollectionChangedManager();
            _colManager.AddItem = ItemAdded;
            _colManager.RemoveItem = ItemRemoved;
            _colManager.Replace = ItemReplaced;
            _colManager.Reset = ItemReset;
            _colManager.Watch(col);
        }
        

        private void Reset() {
            // Clears both the visible list and the map so they stay in step, then rebuilds them in
            // source enumeration order.
            this.Clear();
            _mappings.Clear();
            using (IEnumerator<T> enumerator = _baseCol.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    var item = enumerator.Current;
                    internalAdd(item);
                }
            }
        }

        void internalAdd(T item) {
            S converted = Convert(item);
            _mappings.Add(item, converted);
            base.Add(converted);
        }

        public Func<T, S> Convert { get; private set; }

        private void ItemReset() {
            Reset();
        }

        private void ItemReplaced(object item1, object item2) {
            if (item1 is T) {
                T val = (T)item1;
                if (item2 is T) {
                    T replacement = (T)item2;
                    if (_mappings.ContainsKey(val)) {
                        S current = _mappings[val];
                        S newVal = Convert(replacement);
                        // IndexOf finds the first element equal to current. Only that displayed
                        // element changes: _mappings still maps val to its earlier converted value
                        // and has no key for replacement.
                        var index = this.IndexOf(current);
                        if (index >= 0) {
                            this[index] = newVal;
                        }
                    }
                }
            }
        }

        private void ItemRemoved(object item) {
            if (item is T) {
                T val = (T)item;
                if (_mappings.ContainsKey(val)) {
                    S current = _mappings[val];
                    // Removes the first equal converted value and the mapping entry for val.
                    this.Remove(current);
                    _mappings.Remove(val);
                }
            }
        }

        private void ItemAdded(object item) {
            // Items that are not of type T are ignored, and a new converted item is appended at
            // the end whatever its position in the source.
            if (item is T) {
                T val = (T)item;
                internalAdd(val);
            }
        }
    }
}

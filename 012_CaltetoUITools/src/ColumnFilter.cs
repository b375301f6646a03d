/*
 * Keeps a set of allowed value keys for each column and tests rows against them. A row passes only
 * when, for every filtered property, the key that ColumnValueSort.Key makes from the row's value
 * is in that property's set. Apply runs this test over a typed sequence and returns the rows that
 * pass as a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calteto.UI.Tools
{
    public sealed class ColumnFilter
    {
        /// <summary>
        /// Maps each property name to its allowed keys. A property with no entry is not filtered.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _included = new(StringComparer.Ordinal);

        public void Set(string property, IEnumerable<string>? includedKeys)
        {
            if (string.IsNullOrEmpty(property))
            {
                return;
            }
            // A null key list stores an empty set, which rejects every row for this property until
            // Clear is called.
            _included[property] = new HashSet<string>(includedKeys ?? Array.Empty<string>(), StringComparer.Ordinal);
        }

        public void Clear(string property)
        {
            if (property != null)
            {
                _included.Remove(property);
            }
        }

        public IReadOnlyCollection<string>? IncludedKeys(string property)
        {
            return property != null && _included.TryGetValue(property, out HashSet<string>? set) ? set : null;
        }

        public bool Includes(object? row, Func<object, string, object?>? read)
        {
            if (_included.Count == 0)
            {
                return true;
            }

            // Filters combine with AND. With {City: {Oslo}}, a row whose City is Bergen gets the
            // key "Bergen", which is not in the set, so the row fails. If read is null, every
            // value becomes the empty key.
            foreach (KeyValuePair<string, HashSet<string>> pair in _included)
            {
                object? raw = read?.Invoke(row!, pair.Key);
                string key = ColumnValueSort.Key(raw);
                if (!pair.Value.Contains(key))
                {
                    return false;
                }
            }
            return true;
        }

        public List<T> Apply<T>(IEnumerable<T>? rows, Func<T, string, object?> read)
        {
            if (rows == null)
            {
                return new List<T>();
            }
            // The typed read is wrapped so that Includes can call it with object rows.
            return rows.Where(row => Includes(row, (item, property) => read((T)item, property))).ToList();
        }
    }
}

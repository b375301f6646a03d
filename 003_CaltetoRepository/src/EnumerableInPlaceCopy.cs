using System.Collections;

namespace Calteto.Repository
{
    /// <summary>
    /// Copies list/dictionary contents in place when the destination is writable.
    /// Returns false for read-only, fixed-size, and other non-list collections.
    /// </summary>
    public static class EnumerableInPlaceCopy
    {
        public static bool TryCopy(object current, object incoming)
        {
            // Writes into the existing instance so that anything holding a reference to it sees
            // the new contents; the destination is always cleared first.
            if (current is IList list && !list.IsReadOnly && !list.IsFixedSize)
            {
                list.Clear();
                // When incoming is null or not enumerable the list is left empty but true is still
                // returned.
                if (incoming is IEnumerable items)
                {
                    foreach (var item in items)
                        list.Add(item);
                }
                return true;
            }

            if (current is IDictionary dict && !dict.IsReadOnly && !dict.IsFixedSize)
            {
                dict.Clear();
                if (incoming is IDictionary source)
                {
                    // Add throws on a duplicate key, which can only come from a source that holds
                    // its entries outside IDictionary rules.
                    foreach (DictionaryEntry entry in source)
                        dict.Add(entry.Key, entry.Value);
                }
                return true;
            }

            return false;
        }
    }
}

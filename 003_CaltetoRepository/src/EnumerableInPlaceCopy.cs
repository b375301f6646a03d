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
            // the new contents; the destination is cleared first, but copying an instance onto
            // itself keeps its contents.
            if (current is IList list && !list.IsReadOnly && !list.IsFixedSize)
            {
                // When incoming is null or not enumerable the list is left empty but true is still
                // returned. Incoming is read in full first, as it may be the list itself or a view over it.
                var snapshot = new ArrayList();
                if (incoming is IEnumerable items)
                {
                    foreach (var item in items)
                        snapshot.Add(item);
                }
                list.Clear();
                foreach (var item in snapshot)
                    list.Add(item);
                return true;
            }

            if (current is IDictionary dict && !dict.IsReadOnly && !dict.IsFixedSize)
            {
                if (ReferenceEquals(dict, incoming))
                    return true;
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

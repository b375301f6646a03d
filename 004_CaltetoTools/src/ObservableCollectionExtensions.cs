/*
 * Adds each item of a sequence to an ObservableCollection one Add at a time, so each item raises
 * its own change notification; a null sequence is ignored.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Calteto.Tools
{
    public static class ObservableCollectionExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> col, IEnumerable<T> items)
        {
            if (items is null)
            {
                return;
            }
            foreach (var item in items)
            {
                col.Add(item);
            }
        }
    }
}

/*
 * Extension methods that return a new, longer array with an item or a sequence appended; a null
 * sequence returns the input array itself.
 */
using System.Collections.Generic;

namespace Cards.Documents
{
    public static class ArrayEX
    {
        public static T[] Add<T>(this T[] array, T item)
        {
            return [.. array, item];
        }

        public static T[] AddRange<T>(this T[] array, IEnumerable<T>? items)
        {
            if (items == null) return array;
            return [.. array, .. items];
        }
    }
}

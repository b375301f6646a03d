/*
 * Sorts by a string key using one shared NaturalComparer, so "item2" comes before "item10".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calteto.Tools
{
    public static class SortTools
    {
        private static NaturalComparer comp = new NaturalComparer();
        public static IEnumerable<T> NaturalSort<T>(this IEnumerable<T> source, Func<T, string> selector)
        {
            return source.OrderBy(selector, comp);
        }
    }
}

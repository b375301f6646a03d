using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Calteto.Blazor.Tools
{
    public static class ListExtensions
    {
        /// <summary>
        /// Gets the last element of the list or null if there isn't one.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static object? LastOrDefault(this IList list)
        {
            // An empty list gives null, as does a list whose last element is null.
            if (list.Count > 0)  return list[list.Count - 1];
            return null;
        }
        /// <summary>
        /// Gets the first element of the list or null if there isn't one.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static object? FirstOrDefault(this IList list)
        {
            if (list.Count > 0) return list[0];
            return null;
        }
        /// <summary>
        /// Gets the first element matching the filter or null if there isn't one.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static object? FirstOrDefault(this IList list, Func<object,bool> filter)
        {
            // Null elements are never passed to filter and never returned.
            if(list.Count>0)
            {
                for(int i = 0; i < list.Count; i++)
                {
                    object? o = list[i];
                    if (o != null && filter(o)) return o;
                }
            }
            return null;
        }
        /// <summary>
        /// Gets the nth element matching the filter or null if there isn't one.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static object? NthOrDefault(this IList list, Func<object, bool> filter, int nth)
        {
            int count = 0;
            // An nth below 1 counts as 1, so 0 or a negative number returns the first match.
            if(nth<1) nth = 1;
            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    object? o = list[i];
                    if (o != null && filter(o))
                    {
                        count++;
                        // For example, nth 2 over the matches a, b, c returns b.
                        if (count==nth) return o;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Business function - gets a range of items as a list from the given IList.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        public static IList Range(this IList list, Range range)
        {
            // Null elements are dropped, so the result can be shorter than the range.
            List<object> res = new List<object>();
            (int start, int count) = range.GetOffsetAndLength(list.Count);
            for (int i = start; i < start + count; i++)
            {
                object? o = list[i];
                if (o != null)
                    res.Add(o);
            }
            return res;
        }
        /// <summary>
        /// Gets the next element after the given item that matches the given filter.  May return null if nothing fits.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filter"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static object? FromItemOrDefault(this IList list, Func<object, bool> filter, object? item)
        {
            // A null item means the search starts at the first element.
            if (item is null) return list.FirstOrDefault(filter);
            // An item that is not in the list gives -1, so the search starts at index 0.
            int n = list.IndexOf(item);
            // The item itself is only checked last, after the search wraps around to it.
            return list.FromIndexOrDefault(filter, n+1);

        }
        /// <summary>
        /// Gets the next element after the given index that matches the given filter.  May return null if nothing fits.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filter"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        public static object? FromIndexOrDefault(this IList list, Func<object, bool> filter, int startIndex)
        {
            if(list.Count > 0)
            {
                // Searches from startIndex to the end, then wraps to the front, so every element
                // is checked once.
                if(startIndex<list.Count)
                {
                    //Search forwards from startIndex
                    for(int i= startIndex; i < list.Count; i++)
                    {
                        object? o = list[i];
                        if (o != null && filter(o)) return o;
                    }
                    //search round to beginning
                    for(int i = 0; i < startIndex; i++)
                    {
                        object? o = list[i];
                        if (o != null && filter(o)) return o;
                    }
                }
                else
                {
                    //search round to beginning
                    return list.FirstOrDefault(filter);
                }
            }
            return null;
        }
        /// <summary>
        /// Gets all elements matching the filter.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static IList Where(this IList list, Func<object, bool> filter)
        {
            var res = new List<object>();
            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    object? o = list[i];
                    if (o != null && filter(o))
                    {
                        res.Add(o);
                    }
                }

            }
            return res;
        }
        /// <summary>
        /// Gets the element at the given index or null if the index is wrong.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static object? ElementAtOrDefault(this IList list, int index)
        {
            // Any index outside 0 to Count-1, including a negative one, gives null instead of
            // throwing.
            if (index < 0 || index >= list.Count) return null;
            return list[index];
        }
        /// <summary>
        /// Returns true if the list is not empty.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static bool Any(this IList list)
        {
            return list.Count > 0;
        }
    }
}

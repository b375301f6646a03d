/*
 * Collection extension methods that remove items only if present and add an item only if absent,
 * so a missing item or a duplicate is not an error. Also adds range helpers for queues and lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calteto.Tools;

public static class ListEx
{
    /// <summary>
    /// remove is copied to a list first, so it can be a lazy query over items without being
    /// enumerated while items changes. Each entry removes one matching item.
    /// </summary>
    public static void SafeRemove<T>(this ICollection<T> items, IEnumerable<T> remove)
    {
        if (items != null && items.Any() && remove != null && remove.Any())
        {
            foreach (var item in remove.ToList())
                items.SafeRemove(item);
        }
    }

    public static void SafeRemove<T>(this ICollection<T> items, T item)
    {
        if (items.Contains(item))
            items.Remove(item);
    }

    /// <summary>
    /// For IList targets this overload is chosen and removes the first match by index.
    /// </summary>
    public static void SafeRemove<T>(this IList<T> items, IEnumerable<T> remove)
    {
        if (items != null && items.Any() && remove != null && remove.Any())
        {
            foreach (var item in remove.ToList())
                items.SafeRemove(item);
        }
    }

    public static void EnqueuRange<T>(this Queue<T> q, IEnumerable<T> items)
    {
        foreach (var item in items)
            q.Enqueue(item);
    }

    public static void SafeRemove<T>(this IList<T> items, T item)
    {
        var indx = items.IndexOf(item);
        if (indx >= 0)
            items.RemoveAt(indx);
    }

    /// <summary>
    /// Uses IndexOf equality, so an item already in the list is not added again.
    /// </summary>
    public static void SafeAdd<T>(this IList<T> items, T item)
    {
        if (items.IndexOf(item) == -1)
            items.Add(item);
    }

    /// <summary>
    /// Returns the list so calls can be chained. On a variable typed List&lt;T&gt;, the instance
    /// method List&lt;T&gt;.AddRange is called instead.
    /// </summary>
    public static IList<T> AddRange<T>(this IList<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
            list.Add(item);
        return list;
    }
}

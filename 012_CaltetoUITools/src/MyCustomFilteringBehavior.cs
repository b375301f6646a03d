/*
 * Finds the items that match the search text for a Telerik control. It tries the base behavior
 * first, and if the search is empty or matches nothing it returns every non-null item except the
 * escaped ones. If the base throws, it keeps the items whose ToString contains the text, ignoring
 * case. ErrorCatcher passes exceptions to a handler that can be set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace Calteto.UI.Tools
{
    public class MyCustomFilteringBehavior : FilteringBehavior
    {
        private static IEnumerable<object> Empty = Array.Empty<object>();
        public override IEnumerable<object> FindMatchingItems(string searchText,IList items,IEnumerable<object> escapedItems,string textSearchPath,
            Telerik.Windows.Controls.TextSearchMode textSearchMode)
        {
            // This is lazy, so nulls are dropped each time it is enumerated.
            var safe = items?.OfType<object>().Where(t => t != null) ?? Array.Empty<object>();

            try
            {
                var result = base.FindMatchingItems(searchText, items, escapedItems, textSearchPath,textSearchMode);
                // An empty search or no matches shows all items rather than none.
                if (string.IsNullOrEmpty(searchText) || result is null||!result.Any())
                {
                    if (items is null)
                        return Empty;
                    if (escapedItems is null)
                        return safe;
                    return safe.Except(escapedItems);
                }

                return result;
            }
            //查询组合筛选抛出异常
            catch (Exception ex)
            {
                var list = safe.Where(t =>
                {
                   return Filter(t, searchText);
                });
                try
                {
                    // ToList runs the lazy filter here, so a throw from ToString or a null search
                    // returns Empty.
                    return list.ToList();
                }
                catch (Exception)
                {
                    return Empty;
                }
            }
        }

        bool Filter(object? o,string search)
        {
            if (o is null) return false;
            var str = o.ToString();
            if(str is null) return false;
           // For example, the search "ab" matches "xABy".
           return str.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }

    public static class ErrorCatcher
    {
        public static Action<Exception> CatchError { get; set; } 
        public static void RaiseError(Exception ex)
        {
            // This does nothing while no handler is set.
            CatchError?.Invoke(ex);
        }
    }
}

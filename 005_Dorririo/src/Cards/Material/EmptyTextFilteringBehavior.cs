/*
 * Blank or whitespace search text returns the item list itself, minus any escaped items. Any other
 * text goes to the base Telerik matching.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;

namespace Cards.Material;


public class EmptyTextFilteringBehavior : FilteringBehavior
{
    public override IEnumerable<object> FindMatchingItems(string searchText, IList items, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode)
    {
        if (string.IsNullOrWhiteSpace(searchText))
        {
            if (items == null)
            {
                return Enumerable.Empty<object>();
            }

            if (escapedItems == null)
            {
                // OfType<object> also drops null entries from the list.
                return items.OfType<object>();
            }

            // This uses default equality. For example, items A, B, C with B escaped yield A and C.
            return items.OfType<object>().Where(x => !escapedItems.Contains(x));
        }

        return base.FindMatchingItems(searchText, items, escapedItems, textSearchPath, textSearchMode);
    }
}

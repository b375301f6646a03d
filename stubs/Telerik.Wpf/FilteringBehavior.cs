// Stand-in for Telerik.Windows.Controls.FilteringBehavior and TextSearchMode (Telerik UI for WPF, RadComboBox
// filtering): picks the items whose text matches the search text.
using System.Collections;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows.Controls
{
    public enum TextSearchMode
    {
        StartsWith,
        Contains,
        StartsWithCaseSensitive,
        ContainsCaseSensitive
    }

    public class FilteringBehavior
    {
        /// <summary>
        /// The items (not among escapedItems) whose textSearchPath property, or ToString without a path,
        /// matches searchText in the given mode. An empty search text matches every item.
        /// </summary>
        public virtual IEnumerable<object> FindMatchingItems(string searchText, IList items, IEnumerable<object> escapedItems,
            string textSearchPath, TextSearchMode textSearchMode)
        {
            if (items == null)
                return Enumerable.Empty<object>();
            var escaped = escapedItems?.ToHashSet() ?? new HashSet<object>();
            var comparison = textSearchMode is TextSearchMode.StartsWithCaseSensitive or TextSearchMode.ContainsCaseSensitive
                ? StringComparison.Ordinal
                : StringComparison.OrdinalIgnoreCase;
            var startsWith = textSearchMode is TextSearchMode.StartsWith or TextSearchMode.StartsWithCaseSensitive;
            return items.OfType<object>()
                .Where(i => !escaped.Contains(i))
                .Where(i =>
                {
                    if (string.IsNullOrEmpty(searchText))
                        return true;
                    var text = ItemText(i, textSearchPath);
                    if (text == null)
                        return false;
                    return startsWith ? text.StartsWith(searchText, comparison) : text.Contains(searchText, comparison);
                })
                .ToList();
        }

        static string ItemText(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return item?.ToString();
            object value = item;
            foreach (var name in path.Split('.'))
            {
                value = value?.GetType().GetProperty(name)?.GetValue(value);
            }
            return value?.ToString();
        }
    }
}

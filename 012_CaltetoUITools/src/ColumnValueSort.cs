/*
 * Turns raw cell values into three forms the column tools share: a comparable for sorting, an
 * invariant-culture string key for filtering and removing duplicates, and a display label. A cell
 * that holds a collection is reduced to its first element before any of this. Choices builds the
 * sorted list of distinct filter options from a column's values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calteto.UI.Tools
{
    public static class ColumnValueSort
    {
        public static object? FirstCellValue(object? value)
        {
            // Strings are returned whole because a string is itself an IEnumerable of chars and
            // would otherwise yield only its first character.
            if (value == null || value is string)
            {
                return value;
            }
            if (value is System.Collections.IEnumerable e)
            {
                foreach (object? item in e)
                {
                    return item;
                }
                // An empty collection counts as a null cell.
                return null;
            }
            return value;
        }

        public static IComparable? Comparable(object? value)
        {
            object? cv = FirstCellValue(value);
            if (cv is IComparable c)
            {
                return c;
            }
            // A value that is not comparable falls back to its string, and null stays null.
            return cv?.ToString();
        }

        public static string Key(object? value)
        {
            object? v = FirstCellValue(value);
            if (v == null)
            {
                return "";
            }
            if (v is string s)
            {
                return s;
            }
            if (v is IFormattable f)
            {
                // Invariant culture keeps keys the same across user cultures, so 1.5 always
                // becomes "1.5" and matches keys stored earlier.
                return f.ToString(null, CultureInfo.InvariantCulture);
            }
            return v.ToString() ?? "";
        }

        public static string Label(object? value)
        {
            string k = Key(value);
            // Null, empty strings and empty collections all share the empty key, so they appear as
            // one "(Blanks)" entry.
            return k.Length == 0 ? "(Blanks)" : k;
        }

        public static string? FirstSortProperty(IEnumerable<string?>? cellSortProperties)
        {
            if (cellSortProperties == null)
            {
                return null;
            }
            foreach (string? p in cellSortProperties)
            {
                if (!string.IsNullOrWhiteSpace(p))
                {
                    return p;
                }
            }
            return null;
        }

        public static IReadOnlyList<ColumnFilterChoice> Choices(IEnumerable<object?>? values)
        {
            HashSet<string> keys = new HashSet<string>(StringComparer.Ordinal);
            List<ColumnFilterChoice> list = new List<ColumnFilterChoice>();
            if (values == null)
            {
                return list;
            }

            foreach (object? v in values)
            {
                string k = Key(v);
                // Only the first value seen for a key supplies that key's label.
                if (!keys.Add(k))
                {
                    continue;
                }
                list.Add(new ColumnFilterChoice(k, Label(v)));
            }

            // Example: the values null, "b", "A", "b" give the keys "", "b" and "A". Sorted
            // without regard to case, the labels read "(Blanks)", "A", "b".
            list.Sort((a, b) => string.Compare(a.Label, b.Label, StringComparison.OrdinalIgnoreCase));
            return list;
        }
    }

    public readonly struct ColumnFilterChoice
    {
        public ColumnFilterChoice(string key, string label)
        {
            Key = key ?? "";
            Label = label ?? "";
        }

        public string Key { get; }
        public string Label { get; }
    }
}

using System;
using System.Diagnostics;
using System.Reflection;

namespace Calteto.UI.Tools
{
    /// <summary>
    /// Row-relative item-source path resolution for grid column editors: a combo's item
    /// collection bound relative to the edited row, e.g. <c>RowData.Row.AllowableValues</c>
    /// for a grid or just <c>AllowableValues</c> for a row-context editor.
    /// </summary>
    public static class RowItemsPath
    {
        public const string CellRowPrefix = "RowData.Row";

        /// <summary>The full path needed for one cell's editor: row data is visible at RowData.Row.</summary>
        public static string ForRowPath(string rowPath)
        {
            // Handles "" and "." together because a binding with no path, or the path ".", means
            // the whole row.
            return string.IsNullOrEmpty(rowPath) || rowPath == "."
                ? CellRowPrefix
                : $"{CellRowPrefix}.{rowPath}";
        }

        /// <summary>Evaluates a dotted property path from a data context. Returns null on any miss.</summary>
        public static object Resolve(object source, string path)
        {
            if (source == null || string.IsNullOrEmpty(path))
                return null;

            var current = source;
            // Empty segments are dropped, so "A..B" resolves the same as "A.B".
            foreach (var segment in path.Split('.', StringSplitOptions.RemoveEmptyEntries))
            {
                // A null partway down the path, such as a missing sub-object, ends the walk with
                // null instead of throwing.
                if (current == null)
                    return null;

                var property = current.GetType().GetProperty(segment, BindingFlags.Public | BindingFlags.Instance);
                // Indexers are refused because GetValue without index arguments would throw.
                if (property == null || property.GetIndexParameters().Length > 0)
                    return null;

                try
                {
                    current = property.GetValue(current);
                }
                catch (TargetInvocationException ex)
                {
                    Trace.TraceWarning($"Row items path '{path}' failed at '{segment}': {ex.InnerException?.Message ?? ex.Message}");
                    return null;
                }
            }

            return current;
        }
    }
}

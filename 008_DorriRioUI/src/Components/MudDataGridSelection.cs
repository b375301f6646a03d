using System;
using System.Collections.Generic;
using System.Linq;
using Calteto.Blazor;

namespace Dorririo.UI.Components;

/// <summary>
/// Row selection for data grids. Plain click selects just the row; Ctrl+click toggles;
/// Shift+click ranges from the anchor over the order as shown. Delete acts on the
/// selection when there is one, otherwise on the current row. A batch that is only
/// partly committed keeps the remainder selected.
/// </summary>
public static class MudDataGridSelection
{
    /// <summary>
    /// Shared row class that both the multi- and single-selection row class functions return for
    /// selected rows.
    /// </summary>
    public const string SelectedRowClass = "sc-datagrid-row-selected";

    /// <summary>Warm selected-row gradient (#FDD3A8 → #FCE79F).</summary>
    public const string SelectedGradientStart = "#FDD3A8";

    public const string SelectedGradientEnd = "#FCE79F";

    /// <summary>Click selection: plain click selects the row, Ctrl+click toggles it.</summary>
    public static HashSet<T> Apply<T>(IEnumerable<T> current, T item, bool ctrl, IEqualityComparer<T>? comparer = null)
        where T : class =>
        DataGridRowSelection.Apply(current, item, ctrl, comparer);

    /// <summary>
    /// Shift+click range; ordered must be the rows in displayed order so the span from anchor to
    /// item matches what the user sees.
    /// </summary>
    public static HashSet<T> ApplyRange<T>(
        IEnumerable<T> current,
        IReadOnlyList<T> ordered,
        T? anchor,
        T item,
        bool ctrl,
        IEqualityComparer<T>? comparer = null)
        where T : class =>
        DataGridRowSelection.ApplyRange(current, ordered, anchor, item, ctrl, comparer);

    /// <summary>
    /// These wrappers return new sets rather than changing current, so callers must assign the
    /// result back to their selection.
    /// </summary>
    public static HashSet<T> Clear<T>(IEnumerable<T> current, IEqualityComparer<T>? comparer = null)
        where T : class =>
        DataGridRowSelection.Clear(current, comparer);

    /// <summary>
    /// Selects only the shown rows, so rows hidden by filtering or paging are not added.
    /// </summary>
    public static HashSet<T> SelectAll<T>(IEnumerable<T> current, IReadOnlyList<T> shown, IEqualityComparer<T>? comparer = null)
        where T : class =>
        DataGridRowSelection.SelectAll(current, shown, comparer);

    /// <summary>Rows Delete applies to: the whole selection, else just the current row.</summary>
    public static IReadOnlyList<T> ForDelete<T>(this IEnumerable<T>? selected, T? current = null, IEnumerable<T>? items = null)
        where T : class =>
        DataGridRowSelection.ForDelete(selected, current, items);

    /// <summary>Selection after a per-row batch: attempted rows still visible and not saved.</summary>
    public static HashSet<T> KeepRemaining<T>(
        this IEnumerable<T>? attempted,
        IEnumerable<T>? items,
        IEqualityComparer<T>? comparer = null)
        where T : class =>
        DataGridRowSelection.KeepRemaining(attempted, items, comparer);

    /// <summary>Row class for rows that are among the selected items.</summary>
    public static Func<T, int, string> MultiRowClassFunc<T>(IEnumerable<T>? selectedItems)
        where T : class =>
        (item, _) => selectedItems != null && selectedItems.Contains(item)
            ? SelectedRowClass
            : string.Empty;

    /// <summary>Row class for the single selected item.</summary>
    public static Func<T, int, string> SingleRowClassFunc<T>(T? selectedItem)
        where T : class =>
        (item, _) => selectedItem != null && EqualityComparer<T>.Default.Equals(item, selectedItem)
            ? SelectedRowClass
            : string.Empty;
}

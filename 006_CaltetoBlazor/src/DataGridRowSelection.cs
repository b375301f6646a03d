using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components.Web;

namespace Calteto.Blazor;

/// <summary>
/// Model-side math for one row selection gesture; each call returns a fresh set.
/// </summary>
public static class DataGridRowSelection
{
	/// <summary>The css class for a selected row.</summary>
	public const string SelectedRowClass = "sc-datagrid-row-selected";

	/// <summary>The start color of the selected row gradient.</summary>
	public const string SelectedGradientStart = "#FDD3A8";

	/// <summary>The end color of the selected row gradient.</summary>
	public const string SelectedGradientEnd = "#FCE79F";
	/// <summary>
	/// click policy: no modifier = single (replace), Ctrl = toggle membership.
	/// Builds a new HashSet each call.
	/// </summary>
	public static HashSet<T> Apply<T>(IEnumerable<T>? current, T item, bool ctrl, IEqualityComparer<T>? comparer = null) where T : class
	{
		// When current is a HashSet, a copy keeps its comparer unless one is passed; any other
		// source uses the passed comparer or the default one.
		var next = current is HashSet<T> h ? new HashSet<T>(h, comparer ?? h.Comparer) : new HashSet<T>(current ?? [], comparer);
		// A null item leaves the copy unchanged, whether or not Ctrl is held.
		if (item is null) return next;
		if (ctrl)
		{
			// Remove returns false when the item is absent, so one call both tests and removes.
			if (!next.Remove(item)) next.Add(item);      // toggle membership
		}
		else
		{
			next.Clear();                                // single = replace
			next.Add(item);
		}
		return next;
	}

	/// <summary>
	/// shift policy: selects the range [anchor..item] in <paramref name="ordered"/>; with ctrl the
	/// range is added to the existing selection, without ctrl it replaces it. With no anchor, or
	/// either endpoint missing from <paramref name="ordered"/>, falls back to <see cref="Apply{T}"/>.
	/// </summary>
	public static HashSet<T> ApplyRange<T>(IEnumerable<T>? current, IReadOnlyList<T> ordered, T? anchor, T item, bool ctrl, IEqualityComparer<T>? comparer = null) where T : class
	{
		if (item is null) return Apply(current, item, ctrl, comparer);
		// The comparer for anchor lookup and the result set: the passed one, then the current
		// set's, then the default.
		var cmp = comparer ?? (current as HashSet<T>)?.Comparer ?? EqualityComparer<T>.Default;
		var a = anchor is null ? -1 : IndexOf(ordered, anchor, cmp);
		var b = IndexOf(ordered, item, cmp);
		// An anchor or item that is no longer in ordered (for example filtered out) falls back to
		// a plain click.
		if (a < 0 || b < 0) return Apply(current, item, ctrl, comparer);
		var next = ctrl ? new HashSet<T>(current ?? [], cmp) : new HashSet<T>(cmp);
		// Inclusive in both directions: anchor index 5 with item 2 selects indexes 2, 3, 4 and 5.
		for (int i = System.Math.Min(a, b); i <= System.Math.Max(a, b); i++) next.Add(ordered[i]);
		return next;
	}

	/// <summary>
	/// clear policy: a fresh empty set that keeps the comparer of the current set.
	/// </summary>
	public static HashSet<T> Clear<T>(IEnumerable<T>? current, IEqualityComparer<T>? comparer = null) where T : class
	{
		// A null comparer makes HashSet use the default equality.
		var cmp = comparer ?? (current as HashSet<T>)?.Comparer;
		return new HashSet<T>(cmp);
	}

	/// <summary>
	/// Ctrl+A policy: a fresh set holding the non-null items of <paramref name="shown"/>.
	/// </summary>
	public static HashSet<T> SelectAll<T>(IEnumerable<T>? current, IReadOnlyList<T> shown, IEqualityComparer<T>? comparer = null) where T : class
	{
		var cmp = comparer ?? (current as HashSet<T>)?.Comparer;
		var next = new HashSet<T>(cmp);
		// Null rows are skipped, so the result never holds null.
		foreach (var it in shown) if (it is not null) next.Add(it);
		return next;
	}

	private static int IndexOf<T>(IReadOnlyList<T> items, T item, IEqualityComparer<T> comparer)
	{
		for (int i = 0; i < items.Count; i++) if (comparer.Equals(items[i], item)) return i;
		return -1;
	}

	/// <summary>
	/// Deletion plan for a row action: the current selection, or just the current row when nothing
	/// is selected. When <paramref name="visible"/> is given, only the planned items that are still
	/// in it are kept.
	/// </summary>
	public static IReadOnlyList<T> ForDelete<T>(IEnumerable<T>? selected, T current, IEnumerable<T>? visible = null) where T : class
	{
		// A List passed in is used as is rather than copied.
		List<T> sel = selected is null ? [] : selected as List<T> ?? selected.ToList();
		// Nothing selected falls back to the current row; a null current row gives an empty plan.
		if (sel.Count == 0) sel = current is null ? [] : [current];
		if (visible is null || sel.Count == 0) return sel;
		// Rows no longer visible are dropped; duplicates collapse because the result passes
		// through a HashSet.
		return KeepRemaining(sel, visible).ToList();
	}

	/// <summary>
	/// the attempted items that are still contained in <paramref name="remaining"/>;
	/// when <paramref name="remaining"/> is null, all attempted items.
	/// </summary>
	public static HashSet<T> KeepRemaining<T>(IEnumerable<T> attempted, IEnumerable<T>? remaining, IEqualityComparer<T>? comparer = null) where T : class
	{
		var kept = new HashSet<T>(comparer);
		if (remaining is null) { foreach (var t in attempted) kept.Add(t); return kept; }
		// An ICollection is searched in place with its own Contains; other sequences are listed
		// once so they are not enumerated again for each item.
		var rem = remaining is ICollection<T> c ? c : remaining.ToList();
		foreach (var t in attempted) if (rem.Contains(t)) kept.Add(t);
		return kept;
	}

}

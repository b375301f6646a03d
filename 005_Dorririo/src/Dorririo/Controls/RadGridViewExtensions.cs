/*
 * Extension methods and attached properties for the DevExpress GridControl handle four jobs:
 * starting inline edits on a row, tracking which group rows are expanded, copying an edited cell
 * value to every selected row for chosen fields, and expanding groups automatically. Per-grid
 * state lives in two ConditionalWeakTables keyed by the grid, so an entry does not keep its grid
 * alive. The WatchGroups attached property switches group tracking on and off through
 * WatchGroupsExpanded and UnWatchGroupsExpanded. EnableMultiRowEditFor stores the field list and
 * hooks CellValueChanged, waiting for Loaded if the grid has no TableView yet.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DorriRio.Controls
{
	/// <summary>
	/// Zorgt dat bij inline edit mode er in de eerste kolom wordt gegaan
	/// </summary>
	public static class RadGridViewExtensions
	{
		/// <summary>
		/// Returns the leftmost shown column by VisibleIndex, not by declaration order, or null
		/// when no column is visible.
		/// </summary>
		public static GridColumn FirstVisibleColumn(this GridControl grid) =>
			grid.Columns
			.OfType<GridColumn>()
			.Where(c => c.Visible)
			.OrderBy(c => c.VisibleIndex)
			.FirstOrDefault();

		/// <summary>
		/// Same filter and order as FirstVisibleColumn, evaluated lazily, so it reflects the
		/// columns at enumeration time.
		/// </summary>
		public static IEnumerable<GridColumn> VisibleColumns(this GridControl grid) =>
			grid.Columns
			.OfType<GridColumn>()
			.Where(c => c.Visible)
			.OrderBy(c => c.VisibleIndex);

		public static void SetFirstVisibleColumnCurrent(this GridControl grid)
		{
			var column = grid.FirstVisibleColumn();
			// With no visible column, the current column stays as it was.
			if (column != null)
				grid.CurrentColumn = column;
		}

		/// <summary>
		/// The column is chosen first, then the row is made current, selected and scrolled into
		/// view, and only then is the editor shown, so the editor opens on that cell. With
		/// keepColumn true the current column is kept, and a null row edits whatever row is already
		/// current.
		/// </summary>
		public static void BeginEdit(this GridControl grid, object row, bool keepColumn = false)
		{
			if (!keepColumn)
				grid.SetFirstVisibleColumnCurrent();

			if (row != null)
			{
				grid.CurrentItem = row;
				grid.SelectedItem = row;
				grid.View?.ScrollIntoView(row);
			}

			if (grid.View is TableView tableView)
				tableView.ShowEditor();
		}

		public static void CommitEdit(this GridControl grid)
		{
			// Does nothing when the grid has no view.
			grid.View?.CommitEditing();
		}

		/// <summary>
		/// A grid stays in this map until UnWatchGroupsExpanded removes it or the grid is collected.
		/// </summary>
		private static readonly ConditionalWeakTable<GridControl, List<int>> ExpandedGroups = new();

		/// <summary>
		/// Only TableView grids are tracked, and a repeat call returns early, so the handlers are
		/// never subscribed twice.
		/// </summary>
		public static void WatchGroupsExpanded(this GridControl grid)
		{
			if (grid.View is not TableView || ExpandedGroups.TryGetValue(grid, out _))
				return;

			ExpandedGroups.Add(grid, new List<int>());
			grid.GroupRowExpanded += OnGroupRowExpanded;
			grid.GroupRowCollapsed += OnGroupRowCollapsed;
		}

		public static void UnWatchGroupsExpanded(this GridControl grid)
		{
			if (grid.View is not TableView || !ExpandedGroups.TryGetValue(grid, out _))
				return;

			grid.GroupRowExpanded -= OnGroupRowExpanded;
			grid.GroupRowCollapsed -= OnGroupRowCollapsed;
			ExpandedGroups.Remove(grid);
		}

		private static void OnGroupRowExpanded(object sender, RowEventArgs e)
		{
			// The Contains check keeps each handle once, so expanding a group, collapsing it and
			// expanding it again leaves one entry.
			if (sender is GridControl grid && ExpandedGroups.TryGetValue(grid, out var list))
			{
				if (!list.Contains(e.RowHandle))
					list.Add(e.RowHandle);
			}
		}

		private static void OnGroupRowCollapsed(object sender, RowEventArgs e)
		{
			// Removing a handle that is not in the list does nothing.
			if (sender is GridControl grid && ExpandedGroups.TryGetValue(grid, out var list))
				list.Remove(e.RowHandle);
		}

		/// <summary>
		/// Returns false for grids that were never watched and for groups not seen expanding since
		/// watching began.
		/// </summary>
		public static bool IsExpanded(this GridControl grid, int groupRowHandle) =>
			ExpandedGroups.TryGetValue(grid, out var list) && list.Contains(groupRowHandle);

		private static void OnWatchGroup(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is not GridControl grid)
				return;

			// Any value other than true, including false, stops watching.
			if (e.NewValue is bool watch && watch)
				grid.WatchGroupsExpanded();
			else
				grid.UnWatchGroupsExpanded();
		}

		private static readonly ConditionalWeakTable<GridControl, List<string>> MultiEditItems = new();

		public static readonly DependencyProperty EnableMultiRowEditForProperty =
			DependencyProperty.RegisterAttached(
				"EnableMultiRowEditFor",
				typeof(string),
				typeof(RadGridViewExtensions),
				new PropertyMetadata(null, OnEnableMultiRowEditFor));

		private static void OnEnableMultiRowEditFor(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// A null value returns early and leaves the earlier list and handler in place.
			if (d is not GridControl grid || e.NewValue is not string fieldNames)
				return;

			// For example, "Amount; Note,," becomes the list Amount, Note.
			var list = fieldNames.Split(new[] { ',', ';' })
			                     .Select(s => s.Trim())
			                     .Where(s => s.Length > 0)
			                     .ToList();

			MultiEditItems.AddOrUpdate(grid, list);

			if (grid.View is TableView tableView)
			{
				// Unsubscribing before subscribing keeps exactly one handler when the property is
				// set again.
				tableView.CellValueChanged -= OnCellValueChanged;
				tableView.CellValueChanged += OnCellValueChanged;
			}
			else
				grid.Loaded += AttachMultiEdit;
		}

		private static void AttachMultiEdit(object sender, RoutedEventArgs e)
		{
			if (sender is not GridControl grid)
				return;

			// Detaching here means the hookup runs only on the first Loaded.
			grid.Loaded -= AttachMultiEdit;

			if (grid.View is TableView tableView)
			{
				tableView.CellValueChanged -= OnCellValueChanged;
				tableView.CellValueChanged += OnCellValueChanged;
			}
		}

		private static void OnCellValueChanged(object sender, CellValueChangedEventArgs e)
		{
			if (sender is not TableView view)
				return;

			var grid = view.Grid;

			if (!MultiEditItems.TryGetValue(grid, out var watchedFields))
				return;

			var fieldName = e.Column?.FieldName;
			// The match against the field list is exact and case-sensitive.
			if (string.IsNullOrEmpty(fieldName) || !watchedFields.Contains(fieldName))
				return;

			// The value goes by reflection to the same-named public property of each selected
			// item, including the edited one. Items without that property are skipped.
			foreach (var item in grid.SelectedItems)
			{
				var prop = item?.GetType().GetProperty(fieldName);
				if (prop == null)
					continue;

				prop.SetValue(item, e.Value);
			}
		}

		public static readonly DependencyProperty WatchGroupsProperty =
			DependencyProperty.RegisterAttached(
				"WatchGroups",
				typeof(bool),
				typeof(RadGridViewExtensions),
				new PropertyMetadata(false, OnWatchGroup));

		/// <summary>
		/// Has no change callback; the value is only stored and read back through
		/// GetTotalLengthAggregate.
		/// </summary>
		public static readonly DependencyProperty TotalLengthAggregateProperty =
			DependencyProperty.RegisterAttached(
				"TotalLengthAggregate",
				typeof(bool),
				typeof(RadGridViewExtensions),
				new PropertyMetadata(false));

		public static readonly DependencyProperty AutoExpandGroupsProperty =
			DependencyProperty.RegisterAttached(
				"AutoExpandGroups",
				typeof(bool),
				typeof(RadGridViewExtensions),
				new PropertyMetadata(false, OnAutoExpandGroups));

		private static void OnAutoExpandGroups(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// A true value makes every later ItemsSourceChanged and Loaded call ExpandAllGroups.
			if (d is GridControl grid && e.NewValue is bool autoExpand && autoExpand)
			{
				grid.ItemsSourceChanged += (_, _) => grid.ExpandAllGroups();
				grid.Loaded += (_, _) => grid.ExpandAllGroups();
			}
		}

		/// <summary>
		/// The Get and Set pairs below are the static accessors XAML uses for these attached
		/// properties.
		/// </summary>
		public static string GetEnableMultiRowEditFor(DependencyObject target) =>
			(string)target.GetValue(EnableMultiRowEditForProperty);

		public static void SetEnableMultiRowEditFor(DependencyObject target, string value) =>
			target.SetValue(EnableMultiRowEditForProperty, value);

		public static bool GetWatchGroups(DependencyObject target) =>
			(bool)target.GetValue(WatchGroupsProperty);

		public static void SetWatchGroups(DependencyObject target, bool value) =>
			target.SetValue(WatchGroupsProperty, value);

		public static bool GetTotalLengthAggregate(DependencyObject target) =>
			(bool)target.GetValue(TotalLengthAggregateProperty);

		public static void SetTotalLengthAggregate(DependencyObject target, bool value) =>
			target.SetValue(TotalLengthAggregateProperty, value);

		public static bool GetAutoExpandGroups(DependencyObject target) =>
			(bool)target.GetValue(AutoExpandGroupsProperty);

		public static void SetAutoExpandGroups(DependencyObject target, bool value) =>
			target.SetValue(AutoExpandGroupsProperty, value);

	}
}

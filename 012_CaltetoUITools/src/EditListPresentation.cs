/*
 * Connects an ItemsControl to column filtering and to drag-to-group state. Filter choices from a
 * column button update a ColumnFilter, and PushFilter hands the current IEditItemsSource a
 * predicate that reads it. Group changes, from the panel or from code, update EditListGroupState,
 * and PushGroups rebuilds the group descriptions on the list's default collection view. Attach and
 * UseSource can be called in either order, since each pushes the state it affects once its target
 * is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Calteto.Repository;

namespace Calteto.UI.Tools
{
    internal sealed class EditListPresentation
    {
        private readonly ColumnFilter _filter = new ColumnFilter();
        private readonly EditListGroupState _groups = new EditListGroupState();

        private IEditItemsSource? _source;
        private ItemsControl? _list;
        private EditGroupPanel? _panel;
        private Func<IEnumerable?>? _rows;
        private Func<string?>? _fixedGroup;

        public bool AllowGrouping => _groups.IsEnabled;

        public IReadOnlyList<EditGroupChip> Chips => _groups.Chips;

        /// <summary>
        /// The callbacks are called each time groups or filter choices are built, so they reflect
        /// the list's current rows and fixed group.
        /// </summary>
        public void Attach(ItemsControl list, Func<IEnumerable?> rows, Func<string?> fixedGroup)
        {
            _list = list;
            _rows = rows;
            _fixedGroup = fixedGroup;
            PushGroups();
        }

        public void AttachPanel(EditGroupPanel? panel)
        {
            _panel = panel;
            if (panel is null)
            {
                return;
            }

            // The panel is refreshed only when the state actually changed. A duplicate drop, or a
            // drop while grouping is off, leaves the panel as it is.
            panel.ColumnDropped += (_, args) =>
            {
                if (AddGroup(args.Property, args.Header))
                {
                    RefreshPanel();
                }
            };
            panel.GroupRemoved += (_, args) =>
            {
                if (RemoveGroup(args.Property))
                {
                    RefreshPanel();
                }
            };
            RefreshPanel();
        }

        public void UseSource(IEditItemsSource? source)
        {
            _source = source;
            // The filter is applied again on the new source, so existing column filters carry
            // over.
            PushFilter();
            PushGroups();
        }

        public void SetAllowGrouping(bool enabled)
        {
            // Disabling clears the grouped properties, and PushGroups then leaves only the fixed
            // group on the view.
            _groups.SetEnabled(enabled);
            PushGroups();
            RefreshPanel();
        }

        public void RefreshGroups() => PushGroups();

        public bool AddGroup(string property, string header)
        {
            if (!_groups.TryAdd(property, header))
            {
                return false;
            }
            PushGroups();
            return true;
        }

        public bool RemoveGroup(string property)
        {
            if (!_groups.Remove(property))
            {
                return false;
            }
            PushGroups();
            return true;
        }

        public void ShowFilter(SortButton? button)
        {
            if (button == null || !button.ShowFilter || string.IsNullOrWhiteSpace(button.SortProperty))
            {
                return;
            }

            string property = button.SortProperty!;
            List<object?> values = new List<object?>();
            IEnumerable? rows = _rows?.Invoke();
            if (rows != null)
            {
                foreach (object? item in rows)
                {
                    // A null row adds a null value, which becomes the "(Blanks)" choice.
                    values.Add(item == null ? null : item.GetProperty(property));
                }
            }

            IReadOnlyList<ColumnFilterChoice> choices = ColumnValueSort.Choices(values);
            IReadOnlyCollection<string>? included = _filter.IncludedKeys(property);
            button.ShowFilterOptions(choices, included, (keys, allSelected) =>
            {
                // Selecting everything removes the column's filter instead of storing all current
                // keys, so values that appear later are not hidden.
                if (allSelected)
                {
                    _filter.Clear(property);
                }
                else
                {
                    _filter.Set(property, keys);
                }
                // A new predicate is pushed after every change, so the source applies the changed
                // filter.
                PushFilter();
            });
        }

        public static bool DragGroupingEnabled(DependencyObject? source)
        {
            if (source == null)
            {
                return false;
            }

            // An enclosing EditView decides first. A ReadView is consulted only when no EditView
            // is found.
            EditView? edit = source.FindVisualParent<EditView>();
            if (edit != null)
            {
                return edit.AllowGrouping;
            }

            ReadView? read = source.FindVisualParent<ReadView>();
            return read != null && read.AllowGrouping;
        }

        private void PushFilter()
        {
            // The predicate reads _filter when it runs, so it always sees the filter's latest
            // contents.
            _source?.SetRowFilter(row => _filter.Includes(row, (item, property) => item.GetProperty(property)));
        }

        private void PushGroups()
        {
            // When grouping is off, an empty list is passed, so only the fixed group remains.
            ApplyGroups(_list, _fixedGroup?.Invoke(), AllowGrouping ? _groups.Properties : Array.Empty<string>());
        }

        private void RefreshPanel()
        {
            if (_panel == null)
            {
                return;
            }
            // The panel is collapsed while grouping is disabled.
            _panel.Visibility = AllowGrouping ? Visibility.Visible : Visibility.Collapsed;
            _panel.SetGroups(Chips);
        }

        private static void ApplyGroups(ItemsControl? list, string? fixedGroup, IReadOnlyList<string> extra)
        {
            if (list?.ItemsSource == null)
            {
                return;
            }

            // A default view that is not a CollectionView, or a view that cannot group, is left
            // untouched.
            if (CollectionViewSource.GetDefaultView(list.ItemsSource) is not CollectionView view || !view.CanGroup)
            {
                return;
            }

            // DeferRefresh makes the view regroup once, when it is disposed, instead of after each
            // description change. This also happens on the early return below.
            using (view.DeferRefresh())
            {
                view.GroupDescriptions.Clear();
                if (!string.IsNullOrWhiteSpace(fixedGroup))
                {
                    // The fixed group is always the outermost level and groups by the plain
                    // property value.
                    view.GroupDescriptions.Add(new PropertyGroupDescription(fixedGroup));
                }

                if (extra == null)
                {
                    return;
                }

                foreach (string property in extra)
                {
                    // Skipping the fixed group's property avoids grouping twice by the same value.
                    if (string.IsNullOrWhiteSpace(property) || property == fixedGroup)
                    {
                        continue;
                    }
                    // These levels nest in the order the properties were added. They use
                    // FirstCellGroupDescription, so cells holding collections group by their first
                    // element.
                    view.GroupDescriptions.Add(new FirstCellGroupDescription(property));
                }
            }
        }
    }

    internal sealed class FirstCellGroupDescription : GroupDescription
    {
        private readonly string _propertyName;

        public FirstCellGroupDescription(string propertyName)
        {
            _propertyName = propertyName;
        }

        /// <summary>
        /// Group names are labels, so null or empty first values fall under "(Blanks)". A null item
        /// or an empty property name yields a null name.
        /// </summary>
        public override object? GroupNameFromItem(object? item, int level, System.Globalization.CultureInfo culture)
        {
            if (item == null || string.IsNullOrEmpty(_propertyName))
            {
                return null;
            }

            object? raw = item.GetProperty(_propertyName);
            return ColumnValueSort.Label(raw);
        }
    }
}

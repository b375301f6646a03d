/*
 * Attached properties and extension methods that add behaviors to WPF TreeViews: two-way binding
 * of the selected item, expanding on single click and collapsing on double click, scrolling the
 * selection into view, and selecting items by data object or by a backslash-separated name path.
 * Setting the attached SelectedItem selects the matching container. A class-wide handler pushes
 * the tree's own selection back into a bound SelectedItem, and a per-tree guard set stops that
 * write from echoing. Searches only see generated containers, so they update layout and expand
 * nodes to create child containers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Calteto.UI.Tools;

namespace DorriRio.Shell
{
    public static class TreeViewBehaviors
    {
        /// <summary>
        /// Its change callback adds or removes the mouse handlers, so setting it back to false
        /// detaches them.
        /// </summary>
        public static readonly DependencyProperty ExpandOnSingleClickProperty =
            DependencyProperty.RegisterAttached("ExpandOnSingleClick", typeof(bool), typeof(TreeViewBehaviors), 
                new PropertyMetadata(false, OnExpandOnSingleClickChanged));

        /// <summary>
        /// Binds two-way by default, so a view-model property follows the tree's selection without
        /// a Mode in XAML.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(TreeViewBehaviors),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedItemChanged));

        /// <summary>
        /// Trees currently writing their own selection into SelectedItem; the change callback
        /// ignores them so that write doesn't schedule another SelectItem.
        /// </summary>
        static readonly HashSet<TreeView> UpdatingSelection = new();

        static TreeViewBehaviors()
        {
            // Registered for every TreeView, so selection is pushed back even before SelectedItem
            // has ever changed on that tree; trees with no binding on SelectedItem are skipped.
            EventManager.RegisterClassHandler(typeof(TreeView),
                TreeView.SelectedItemChangedEvent,
                new RoutedPropertyChangedEventHandler<object>(OnClassSelectedItemChanged));
        }

        static void OnClassSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (sender is not TreeView tree)
                return;

            if (BindingOperations.GetBindingExpression(tree, SelectedItemProperty) == null)
                return;

            OnTreeSelectedItemChanged(sender, e);
        }

        public static void SetExpandOnSingleClick(DependencyObject element, bool value) =>
            element.SetValue(ExpandOnSingleClickProperty, value);

        public static bool GetExpandOnSingleClick(DependencyObject element) =>
            (bool)element.GetValue(ExpandOnSingleClickProperty);

        public static void SetSelectedItem(DependencyObject element, object? value) =>
            element.SetValue(SelectedItemProperty, value);

        public static object? GetSelectedItem(DependencyObject element) =>
            element.GetValue(SelectedItemProperty);

        static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TreeView tree || UpdatingSelection.Contains(tree))
                return;

            // Unsubscribing first keeps at most one instance handler attached, however many times
            // the property changes.
            tree.SelectedItemChanged -= OnTreeSelectedItemChanged;
            tree.SelectedItemChanged += OnTreeSelectedItemChanged;

            // Skipped when the tree already has this item selected, so no redundant selection is
            // scheduled.
            if (!Equals(tree.SelectedItem, e.NewValue))
                SelectItem(tree, e.NewValue);
        }

        static void OnTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (sender is not TreeView tree)
                return;

            // Marks the tree so OnSelectedItemChanged, raised by the write below, returns at once;
            // finally clears the mark even if the write throws.
            UpdatingSelection.Add(tree);
            try
            {
                SetSelectedItem(tree, e.NewValue);
            }
            finally
            {
                UpdatingSelection.Remove(tree);
            }
        }

        public static void BringItemIntoView(this TreeView tree, object? item) =>
            SelectItem(tree, item);

        static void SelectItem(TreeView tree, object? item)
        {
            // Deferred through the dispatcher so containers for newly bound items can be generated
            // before the search runs.
            tree.Dispatcher.BeginInvoke(() =>
            {
                if (item == null)
                {
                    // A null value clears the selection by deselecting the current item's
                    // container, if one has been generated.
                    if (FindContainer(tree, tree.SelectedItem) is TreeViewItem current)
                    {
                        current.IsSelected = false;
                    }
                }
                else
                {
                    TrySelect(tree, item);
                }
            });
        }

        /// <summary>
        /// Depth-first search over generated containers only; an item inside a collapsed or not yet
        /// generated branch yields null.
        /// </summary>
        static TreeViewItem? FindContainer(ItemsControl parent, object? item)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem found)
                return found;
            foreach (var child in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem container &&
                    FindContainer(container, item) is TreeViewItem nested)
                    return nested;
            }
            return null;
        }

        static bool TrySelect(ItemsControl parent, object target)
        {
            // Forces container generation for this level so ContainerFromItem can find children
            // that were just added or expanded.
            parent.UpdateLayout();

            // Direct children are checked before descending, so a match on this level wins over an
            // equal item deeper down.
            foreach (var item in parent.Items)
            {
                if (Equals(item, target) &&
                    parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem container)
                {
                    container.IsSelected = true;
                    container.BringIntoView();
                    return true;
                }
            }

            foreach (var item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is not TreeViewItem container || !container.HasItems)
                    continue;
                // Each branch is expanded to generate its children. If it was collapsed and the
                // target isn't below it, it is collapsed again, so only the branches leading to
                // the match stay open.
                bool wasExpanded = container.IsExpanded;
                container.IsExpanded = true;
                container.UpdateLayout();
                if (TrySelect(container, target))
                    return true;
                if (!wasExpanded)
                    container.IsExpanded = false;
            }

            return false;
        }

        public static void SetScrollSelectedIntoView(DependencyObject element, bool value) =>
            element.SetValue(ScrollSelectedIntoViewProperty, value);

        public static bool GetScrollSelectedIntoView(DependencyObject element) =>
            (bool)element.GetValue(ScrollSelectedIntoViewProperty);

        static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.RegisterAttached("SelectedItemsStore", typeof(IList), typeof(TreeViewBehaviors));

        /// <summary>
        /// Returns the list stored in the SelectedItemsStore attached property when present.
        /// Otherwise it returns the selected item as a one-element array, or an empty array when
        /// nothing is selected.
        /// </summary>
        public static IList GetSelectedItems(TreeView tree)
        {
            if (tree.GetValue(SelectedItemsProperty) is IList list)
                return list;

            return tree.SelectedItem != null ? new[] { tree.SelectedItem } : Array.Empty<object>();
        }

        static void OnExpandOnSingleClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TreeView tree)
                return;

            // Both handlers are removed first so that enabling again never subscribes them twice.
            tree.PreviewMouseLeftButtonDown -= CollapseOnDoubleClick;
            tree.PreviewMouseLeftButtonUp -= ExpandOnClick;

            if (e.NewValue is bool enable && enable)
            {
                tree.PreviewMouseLeftButtonDown += CollapseOnDoubleClick;
                tree.PreviewMouseLeftButtonUp += ExpandOnClick;
            }
        }

        /// <summary>
        /// Per tree, the item just collapsed by a double click; weak keys let a discarded tree be
        /// collected without removing its entry.
        /// </summary>
        static readonly ConditionalWeakTable<TreeView, TreeViewItem> ClosedByDoubleClick = new();

        static void CollapseOnDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is not TreeView tree)
                return;

            // The first click of a pair clears any stale record, so the mouse-up that follows
            // expands normally.
            if (e.ClickCount < 2)
            {
                ClosedByDoubleClick.Remove(tree);
                return;
            }

            if (e.OriginalSource is not DependencyObject source)
                return;
            // Clicks on the expander toggle button are left to the button itself.
            if (IsExpander(source))
                return;

            var item = FindAncestor<TreeViewItem>(source);
            if (item == null || !item.HasItems || !item.IsExpanded)
                return;

            // The record makes the mouse-up of this double click skip expansion, which would
            // otherwise reopen the node just closed. Marking the preview event handled makes later
            // handlers skip it by default.
            ClosedByDoubleClick.Remove(tree);
            ClosedByDoubleClick.Add(tree, item);
            item.IsExpanded = false;
            e.Handled = true;
        }

        static void ExpandOnClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is not TreeView tree)
                return;

            // A record means this mouse-up ends a double click that just collapsed a node, so
            // expansion is skipped once and the record is cleared.
            if (ClosedByDoubleClick.TryGetValue(tree, out var closed))
            {
                ClosedByDoubleClick.Remove(tree);
                return;
            }

            if (e.OriginalSource is not DependencyObject source)
                return;

            if (IsExpander(source))
                return;

            // A single click only ever expands; collapsing is left to a double click or the
            // expander.
            var item = FindAncestor<TreeViewItem>(source);
            if (item != null && item.HasItems && !item.IsExpanded)
                item.IsExpanded = true;
        }

        static bool IsExpander(DependencyObject source)
        {
            return FindAncestor<ToggleButton>(source) != null;
        }

        static void OnScrollSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TreeView tree)
                return;

            tree.SelectedItemChanged -= ScrollSelected;

            if (e.NewValue is bool enable && enable)
                tree.SelectedItemChanged += ScrollSelected;
        }

        static void ScrollSelected(object? sender, RoutedPropertyChangedEventArgs<object?> e)
        {
            if (sender is not TreeView tree || e.NewValue == null)
                return;

            // Deferred so the new item's container has been generated; ContainerFromItem on the
            // tree itself finds only top-level containers.
            tree.Dispatcher.BeginInvoke(() =>
            {
                if (tree.ItemContainerGenerator.ContainerFromItem(e.NewValue) is TreeViewItem container)
                    container.BringIntoView();
            });
        }

        /// <summary>
        /// Walks the tree one level per backslash-separated segment, matching each item's PathText
        /// exactly. For "Root\Reports" it finds the top-level item named "Root", expands it, then
        /// searches that item's children for "Reports". It returns null for a blank path or at the
        /// first unmatched segment, leaving the levels already matched expanded.
        /// </summary>
        public static TreeViewItem? GetItemByPath(this TreeView tree, string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return null;

            ItemsControl parent = tree;
            TreeViewItem? current = null;
            foreach (var segment in path.Split('\\'))
            {
                parent.UpdateLayout();
                current = null;
                foreach (var item in parent.Items)
                {
                    if (parent.ItemContainerGenerator.ContainerFromItem(item) is not TreeViewItem container)
                        continue;
                    if (PathText(item) == segment)
                    {
                        current = container;
                        break;
                    }
                }
                if (current == null)
                    return null;
                // Every matched level, the last one included, is expanded so the next segment's
                // children get containers.
                current.IsExpanded = true;
                current.UpdateLayout();
                parent = current;
            }
            return current;
        }
        public static void BringPathIntoView(this TreeView tree, string path)
        {
            var item = tree.GetItemByPath(path);
            if (item == null)
                return;
            item.IsSelected = true;
            item.BringIntoView();
        }

        /// <summary>
        /// Reads a PathName property, falling back to Name, by reflection on the runtime type. It
        /// returns null when neither property exists or the value is null, and null never equals a
        /// segment.
        /// </summary>
        static string? PathText(object item)
        {
            var type = item.GetType();
            PropertyInfo? p = type.GetProperty("PathName") ?? type.GetProperty("Name");
            return p?.GetValue(item)?.ToString();
        }
        static T? FindAncestor<T>(DependencyObject? current)
            where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T match)
                    return match;

                current = current.GetParent();
            }

            return null;
        }
        /// <summary>
        /// Turning it on subscribes ScrollSelected, which brings each newly selected top-level
        /// container into view.
        /// </summary>
        public static readonly DependencyProperty ScrollSelectedIntoViewProperty =
            DependencyProperty.RegisterAttached("ScrollSelectedIntoView",
                typeof(bool), typeof(TreeViewBehaviors),
                new PropertyMetadata(false, OnScrollSelectedChanged));
    }
}

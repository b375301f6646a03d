/*
 * Rebuilds a WPF TreeView's rows and puts back the branch expansion that existed before, and
 * separately searches the tree for an item to select. Refresh first snapshots the expanded
 * branches as a tree of ExpandedNode records. It then rebinds the child ItemsSource of each
 * realized top-level container and forces layout. Finally Restore replays the snapshot, matching
 * items through ContainerFromItem. Select walks the tree depth-first and expands branches only
 * while it searches them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorriRio.Bids;

/// <summary>
/// Forces the TreeView visual tree to rebuild against the backing collection. The
/// top-level items' <see cref="ItemsControl.ItemsSource"/> is rebound so WPF regenerates
/// the rows. The branches that were expanded before the refresh are expanded again afterwards.
/// </summary>
public static class BidTreePartLayout
{
    /// <summary>
    /// Records one expanded container's item and the expanded containers beneath it, so Restore can
    /// replay expansion one level at a time.
    /// </summary>
    private sealed class ExpandedNode(object item)
    {
        public object Item { get; } = item;
        public List<ExpandedNode> Children { get; } = [];
    }

    public static void Refresh(TreeView tree)
    {
        // Capture must run before rebinding, because rebinding regenerates the child containers
        // and their expansion state with them.
        var expanded = Capture(tree);
        foreach (object part in tree.Items.Cast<object>().ToList())
        {
            // Items whose container has not been generated, such as virtualized rows, give null
            // here and are skipped.
            if (tree.ItemContainerGenerator.ContainerFromItem(part) is not TreeViewItem container)
                continue;

            bool isExpanded = container.IsExpanded;
            RebindItemsSource(container);
            container.IsExpanded = isExpanded;
        }

        // Forcing layout makes WPF generate the new child containers now, so Restore's lookups can
        // find them.
        tree.UpdateLayout();
        Restore(tree, expanded);
    }

    /// <summary>
    /// Search expands only the branches it must traverse. A branch that was collapsed
    /// before the search is collapsed again when it turns out to contain no match.
    /// </summary>
    public static bool Select(TreeView tree, object item)
    {
        return SelectCore(tree, item);
    }

    private static bool SelectCore(ItemsControl parent, object item)
    {
        // Layout is forced first so that containers for parent.Items exist before they are looked
        // up.
        parent.UpdateLayout();

        // Direct children are checked before any descent, so a match at this level wins over
        // deeper ones; Equals uses the item's own equality, not reference identity.
        foreach (object child in parent.Items)
        {
            if (!Equals(child, item))
                continue;

            if (parent.ItemContainerGenerator.ContainerFromItem(child) is TreeViewItem container)
            {
                container.IsSelected = true;
                container.BringIntoView();
                return true;
            }
        }

        foreach (object child in parent.Items)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(child) is not TreeViewItem container
                || !container.HasItems)
                continue;

            bool wasExpanded = container.IsExpanded;
            // Expanding and then updating layout generates the grandchild containers that the
            // recursive call looks up.
            container.IsExpanded = true;
            container.UpdateLayout();

            if (SelectCore(container, item))
                return true;

            if (!wasExpanded)
                container.IsExpanded = false;
        }

        return false;
    }

    private static void RebindItemsSource(TreeViewItem item)
    {
        // A bound ItemsSource is cleared and the same binding is set again, so it is re-evaluated;
        // an unbound one is reset by clearing it and reassigning the same collection.
        var binding = BindingOperations.GetBindingBase(item, ItemsControl.ItemsSourceProperty);
        if (binding is not null)
        {
            BindingOperations.ClearBinding(item, ItemsControl.ItemsSourceProperty);
            BindingOperations.SetBinding(item, ItemsControl.ItemsSourceProperty, binding);
            return;
        }

        var source = item.ItemsSource;
        if (source is null)
            return;

        item.ClearValue(ItemsControl.ItemsSourceProperty);
        item.ItemsSource = source;
    }

    private static List<ExpandedNode> Capture(ItemsControl parent)
    {
        var nodes = new List<ExpandedNode>();

        foreach (object child in parent.Items)
        {
            // Only expanded containers are recorded and descended into, so expansion inside a
            // collapsed branch is not kept.
            if (parent.ItemContainerGenerator.ContainerFromItem(child) is not TreeViewItem container
                || !container.IsExpanded)
                continue;

            var node = new ExpandedNode(child);
            node.Children.AddRange(Capture(container));
            nodes.Add(node);
        }

        return nodes;
    }

    private static void Restore(ItemsControl parent, List<ExpandedNode> expanded)
    {
        foreach (var node in expanded)
        {
            if (parent.ItemContainerGenerator.ContainerFromItem(node.Item) is not TreeViewItem container)
                continue;

            container.IsExpanded = true;

            if (node.Children.Count > 0)
            {
                // Layout is updated before recursing so that the next level's containers exist.
                container.UpdateLayout();
                Restore(container, node.Children);
            }
        }
    }
}

using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using Cards.Documents;

namespace DorriRio.Bids;

/// <summary>
/// Optional hide of KISS <c>bidPart</c> rows in the bid work-area TreeList. Default shows all rows.
/// Subscribe to <see cref="IncludePartsChanged"/> to re-apply binding/selection when the flag toggles.
/// </summary>
public static class BidTreeParts
{
    /// <summary>
    /// Defaults to true, so every row shows until something turns parts off.
    /// </summary>
    public static bool IncludeParts { get; private set; } = true;

    public static event Action? IncludePartsChanged;

    public static void SetIncludeParts(bool includeParts)
    {
        // Setting the same value raises no event, so subscribers rebind only on a real toggle.
        if (IncludeParts == includeParts)
            return;

        IncludeParts = includeParts;
        IncludePartsChanged?.Invoke();
    }

    public static bool IsPart(object? item) => item is IBidPart;

    public static IEnumerable? BidItemChildren(object? node)
        => (node as IBidItemVM)?.children;

    /// <summary>
    /// After toggling parts off / on, keep the current selection when the node still exists.
    /// If a part is hidden, climb to the nearest visible bid row (e.g. bidGroup).
    /// </summary>
    public static object? SelectionAfterHidingParts(
        object? current,
        IEnumerable? roots,
        Func<object, IEnumerable?> childrenOf)
    {
        // Anything that is not a part stays visible, so it is kept as the selection unchanged.
        if (current is not IBidPart)
            return current;

        var host = FindParent(roots, current, childrenOf);
        // Parts can nest under parts, so keep climbing until an ancestor is not a part; null when
        // none is found under the roots.
        while (host is IBidPart)
            host = FindParent(roots, host, childrenOf);

        return host;
    }

    /// <summary>
    /// Keyed weakly on the source collection, so a filter lives only as long as its source and is
    /// reused on later lookups.
    /// </summary>
    private static readonly ConditionalWeakTable<object, BidTreeChildFilter> Filters = new();

    public static object View(IEnumerable source)
    {
        if (IncludeParts)
            return source;

        if (!Filters.TryGetValue(source, out var filter))
        {
            filter = new BidTreeChildFilter(source);
            Filters.Add(source, filter);
        }
        else
        {
            // A cached filter may be stale after the source changed, so refresh it before handing
            // it back.
            filter.EnsureCurrent();
        }

        return filter;
    }

    private static object? FindParent(IEnumerable? nodes, object target, Func<object, IEnumerable?> childrenOf)
    {
        if (nodes is null)
            return null;

        foreach (var node in nodes)
        {
            if (node is null)
                continue;

            var children = childrenOf(node);
            if (children is null)
                continue;

            foreach (var child in children)
            {
                if (child is null)
                    continue;

                // Matches by reference, so an equal but distinct item is not treated as the
                // target.
                if (ReferenceEquals(child, target))
                    return node;

                // Depth-first search; the first match in tree order wins.
                var hit = FindParent(new[] { child }, target, childrenOf);
                if (hit is not null)
                    return hit;
            }
        }

        return null;
    }
}

/// <summary>
/// Passes bound child collections through <see cref="BidTreeParts.View"/> so part rows are hidden when excluded.
/// </summary>
public sealed class BidTreeChildrenConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
    {
        // Non-collection values, including null, pass through unchanged.
        if (value is not IEnumerable e)
            return value;

        return BidTreeParts.View(e);
    }

    /// <summary>
    /// One-way only; edits never flow back to the source.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        => Binding.DoNothing;
}

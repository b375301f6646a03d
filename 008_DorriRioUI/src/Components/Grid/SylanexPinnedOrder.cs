using System.Collections;
using System.Collections.Specialized;
using MudBlazor;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Pins rows ahead of a grid column's sort order by wrapping each column
/// sort's comparer.
/// <para>
/// The comparer carries its own key: the sort function is replaced with one
/// that pairs the pin order with the column value, and the comparer orders
/// those pairs.
/// </para>
/// </summary>
internal static class SylanexPinnedOrder
{
    /// <summary>
    /// Wrap every column sort's comparer so rows carrying a smaller
    /// <paramref name="order"/> sort first, ahead of the column's own sort.
    /// A null order removes any wrap left behind.
    /// </summary>
    public static void Apply<T>(
        Dictionary<string, SortDefinition<T>> sorts,
        Func<T, int>? order)
    {
        // ToList snapshot, because entries are replaced in the dictionary while iterating.
        foreach (var (name, sort) in sorts.ToList())
        {
            // Sorts without a sort function cannot carry a key and are left untouched.
            if (sort.SortFunc is null)
            {
                continue;
            }

            var existing = sort.Comparer as PinnedComparer<T>;
            // Already wrapped with the same order delegate and direction, so there is nothing to
            // rebuild.
            if (existing is not null
                && order is not null
                && existing.Descending == sort.Descending
                && Equals(existing.Order, order))
            {
                continue;
            }

            // When rewrapping, the original column function and comparer come from the existing
            // wrap, so wraps never nest.
            var column = existing?.Column ?? sort.SortFunc;
            var inner = existing is not null ? existing.Inner : sort.Comparer;

            if (order is null)
            {
                // No pin order any more: restore the unwrapped sort.
                if (existing is not null)
                {
                    sorts[name] = sort with { SortFunc = column, Comparer = inner };
                }

                continue;
            }

            var comparer = new PinnedComparer<T>(order, column, inner, sort.Descending);
            // SortFunc and Comparer are swapped together: the comparer casts every key to
            // PinnedKey, so one without the other would fail at compare time.
            sorts[name] = sort with { SortFunc = comparer.Key, Comparer = comparer };
        }
    }

    /// <summary>
    /// An items list ordered by the pin order. The source is forwarded as-is,
    /// so a live list stays live: its change notifications pass through.
    /// </summary>
    internal sealed class PinnedItems<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        public PinnedItems(IEnumerable<T> source, Func<T, int> order)
        {
            Source = source;
            Order = order;
        }

        public IEnumerable<T> Source { get; }

        public Func<T, int> Order { get; }

        /// <summary>
        /// Reordered on every enumeration, so pin changes show without rebuilding the list; OrderBy
        /// is stable for equal orders.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => Source.OrderBy(Order).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public event NotifyCollectionChangedEventHandler? CollectionChanged
        {
            add
            {
                // A source without change notifications simply drops subscribers.
                if (Source is INotifyCollectionChanged changed)
                {
                    changed.CollectionChanged += value;
                }
            }

            remove
            {
                if (Source is INotifyCollectionChanged changed)
                {
                    changed.CollectionChanged -= value;
                }
            }
        }
    }

    /// <summary>
    /// Compares pin order first (negated when descending), then the column
    /// values with the inner comparer.
    /// </summary>
    internal sealed class PinnedComparer<T>(
        Func<T, int> order,
        Func<T, object?> column,
        IComparer<object?>? inner,
        bool descending) : IComparer<object?>
    {
        public Func<T, int> Order { get; } = order;

        public Func<T, object?> Column { get; } = column;

        public IComparer<object?>? Inner { get; } = inner;

        public bool Descending { get; } = descending;

        public object? Key(T item) => new PinnedKey(Order(item), Column(item));

        public int Compare(object? x, object? y)
        {
            var a = (PinnedKey)x!;
            var b = (PinnedKey)y!;

            var byOrder = a.Order.CompareTo(b.Order);
            if (byOrder != 0)
            {
                // The grid reverses the whole comparison when descending, so negating here keeps
                // pinned rows first either way.
                return Descending ? -byOrder : byOrder;
            }

            // Ties on pin order fall back to the column's own comparer, or the default when none
            // was set.
            return (Inner ?? Comparer<object?>.Default).Compare(a.Value, b.Value);
        }
    }

    /// <summary>
    /// Pin order paired with the column value.
    /// </summary>
    private readonly record struct PinnedKey(int Order, object? Value);
}

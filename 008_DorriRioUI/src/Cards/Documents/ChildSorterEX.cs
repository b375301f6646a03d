namespace Cards.Documents;

/// <summary>
/// Moving one child of a sorted list a place earlier or later: the list is taken in sort-number
/// order, the item moves one place, and the children are numbered 1, 2, 3... in their new order.
/// </summary>
public static class ChildSorterEX
{
    public static double NextPartSort(IEnumerable<ISortNumber> items) => items.NextPartSort();

    public static void MovePartPrevious<T>(this IEnumerable<T> items, T item) where T : ISortNumber => Move(items, item, -1);

    public static void MovePartNext<T>(this IEnumerable<T> items, T item) where T : ISortNumber => Move(items, item, +1);

    private static void Move<T>(IEnumerable<T> items, T item, int step) where T : ISortNumber
    {
        var ordered = items.OrderBy(child => child.sortNumber).ToList();
        var from = ordered.FindIndex(child => ReferenceEquals(child, item));
        var to = from + step;
        if (from < 0 || to < 0 || to >= ordered.Count) return;
        ordered.RemoveAt(from);
        ordered.Insert(to, item);
        for (var i = 0; i < ordered.Count; i++)
        {
            if (ordered[i].sortNumber != i + 1) ordered[i].sortNumber = i + 1;
        }
    }
}

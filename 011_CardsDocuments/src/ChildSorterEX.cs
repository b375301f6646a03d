namespace Cards.Documents;

/// <summary>
/// Moves a row one place up or down among its siblings by exchanging sort numbers; siblings
/// that share sort numbers are numbered 1, 2, 3... in their current order first.
/// </summary>
public static class ChildSorterEX
{
    public static void MovePartPrevious<T>(this IEnumerable<T> items, T item) => Move(items, item, -1);

    public static void MovePartNext<T>(this IEnumerable<T> items, T item) => Move(items, item, 1);

    /// <summary>The sort number after the last of the items: the highest plus one, or 1 for none.</summary>
    public static double NextPartSort(IEnumerable<ISortNumber> items) => items.NextPartSort();

    static void Move<T>(IEnumerable<T> items, T item, int step)
    {
        if (item is not ISortNumber moved || items is null)
            return;
        var ordered = items.OfType<ISortNumber>().OrderBy(i => i.sortNumber).ToList();
        var index = ordered.FindIndex(i => ReferenceEquals(i, moved));
        var other = index + step;
        if (index < 0 || other < 0 || other >= ordered.Count)
            return;
        if (ordered.Select(i => i.sortNumber).Distinct().Count() < ordered.Count)
        {
            for (var i = 0; i < ordered.Count; i++)
                ordered[i].sortNumber = i + 1;
        }
        (moved.sortNumber, ordered[other].sortNumber) = (ordered[other].sortNumber, moved.sortNumber);
    }
}

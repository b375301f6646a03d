namespace Cards.Documents;

public static class NextPartSortEX
{
    /// <summary>
    /// The sort number after the last of the items: the highest plus one, or 1 for none.
    /// </summary>
    public static double NextPartSort(this IEnumerable<ISortNumber> items)
        => items.Select(item => item.sortNumber).DefaultIfEmpty(0).Max() + 1;
}

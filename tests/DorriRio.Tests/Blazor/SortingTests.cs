/*
 * Checks the sorting helpers. NumericSorter compares mixed objects: numbers by value with null
 * first, and text with the digits read as numbers and case ignored. NaturalComparable gives the
 * same natural order inside OrderBy. OriginalOrderComparableSelector orders items by their
 * position in a source list.
 */
using Calteto.Blazor;
using DynamicData.Binding;

namespace DorriRio.Tests.Blazor;

public class SortingTests
{
    [Fact]
    public void Mixed_values_sort_numbers_by_value_and_text_logically()
    {
        var marks = new List<object> { "item10", "item2", "Item1" };
        marks.Sort(new NumericSorter().Compare);
        // "item2" comes before "item10" because the digits compare as numbers, and "Item1" comes
        // first even with its capital letter.
        Assert.Equal(["Item1", "item2", "item10"], marks);
        Assert.True(new NumericSorter().Compare(2m, 10m) < 0);
        Assert.True(new NumericSorter().Compare(null, 2m) < 0);

        // The AlphaNumeric sort type wraps column values in NaturalComparable.
        Assert.Equal(["A", "B9", "B10"], new[] { "B10", "B9", "A" }.OrderBy(s => new NaturalComparable(s)));
    }

    [Fact]
    public void Original_order_comparer_puts_items_back_in_source_order()
    {
        var source = new List<string> { "c", "a", "b" };
        var comparer = new OriginalOrderComparableSelector(source).Comparer<string>();
        var shuffled = new List<string> { "a", "b", "c" };
        shuffled.Sort(comparer);
        Assert.Equal(source, shuffled);

        shuffled.Sort(new OriginalOrderComparableSelector(source).Comparer<string>(SortDirection.Descending));
        // Descending reverses the source order c, a, b into b, a, c.
        Assert.Equal(["b", "a", "c"], shuffled);
    }
}

/*
 * Checks the column sorting of EditItemsSource: the item set is taken once and read again after
 * each Sort call, so the asserts show that the same shown sequence follows later sorts and, for an
 * observable source, later additions. AlphaNumeric compares the number inside Mark by value, so B9
 * sorts before B10.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Calteto.Blazor;

namespace DorriRio.Tests.Blazor;

public class EditItemsSourceTests
{
    // Rows are documents, which compare themselves (BaseDocument is IComparable): the pipeline
    // orders the first items before any column sort arrives.
    public class Row(string mark, int quan) : IComparable
    {
        /// <summary>
        /// Every pair compares equal, so before any column sort the rows are shown in list order,
        /// as the first assert checks.
        /// </summary>
        public int CompareTo(object? other) => 0;
        public string Mark { get; set; } = mark;
        public int Quan { get; set; } = quan;
    }

    [Fact]
    public void Column_sorts_replace_or_join_and_no_sort_restores_the_original_order()
    {
        var rows = new List<Row> { new("B10", 1), new("A", 2), new("B9", 2) };
        var source = new EditItemsSource<Row>(rows);
        var shown = source.ItemSet()!;
        Assert.Equal(["B10", "A", "B9"], shown.Select(r => r.Mark));

        // Ascending alphanumeric: A, then B9 before B10 because 9 is less than 10.
        source.Sort("Mark", ListSortDirection.Ascending, add: false, SortType.AlphaNumeric);
        Assert.Equal(["A", "B9", "B10"], shown.Select(r => r.Mark));

        // A second column joins the first; the first added stays the leading key.
        source.Sort("Quan", ListSortDirection.Descending, add: false, SortType.Regular);
        // Trace: Quan descending leads, so the Quan 2 rows A and B9 come before B10 (Quan 1).
        // Within Quan 2, Mark descending puts B9 before A.
        source.Sort("Mark", ListSortDirection.Descending, add: true, SortType.AlphaNumeric);
        Assert.Equal(["B9", "A", "B10"], shown.Select(r => r.Mark));

        // A null direction without add clears every sort and brings back the list order.
        source.Sort("Mark", null, add: false, SortType.Regular);
        Assert.Equal(["B10", "A", "B9"], shown.Select(r => r.Mark));
    }

    [Fact]
    public void Joining_a_column_with_no_direction_keeps_the_current_sorts()
    {
        var rows = new ObservableCollection<Row> { new("B10", 1), new("A", 2), new("B9", 2) };
        var source = new EditItemsSource<Row>(rows);
        var shown = source.ItemSet()!;

        source.Sort("Mark", ListSortDirection.Descending, add: false, SortType.AlphaNumeric);
        // A null direction with add: true leaves the Mark sort in place. The later row C is sorted
        // in ahead of B10, B9 and A.
        source.Sort("Quan", null, add: true, SortType.Regular);
        rows.Add(new("C", 1));
        Assert.Equal(["C", "B10", "B9", "A"], shown.Select(r => r.Mark));
    }
}

using Cards.Documents;

namespace DorriRio.Tests.Bids;

public class TakeoffOrderTests
{
    static List<bidPart> Rows(params double[] sortNumbers) =>
        sortNumbers.Select(n => new bidPart { sortNumber = n }).ToList();

    static IEnumerable<bidPart> InOrder(IEnumerable<bidPart> rows) => rows.OrderBy(r => r.sortNumber);

    [Fact]
    public void Moving_a_row_up_or_down_swaps_it_with_its_neighbour_and_stops_at_the_ends()
    {
        var rows = Rows(10, 20, 30);
        var (a, b, c) = (rows[0], rows[1], rows[2]);

        rows.MovePartPrevious(c);
        Assert.Equal(new[] { a, c, b }, InOrder(rows));

        rows.MovePartNext(a);
        Assert.Equal(new[] { c, a, b }, InOrder(rows));

        rows.MovePartPrevious(c);
        rows.MovePartNext(b);
        Assert.Equal(new[] { c, a, b }, InOrder(rows));
    }

    [Fact]
    public void Rows_sharing_a_sort_number_are_numbered_in_order_before_the_move()
    {
        var rows = Rows(1, 1, 1);
        var (a, b, c) = (rows[0], rows[1], rows[2]);

        rows.MovePartNext(a);

        Assert.Equal(new[] { b, a, c }, InOrder(rows));
        Assert.Equal(new[] { 1d, 2d, 3d }, InOrder(rows).Select(r => r.sortNumber));
    }
}

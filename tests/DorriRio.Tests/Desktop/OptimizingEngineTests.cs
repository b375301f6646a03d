/*
 * Checks OptimizingEngine.SimpleNest, which cuts marked NestingItem parts from stock pieces. It
 * returns the stock used, with its parts and remnant, and the parts that fit nowhere. A third
 * NestingItem constructor argument is a quantity already cut: that many stock pieces are passed
 * over, and that many pieces of a part line are not cut again. NestEmptyPhaseLast decides whether
 * parts without a phase are cut before or after the phased ones.
 */
using Cards.Documents;
using Cards.Nesting;

namespace DorriRio.Tests.Desktop;

public class OptimizingEngineTests
{
    /// <summary>
    /// Stock is listed by length descending, with parts in result order, each as quantity, length
    /// and mark.
    /// </summary>
    private static string Cuts(NestingResult r) =>
        string.Join(" | ", r.StockUsed.OrderByDescending(s => s.length)
            .Select(s => $"{s.length}: " + string.Join(",", s.Parts.Select(p => $"{p.quan}x{p.length}{p.mark}")) + $" rem {s.rem}"));

    [Fact]
    public void Job_and_bid_nesting_cuts_marked_parts_from_stock_pieces_and_reports_what_did_not_fit()
    {
        var parts = new[]
        {
            new NestingItem(100, 1) { mark = "A" }, new NestingItem(100, 3) { mark = "B" },
            new NestingItem(150, 2) { mark = "C" }, new NestingItem(500, 1) { mark = "D" },
        };
        var stock = new[] { new NestingItem(240, 5), new NestingItem(400, 1) };

        var result = OptimizingEngine.SimpleNest(parts, stock, 0.125, Purchase: true);

        // The 400 piece takes all four 100s exactly. Two 150s make 300, more than 240, so each C
        // needs its own 240 and leaves 90. D at 500 is longer than any stock.
        Assert.Equal("400: 1x100A,3x100B rem 0 | 240: 1x150C rem 90 | 240: 1x150C rem 90", Cuts(result));
        Assert.All(result.StockUsed, s => Assert.True(s.Purchase));
        Assert.Equal("D", Assert.Single(result.UnNestedParts).mark);
    }

    [Fact]
    public void Stock_already_cut_is_passed_over_for_the_stock_left()
    {
        // Both 240s are already cut, so the two 90s go on one 300: 300 - 180 = 120.
        var result = OptimizingEngine.SimpleNest(new[] { new NestingItem(90, 2) { mark = "A" } }, new[] { new NestingItem(240, 2, 2), new NestingItem(300, 3) });
        Assert.Equal("300: 2x90A rem 120", Cuts(result));
        Assert.Empty(result.UnNestedParts);
    }

    [Fact]
    public void A_part_line_with_pieces_already_cut_is_used_up_at_its_uncut_quantity()
    {
        var parts = new[] { new NestingItem(100, 3, 1) { mark = "A" }, new NestingItem(100, 2) { mark = "B" } };
        var result = OptimizingEngine.SimpleNest(parts, new[] { new NestingItem(150, 5) });
        // A has 3 pieces with 1 already cut, so 2 are nested; 100 + 100 exceeds 150, so every
        // piece gets its own bar.
        Assert.Equal("150: 1x100A rem 50 | 150: 1x100A rem 50 | 150: 1x100B rem 50 | 150: 1x100B rem 50", Cuts(result));
    }

    [Fact]
    public void Parts_without_a_phase_are_cut_last_unless_asked_otherwise()
    {
        NestingItem[] Parts() => new[] { new NestingItem(100, 2) { mark = "none" }, new NestingItem(100, 2) { mark = "p1", phase = "1" } };
        var stock = new[] { new NestingItem(240, 1) };

        // By default the phaseless line goes last, so p1 takes the only bar (240 - 200 = 40) and
        // "none" is left over.
        var last = OptimizingEngine.SimpleNest(Parts(), stock);
        Assert.Equal("240: 2x100p1 rem 40", Cuts(last));
        Assert.Equal(new[] { "none" }, last.UnNestedParts.Select(p => p.mark));

        var first = OptimizingEngine.SimpleNest(Parts(), stock, NestEmptyPhaseLast: false);
        Assert.Equal("240: 2x100none rem 40", Cuts(first));
        Assert.Equal(new[] { "p1" }, first.UnNestedParts.Select(p => p.mark));
    }
}

/*
 * Exercises the nesting engines. GeneratedEngine.BestNest takes parts and stock as NestPart
 * quantity and length. SimpleEngine adds a kerf between parts. Stock.Reserve stages parts and
 * merges before committing them. NestPart works out fill and replace quantities, with Increase and
 * Deduct helpers on a length-keyed dictionary. Layout turns a result into text, so one assertion
 * checks the whole cutting pattern.
 */
using Calteto.Nesting;

namespace DorriRio.Tests.Desktop;

public class NestingEngineTests
{
    /// <summary>
    /// Cuts are ordered by length, then by remnant, and each cut's parts by length descending, so
    /// the text does not depend on the order of the results; each cut reads "quan x length: parts
    /// rem remnant".
    /// </summary>
    private static string Layout(LiveResult r) =>
        string.Join(" | ", r.Results.OrderByDescending(c => c.length).ThenBy(c => c.rem)
            .Select(c => $"{c.quan}x{c.length}: " + string.Join(",", c.Parts.OrderByDescending(p => p.length).Select(p => $"{p.quan}x{p.length}")) + $" rem {c.rem}"));

    [Fact]
    public void Best_nest_fills_the_remnants_of_long_parts_with_short_ones()
    {
        var remnants = GeneratedEngine.BestNest(
            new[] { new NestPart(2, 200), new NestPart(2, 30) },
            new[] { new NestPart(2, 240) });
        // Each 240 bar takes one 200 and one 30, leaving 10, and the two identical bars appear as
        // one 2x240 line.
        Assert.Equal("2x240: 1x200,1x30 rem 10", Layout(remnants));
        Assert.Empty(remnants.UnUsedParts);
        Assert.Empty(remnants.UnUsedStock);
    }

    [Fact]
    public void Best_nest_leaves_unused_only_the_stock_it_does_not_cut()
    {
        void Check(NestPart[] parts, NestPart stock)
        {
            var result = GeneratedEngine.BestNest(parts, new[] { stock });
            // Every part quantity must be nested, and the bars used plus the unused stock must add
            // up to the stock quantity.
            Assert.Equal(parts.Sum(p => p.quan), result.NestedPartCount());
            Assert.Equal(stock.quan, result.NestedStockCount() + result.UnUsedStock.Sum(s => s.quan));
        }
        Check(new[] { new NestPart(2, 22), new NestPart(5, 55) }, new NestPart(4, 240));
        Check(new[] { new NestPart(1, 40), new NestPart(3, 96) }, new NestPart(2, 300));
    }

    [Fact]
    public void Simple_engine_counts_a_kerf_between_parts_and_leaves_what_fits_nowhere()
    {
        var engine = new SimpleEngine(kerf: 3);
        engine.AddItem(2, 1000);
        engine.AddItem(1, 500);
        engine.AddItem(1, 5000);
        engine.AddStock(2, 2400);
        engine.Nest();

        var bars = engine.Stock.OrderBy(s => s.Remnant).ToList();
        // The two 1000s share one bar with a single kerf between them, and the 500 goes on the
        // other bar.
        Assert.Equal(new[] { 1000, 1000 }, bars[0].Parts);
        Assert.Equal(397, bars[0].Remnant); // 2400 - 1000 - 1000 - one kerf
        Assert.Equal(new[] { 500 }, bars[1].Parts);
        // 5000 is longer than any 2400 bar, so it stays unnested while both bars are used: 2 x
        // 2400 = 4800.
        Assert.Equal(new[] { 5000 }, engine.UnNestedParts);
        Assert.Equal(3, engine.NestedPartCount);
        Assert.Equal(4800, engine.UsedStockTotalLength);
    }

    [Fact]
    public void Reserve_moves_parts_onto_a_bar_only_when_everything_fits_with_its_kerfs()
    {
        var target = new Stock { length = 1000, kerf = 5 };
        target.AddPart(400);
        var other = new Stock { length = 1000, kerf = 5 };
        other.AddPart(300);

        // Changes made through the reservation reach the stock only on a successful Finalize; a
        // failed Finalize leaves it as it was, as the second half shows.
        var reserve = target.Reserve();
        Assert.True(reserve.TryMergeStock(other));
        Assert.True(reserve.TryAddPart(200));
        Assert.Equal(910, reserve.PartsTotalLength); // 400 + 300 + 200 + two kerfs
        Assert.True(reserve.Finalize());
        Assert.Equal(new[] { 400, 300, 200 }, target.Parts);
        // Merging moves other's part onto target, so other is no longer nested.
        Assert.False(other.Nested);
        // 1000 - 910 = 90.
        Assert.Equal(90, target.Remnant);

        var full = new Stock { length = 500, kerf = 20 };
        full.AddPart(250);
        var tight = full.Reserve();
        Assert.False(tight.TryAddPart(250)); // the remnant must exceed the part
        Assert.True(tight.TryAddPart(240));
        // 250 + 240 + 20 = 510, which is more than 500.
        Assert.False(tight.MergeGood);       // 250 + 240 + kerf > 500
        Assert.False(tight.Finalize());
        Assert.Equal(new[] { 250 }, full.Parts);
    }

    [Fact]
    public void Part_quantities_fill_and_replace_stock_by_whole_pieces()
    {
        var part = new NestPart(3, 50);
        // Worked: 240 / 50 = 4.8, so 4 whole pieces fill a bar, capped here at the part's 3; with
        // 9 pieces, fill gives 4 and replace rounds up to 5.
        Assert.Equal(3, part.QuantityToFill(240));
        Assert.Equal(4, new NestPart(9, 50).QuantityToFill(240));
        Assert.Equal(5, new NestPart(9, 50).QuantityToReplace(240));

        var parts = new Dictionary<double, NestPart>();
        // Increase merges quantities of the same length into one entry: 2 + 3 = 5 at length 100.
        parts.Increase(new[] { new NestPart(2, 100), new NestPart(3, 100), new NestPart(1, 60) });
        Assert.Equal(5, parts[100].quan);
        Assert.True(parts.Deduct(100, 2));
        Assert.Equal(3, parts[100].quan);
        // Deducting more than is held throws; deducting exactly what is held removes the key, and
        // a missing key then gives false.
        Assert.Throws<Exception>(() => parts.Deduct(100, 4));
        Assert.True(parts.Deduct(100, 3));
        Assert.False(parts.ContainsKey(100));
        Assert.False(parts.Deduct(100, 1));
    }
}

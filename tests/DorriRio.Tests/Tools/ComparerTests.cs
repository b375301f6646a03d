/*
 * Checks the Calteto.Tools comparers: numbers inside strings compare by value, dotted numbers
 * ignore the current culture, and PhaseComparer places blank phases at either end.
 */
using System.Globalization;
using Calteto.Tools;

namespace DorriRio.Tests.Tools;

public class ComparerTests
{
    [Fact]
    public void Natural_and_logical_orders_compare_numbers_by_value()
    {
        var marks = new List<string> { "B10", "b2", "B1", "A" };
        marks.Sort(new StringNumericComparer());
        // Case is ignored here, so b2 falls between B1 and B10.
        Assert.Equal(new[] { "A", "B1", "b2", "B10" }, marks);

        var files = new List<string> { "file10.txt", "file9.txt", "file1a" };
        files.Sort(new NaturalComparer());
        Assert.Equal(new[] { "file1a", "file9.txt", "file10.txt" }, files);

        Assert.True(new NumericComparer().Compare(2, 10) < 0);
        Assert.True(new NumericComparer().Compare("2", "10") < 0);
    }

    [Fact]
    public void Natural_order_reads_versions_and_ignores_the_machine_culture()
    {
        var nc = new NaturalComparer();
        Assert.True(nc.Compare("v1.9.0", "v1.10.0") < 0);

        var was = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // Under de-DE the comma is the decimal separator, yet 1.5 still sorts after 1.25, so the
        // dot is read as a decimal point.
        try { Assert.True(nc.Compare("a1.5", "a1.25") > 0); }
        finally { CultureInfo.CurrentCulture = was; }
    }

    [Fact]
    public void Phase_comparer_puts_blank_phases_last_or_first()
    {
        var phases = new List<string> { "", "10", null, "2" };
        phases.Sort(new PhaseComparer());
        // The default places the empty string and null after the numbered phases; false places
        // them first.
        Assert.Equal(new[] { "2", "10" }, phases.Take(2));
        phases.Sort(new PhaseComparer(false));
        Assert.Equal(new[] { "2", "10" }, phases.Skip(2));
    }
}

/*
 * Checks how hour formulas are read: text may hold hour and minute literals, arithmetic with
 * parentheses, a comma as decimal mark and a trailing hours type, and it yields a number of hours
 * together with that type. A group that has a readable formula takes its shop hours from it and
 * stores them, while a group with no formula, or one that cannot be read, keeps its stored hours
 * and type.
 */
using Cards.Documents;

namespace DorriRio.Tests.Documents;

public class HoursFormulaTests
{
    [Fact]
    public void A_group_takes_its_hours_from_its_formula_and_falls_back_to_the_stored_hours()
    {
        var group = new bidGroup { ShopHoursPer = 1.5m, ShopHoursType = HoursType.REG };
        // No formula is set yet, so the stored hours and type come back.
        Assert.Equal((1.5m, HoursType.REG), group.ResolveShopHours());

        group.ShopHoursFormula.Expression = "so many";
        // An unreadable formula falls back to the stored values instead of failing.
        Assert.Equal((1.5m, HoursType.REG), group.ResolveShopHours());

        group.ShopHoursFormula.Expression = "2*3 OT";
        Assert.Equal((6m, HoursType.OT), group.ResolveShopHours());
        // A readable formula also writes its result back into ShopHoursPer: 2*3 gives 6, and the
        // OT suffix sets the type.
        Assert.Equal(6m, group.ShopHoursPer);
    }

    [Theory]
    [InlineData("1h 30m", 1.5, HoursType.REG)]
    [InlineData("45m", 0.75, HoursType.REG)]
    [InlineData("1,5", 1.5, HoursType.REG)]
    [InlineData("4DT", 4, HoursType.DT)]
    [InlineData("(2+1)/4 N", 0.75, HoursType.NIGHT)]
    public void Formulas_read_hour_and_minute_literals_arithmetic_and_a_trailing_hours_type(string text, double hours, HoursType type)
    {
        // Worked cases: "1h 30m" is 1 + 30/60 = 1.5, "45m" is 45/60 = 0.75, "1,5" reads the comma
        // as a decimal point, and "(2+1)/4 N" is 3/4 = 0.75 at the night type.
        Assert.True(HoursFormulaEvaluator.TryEvaluate(text, out var h, out var t));
        Assert.Equal(((decimal)hours, type), (h, t));
    }

    [Fact]
    public void Text_that_is_not_a_formula_is_refused()
    {
        // Blank text and plain words both return false.
        Assert.False(HoursFormulaEvaluator.TryEvaluate("  ", out _, out _));
        Assert.False(HoursFormulaEvaluator.TryEvaluate("so many", out _, out _));
    }
}

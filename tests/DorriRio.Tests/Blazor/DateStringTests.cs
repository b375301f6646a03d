/*
 * Checks the DateTime month helpers, which drop the time of day and go to the first or last
 * calendar day of the month (February 2024 has 29 days). It also checks the case-insensitive
 * string filters NaturalContains and NaturalStartsWith.
 */
using Calteto.Blazor;

namespace DorriRio.Tests.Blazor;

public class DateStringTests
{
    [Fact]
    public void Month_bounds_and_natural_filters()
    {
        Assert.Equal(new DateTime(2024, 2, 1), new DateTime(2024, 2, 17, 9, 30, 0).FirstOfTheMonth());
        Assert.Equal(new DateTime(2024, 2, 29), new DateTime(2024, 2, 17).LastOfTheMonth());

        // A null filter matches everything, an empty one any non-null text, others case-insensitively.
        Assert.True(((string)null!).NaturalContains(null!));
        Assert.False(((string)null!).NaturalContains(""));
        Assert.True("Beam W8x10".NaturalContains("w8X"));
        Assert.True("Beam W8x10".NaturalStartsWith("beam"));
        // NaturalStartsWith only matches the beginning, so "W8", which appears later in the text,
        // does not count.
        Assert.False("Beam W8x10".NaturalStartsWith("W8"));
    }
}

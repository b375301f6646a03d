/*
 * Checks the measurement types: Length in units of 1/32 inch (384 to the foot), Fraction parsing,
 * Money rounding to cents, and JobNo reading year, number and extra.
 */
using Calteto.Tools;

namespace DorriRio.Tests.Tools;

public class MeasureTests
{
    [Fact]
    public void Length_parses_feet_inch_fraction_and_formats_back()
    {
        Assert.True(Length.TryParse("1' 4 1/2\"", out var len));
        // 1' 4 1/2" is 384 + 128 + 16 = 528 thirty-seconds.
        Assert.Equal(384 + 4 * 32 + 16, len.Value);
        Assert.Equal("1' - 4 - 1/2\"", len.ToString());

        // A bare number with a fraction is inches; parts joined by "+" are summed.
        Assert.True(Length.TryParse("5 3/4", out var inches));
        Assert.Equal(5 * 32 + 24, inches.Value);
        Assert.True(Length.TryParse("2'+6\"", out var sum));
        Assert.Equal(2 * 384 + 6 * 32, sum.Value);

        // Odd characters fail only a non-destructive parse.
        Assert.False(Length.TryParse("2x'", out _, false));
        // 144 thirty-seconds is 4 inches and 16/32, shown as 4-1/2".
        Assert.Equal("4-1/2\"", Length.New(144).ToInchString(true));
        Assert.Equal(Length.FromFeet(3), Length.FromInches(12) * 3);
    }

    [Fact]
    public void Fraction_parses_simple_decimal_and_compound_forms()
    {
        Assert.True(Fraction.TryParse("3/4", out var f));
        Assert.Equal(0.75, (double)f!);
        Assert.True(Fraction.TryParse("0.5", out var half));
        Assert.True(half! == new Fraction(1, 2));
        Assert.True(Fraction.TryParse("1/2/3/4", out var compound));
        // Four parts read as (1/2) / (3/4), which is 2/3.
        Assert.Equal(2.0 / 3.0, (double)compound!, 10);
        Assert.False(Fraction.TryParse("1/0", out _));
        // A whole number with no slash is not a fraction.
        Assert.False(Fraction.TryParse("7", out _));
        Assert.Equal("5/4", (new Fraction(1, 2) + new Fraction(3, 4)).ToString());
    }

    [Fact]
    public void Fraction_parse_gives_null_for_a_bad_fraction_and_throws_for_a_bad_shape()
    {
        Assert.Null(Fraction.Parse("1/0"));
        // Three parts is a shape Parse rejects by throwing, whereas a zero denominator only gives
        // null.
        Assert.Throws<FormatException>(() => Fraction.Parse("1/2/3"));
    }

    [Fact]
    public void Money_rounds_to_cents_and_keeps_sign()
    {
        // The midpoint 2.345 rounds up to 2.35, not to the even 2.34.
        Assert.Equal(2.35m, (decimal)(Money)2.345m);
        // 1.50 times 2.25 is 3.375, rounded to 3.38.
        Assert.Equal(3.38m, (decimal)((Money)1.50m * (Money)2.25m));
        Assert.Equal(-0.75m, (decimal)((Money)1.25m - (Money)2m));
        Assert.True((Money)(-1m) < (Money)0.5m);
    }

    [Fact]
    public void JobNo_reads_year_number_and_extra()
    {
        // Digits without a dash split into year 24 and number 123, and the lowercase extra shows
        // uppercase.
        var job = JobNo.parse("24123x2");
        Assert.Equal("24-123X2", job.ToString());
        Assert.Equal("24-123", job.ToJobString());
        Assert.True(JobNo.parse("24-123").CompareTo(job) < 0);
        Assert.True(JobNo.parse("24-123").Equals("24123"));
        Assert.False(JobNo.IsValid("ABC"));
    }
}

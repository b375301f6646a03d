/*
 * Rounding helpers for double, float and decimal. They round in two stages, first to three extra
 * digits and then to the requested count. The nullable overloads pass null through.
 */
using System;

namespace Calteto.Tools;

public static class MathExt
{
    public static double RoundTo(this double d, int digits = 2)
        => d.RoundToDigits(digits + 3).RoundToDigits(digits);

    /// <summary>
    /// Positive values round half away from zero. ToZero is directed rounding, so negative values
    /// are cut toward zero, e.g. -0.126 to 2 digits gives -0.12.
    /// </summary>
    private static double RoundToDigits(this double d, int digits)
        => d < 0 ? Math.Round(d, digits, MidpointRounding.ToZero) : Math.Round(d, digits, MidpointRounding.AwayFromZero);

    public static double? RoundTo(this double? d, int digits = 2)
        => d == null ? default(double?) : d.Value.RoundTo(digits);

    public static float RoundTo(this float d, int digits = 2)
        => d.RoundToDigits(digits + 3).RoundToDigits(digits);

    /// <summary>
    /// Scales by 10^digits, adds half with the value's sign, then cuts toward zero. For example,
    /// 0.125f with 2 digits gives 12.5 + 0.5 = 13, so 0.13. -2.5f with 0 digits gives -3.
    /// </summary>
    private static float RoundToDigits(this float d, int digits)
    {
        var mulitplier = (float)Math.Pow(10, digits);
        var sign = Math.Sign(d);
        var res = d * mulitplier + 0.5f * sign;
        res = res > 0 ? (float)Math.Floor(res) : (float)Math.Ceiling(res);

        return res / mulitplier;
    }

    public static float? RoundTo(this float? d, int digits = 2)
        => d == null ? default(float?) : d.Value.RoundTo(digits);

    /// <summary>
    /// Example with 2 digits: 0.124995 becomes 0.12500 in the first stage and then 0.13, where
    /// rounding once would give 0.12.
    /// </summary>
    public static decimal RoundTo(this decimal d, int digits = 2)
        => d.RoundToDigits(digits + 3).RoundToDigits(digits);

    private static decimal RoundToDigits(this decimal d, int digits)
     => d < 0 ? Math.Round(d, digits, MidpointRounding.ToZero) : Math.Round(d, digits, MidpointRounding.AwayFromZero);

    public static decimal? RoundTo(this decimal? d, int digits = 2)
           => d == null ? default(decimal?) : d.Value.RoundTo(digits);
}

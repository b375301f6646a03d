/*
 * Represents a length as a nullable count of 1/32-inch units (384 per foot) and converts it to and
 * from feet, inches and feet-inch-fraction text. Factory methods and explicit casts build values.
 * Arithmetic operators combine them: null passes through the lifted int? math, and
 * squaredMultiplier counts how many lengths were multiplied, so ValueInFeet and ValueInInches
 * divide by the right power. TryParse splits text on '+', reads each piece with a character state
 * machine in SingleTryParse and adds the pieces up. The IFormatProvider conversion methods, apart
 * from ToString, work on the raw 1/32 count rather than on feet.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Calteto.Tools;

/// <summary>
/// Equality and ordering come only from the custom operators, and under them two null lengths count
/// as equal.
/// </summary>
public struct Length
{
    /// <summary>
    /// 384 is 12 inches times 32. The text output shows fractions in sixteenths, so 32nds are
    /// halved before display.
    /// </summary>
    private const int feet32s = 384, inch32s = 32, inch16s = 16;
    private const double inchD = 32;
    /// <summary>
    /// Raw length in 1/32-inch units, or in squared units when squaredMultiplier is above 1. Null
    /// means no length.
    /// </summary>
    private readonly int? len;
    /// <summary>
    /// 1 for a plain length and 2 after multiplying two lengths. The operators set it in object
    /// initializers because the private constructor always resets it to 1.
    /// </summary>
    private int squaredMultiplier;
    /// <summary>
    /// Text cache filled by ToString. An empty value means it has not been computed yet.
    /// </summary>
    private string asString;
    private const decimal inchM = 32.0M, feetM = 384.0M, zeroM = 0.0M;
    private const char DASH = '-';
    private const char SPACE = ' ';
    private const char INCHES = '\"';
    private const char FEET = '\'';
    private const char FRONTSLASH = '/';
    private const char DECIMAL = '.';
    private const char DOUBLEQUOTE = '\"';
    /// <summary>
    /// Read through LookupGauge, which turns a gauge number into an index.
    /// </summary>
    private static readonly double[] gauges =
    {
        0.5000
        , 0.4688
        , 0.4375
        , 0.4063
        , 0.3750
        , 0.3438
        , 0.3125
        , 0.3125
        , 0.2813
        , 0.2656
        , 0.2500
        , 0.2344
        , 0.2188
        , 0.2031
        , 0.1875
        , 0.1719
        , 0.1563
        , 0.1406
        , 0.1250
        , 0.1094
        , 0.0938
        , 0.0781
        , 0.0703
        , 0.0625
        , 0.0563
        , 0.0500
        , 0.0438
        , 0.0375
        , 0.0344
        , 0.0313
        , 0.0281
        , 0.0250
        , 0.0219
        , 0.0188
        , 0.0172
        , 0.0156
        , 0.0141
        , 0.0125
        , 0.0109
        , 0.0102
        , 0.0094
        , 0.0086
        , 0.0078
        , 0.0070
        , 0.0066
        , 0.0063
        , 0.0059
        , 0.0055
        , 0.0053
        , 0.0051
        , 0.0049
        , 0.0047
    };

    private static Dictionary<int, double> GaugeThickness;

    public int? Value => len;

    /// <summary>
    /// Every constructed value starts with multiplier 1 and an empty cache. A default(Length), as
    /// returned by a failed TryParse, has a null len instead.
    /// </summary>
    private Length(int? length)
    {
        len = length;
        asString = "";
        squaredMultiplier = 1;
    }

    public static Length New(int? length) => new(length);

    public static string Format(int? length) => new Length(length).ToString();

    /// <summary>
    /// Returns the raw 1/32 count, so "1'" gives 384. Unparseable text gives 0.
    /// </summary>
    public static int GetLength(string length)
    {
        return TryParse(length, out var len) ? len.Value ?? 0 : 0;
    }

    public double ValueInFeet
    {
        get
        {
            if (len.HasValue)
            {
                // With squaredMultiplier 2, an area of 147456 units is divided by 384 squared,
                // giving 1.0 square foot.
                var divisor = Math.Pow(feet32s, squaredMultiplier);
                return len.Value / divisor;
            }
            return 0D;
        }
    }

    public decimal DecimalFeet => System.Convert.ToDecimal(this.ValueInFeet);

    public decimal DecimalInches => System.Convert.ToDecimal(this.ValueInInches);

    public double ValueInInches
    {
        get
        {
            if (len.HasValue)
            {
                var divisor = Math.Pow(inchD, squaredMultiplier);
                return len.Value / divisor;
            }
            return 0D;
        }
    }

    /// <summary>
    /// For example, 2.5 feet times 384 gives 960 units. The cast truncates toward zero, so anything
    /// under 1/32 inch is dropped.
    /// </summary>
    public static Length FromFeet(decimal feet)
    {
        return new Length((int?)(feet * feetM));
    }

    public static Length FromFeet(int feet)
    {
        return new Length((int?)((decimal)feet * feetM));
    }

    public static Length FromFeet(double feet)
    {
        return new Length((int?)(feet * feet32s));
    }

    public static Length FromInches(decimal inches)
    {
        return new Length((int?)(inches * inchM));
    }

    public static Length FromInches(double inches)
    {
        return new Length((int?)(inches * inch32s));
    }

    public static Length FromInches(int inches)
    {
        return new Length((int?)((decimal)inches * inchM));
    }

    /// <summary>
    /// Reads the decimal as feet, unlike the int casts below, which take raw 1/32 units.
    /// </summary>
    public static explicit operator Length(decimal feet)
    {
        return new Length((int?)(feet * feet32s));
    }

    /// <summary>
    /// Yields feet, not units.
    /// </summary>
    public static explicit operator decimal(Length len)
    {
        return (decimal)len.ValueInFeet;
    }

    public static explicit operator double(Length len)
    {
        return System.Convert.ToDouble(len.ValueInFeet);
    }

    public static explicit operator Length(double feet)
    {
        return (Length)System.Convert.ToDecimal(feet);
    }

    /// <summary>
    /// val is raw units, so (Length)384 is one foot.
    /// </summary>
    public static explicit operator Length(int val)
    {
        return new Length(val);
    }

    public static explicit operator Length(int? val)
    {
        return new Length(val);
    }

    public static explicit operator int?(Length len)
    {
        return len.Value;
    }

    public static explicit operator int(Length len)
    {
        return len.Value ?? 0;
    }

    /// <summary>
    /// Example: 1000 units gives 2 feet with 232 left over, which is 7 inches and 8 leftover 32nds.
    /// f / 2 turns those 8 into 4 sixteenths for the fraction. An odd count of 32nds loses its last
    /// 32nd in that halving.
    /// </summary>
    public override string ToString()
    {
        if (!string.IsNullOrEmpty(asString))
            return asString;

        if (len.HasValue)
        {
            var feet = len.Value / feet32s;
            var r = len.Value % feet32s;
            var f = r % inch32s;
            var inches = r / inch32s;
            var frac = new Fraction(f / 2, inch16s);

            // The assignment fills the cache only in this copy, since Length is a struct.
            return asString = $"{feet}' - {inches + (f != 0 ? " - " + frac : "")}\"";
        }

        return asString = "";
    }

    public string ToInchString()
    {
        return ToInchString(false);
    }

    public string ToInchString(bool showInchesSign)
    {
        return ToInchString(showInchesSign, false);
    }

    /// <summary>
    /// Example: 70 units gives 2 whole inches with 6/32 left, printed as 2- followed by the
    /// fraction. Values under one inch print only the fraction, prefixed with "0-" when
    /// showZeroInches is set. Values that are not positive give an empty string.
    /// </summary>
    public string ToInchString(bool showInchesSign, bool showZeroInches)
    {
        if (len.HasValue)
        {
            var inch = len.Value / inch32s;
            var r = len.Value % inch32s;
            var frac = new Fraction(r, inch32s);

            if (inch > 0)
                return $"{inch}{(r > 0 ? "-" + frac : "")}{(showInchesSign ? "\"" : "")}";
            else if (r > 0)
                return $"{(showZeroInches ? "0-" : string.Empty)}{frac}{(showInchesSign ? "\"" : "")}";
        }
        return "";
    }

    /// <summary>
    /// For example, 64 units prints 2.000 and 70 prints 2.1875. The format keeps three to five
    /// decimals.
    /// </summary>
    public string ToInches =>
        len.HasValue ? ((decimal)len.Value / inchM).ToString("##.000##") : "";

    public double ToDoubleInches =>
    len.HasValue ? len.Value / inchD : default(double);

    /// <summary>
    /// Drops the whole feet and prints what is left, with a 0- prefix below one inch. For example,
    /// 400 units leaves 16, printed as 0- plus the fraction. An exact number of feet, null or a
    /// non-positive remainder gives "0".
    /// </summary>
    public string InchPart
    {
        get
        {
            if (len.HasValue)
            {
                var r = len.Value % feet32s;
                if (r > 0)
                    return new Length(r).ToInchString(false, true);
            }
            return "0";
        }
    }

    /// <summary>
    /// Lifted int? subtraction makes the result null when either side is null. The left operand's
    /// multiplier is kept.
    /// </summary>
    public static Length operator -(Length len1, Length len2) =>
        new Length(len1.Value - len2.Value)
        {
            squaredMultiplier = len1.squaredMultiplier
        };

    /// <summary>
    /// Lifted &lt; already yields false when either side is null, so a null length is never less or
    /// greater than anything.
    /// </summary>
    public static bool operator <(Length len1, Length len2) =>
        len1.Value < len2.Value && len1.Value.HasValue && len2.Value.HasValue;

    public static bool operator >(Length len1, Length len2) =>
        len1.Value > len2.Value && len1.Value.HasValue && len2.Value.HasValue;

    /// <summary>
    /// Because == treats two nulls as equal, &gt;= also holds for two nulls.
    /// </summary>
    public static bool operator >=(Length len1, Length len2) =>
        len1 > len2 || len1 == len2;

    public static bool operator <=(Length len1, Length len2) =>
        len1 < len2 || len1 == len2;

    public static Length operator -(Length len1) =>
        len1.Value.HasValue ? new Length(-len1.Value.Value) : new Length((int?)null);

    public static Length operator +(Length len1, Length len2) =>
        new Length(len1.Value + len2.Value)
        {
            squaredMultiplier = len1.squaredMultiplier
        };

    /// <summary>
    /// Multiplying two lengths adds their multipliers, so two plain lengths give square units, read
    /// back through ValueInFeet or ValueInInches.
    /// </summary>
    public static Length operator *(Length len1, Length len2) =>
                new Length(len1.Value * len2.Value)
                {
                    squaredMultiplier = len1.squaredMultiplier + len2.squaredMultiplier
                };

    public static Length operator *(Length len1, int qty) =>
                new Length(len1.Value * qty)
                {
                    squaredMultiplier = len1.squaredMultiplier
                };

    /// <summary>
    /// The product is truncated toward zero, e.g. 10 units times 1.25f gives 12. A null length
    /// gives 0 here rather than null, because GetValueOrDefault runs before the int cast.
    /// </summary>
    public static Length operator *(Length len1, float qty) =>
                        new Length((int)(qty * (float?)len1.Value).GetValueOrDefault())
                        {
                            squaredMultiplier = len1.squaredMultiplier
                        };

    public static Length operator *(Length len1, double qty) =>
                        new Length((int)(qty * (double?)len1.Value).GetValueOrDefault())
                        {
                            squaredMultiplier = len1.squaredMultiplier
                        };

    public static Length operator *(Length len1, decimal qty) =>
                        new Length((int)(qty * (decimal?)len1.Value).GetValueOrDefault())
                        {
                            squaredMultiplier = len1.squaredMultiplier
                        };

    /// <summary>
    /// Null equals null, but null never equals 0.
    /// </summary>
    public static bool operator ==(Length len1, Length len2) =>
        len1.Value == len2.Value && len1.Value.HasValue == len2.Value.HasValue;

    public static bool operator !=(Length len1, Length len2) => !(len1 == len2);

    /// <summary>
    /// Whole feet by integer division. Anything under a foot, null or a non-positive value gives
    /// "0".
    /// </summary>
    public string FeetPart
    {
        get
        {
            if (len.HasValue)
            {
                var feet = len.Value / feet32s;
                if (feet > 0)
                    return feet.ToString();
            }
            return "0";
        }
    }

    public static bool TryParse(string length, out Length olength)
    {
        return TryParse(length, out olength, true);
    }

    /// <summary>
    /// Starts from a zero length, so a successful parse is never null. For example, "2' + 6\"" sums
    /// 768 and 192 to give 960. One bad piece fails the whole string and returns default. A null
    /// string throws from Split.
    /// </summary>
    public static bool TryParse(string length, out Length olength, bool destructive)
    {
        var parts = length.Split('+');

        var ol = new Length(0);
        foreach (var part in parts)
        {
            if (SingleTryParse(part, out var len, destructive))
                ol += len;
            else
            {
                olength = default;
                return false;
            }
        }

        olength = ol;
        return true;
    }

    /// <summary>
    /// Maps gauge numbers onto table positions: -7 is index 0, 0 is index 7, and 1 jumps to index
    /// 9.
    /// </summary>
    private static double LookupGauge(int gauge)
    {
        if (gauge > 44 || gauge < -7)
            throw new Exception("Gauge outside range of available gauges");

        var index = 0;
        if (gauge <= 0)
            index = gauge + 7;
        else if (gauge > 0)
            index = gauge + 8;
        return gauges[index];
    }

    /// <summary>
    /// Scans the text once, collecting digits and dots into curr, and at each separator decides
    /// whether curr held feet or inches. Whatever is still in curr at the last character becomes
    /// the fraction, the inches, or extra inches. Feet or inches text that fails double.TryParse
    /// counts as 0.
    /// </summary>
    private static bool SingleTryParse(string length, out Length olength, bool destructive)
    {
        // Two apostrophes in a row are read as an inch mark.
        length = length.Replace("''", "\"");
        var chars = length.ToCharArray();

        var currIndex = -1;

        var feet = string.Empty;
        var inches = string.Empty;
        var fraction = string.Empty;
        var curr = string.Empty;

        bool seenFeet = false, seenInches = false, seenFeetPart = false;

        while (++currIndex < length.Length)
        {
            var c = chars[currIndex];
            if (char.IsDigit(c) || c == DECIMAL)
                curr += c;
            else if (c == FRONTSLASH)
            {
                curr += c;
                // A slash after a bare number, as in 7 1/2, shows that the number was inches. It
                // is moved from feet to inches unless a foot mark has been seen.
                if (!seenInches && seenFeet)
                {
                    seenInches = true;
                    if (!seenFeetPart)
                    {
                        inches = feet;
                        feet = string.Empty;
                    }
                }
                else if (!seenInches && !seenFeet)
                {
                    seenInches = true;
                    seenFeet = true;
                }
            }
            else if (c == FEET)
            {
                feet = curr;
                curr = string.Empty;
                seenFeet = true;
                seenFeetPart = true;
            }
            else if (c == INCHES)
            {
                // Only the first inch mark counts, so a closing inch mark after a fraction changes
                // nothing.
                if (!seenInches)
                {
                    seenInches = true;
                    inches = curr;
                    curr = string.Empty;
                }
            }
            else if (c == DASH || c == SPACE)
            {
                // Runs of spaces and dashes split the text only once something has been collected.
                if (curr.Length > 0)
                {
                    if (seenFeet)
                    {
                        inches = curr;
                        seenInches = true;
                    }
                    else
                    {
                        feet = curr;
                        seenFeet = true;
                    }
                    curr = string.Empty;
                }
            }
            else if (!destructive)
            {
                olength = (Length)(int?)null;
                return false;
            }

            // Trace of 5' - 3 1/2": feet is 5, inches is 3, and at the last character curr holds
            // 1/2, which becomes the fraction. If that parses as 1/2, the total is 1920 + 96 + 16
            // = 2032.
            if (currIndex == length.Length - 1)
            {
                if (seenFeet && seenInches)
                    fraction = curr;
                else if (seenFeet && !seenInches)
                    inches = curr;
                else
                    inches += curr;
            }
        }

        double.TryParse(feet, out var ft);
        double.TryParse(inches, out var ins);

        // An empty or unreadable fraction is ignored rather than failing the parse. The result is
        // truncated toward zero.
        if (!Fraction.TryParse(fraction, out var frac))
        {
            olength = new Length((int?)(ft * feet32s + ins * inchD));
            return true;
        }
        else
        {
            var fracD = UpFrac32(frac);

            var l = (int)(ft * feet32s + ins * inchD + fracD);

            olength = new Length(l);
            return true;
        }
    }

    /// <summary>
    /// Converts a fraction of an inch into units, e.g. 3/8 gives 12. A zero denominator gives 0.
    /// </summary>
    private static double UpFrac32(Fraction f)
    {
        double d = 0;
        var num = f.Numerator;
        var denom = f.Denominator;

        if (denom != 0)
        {
            d = (double)num / denom * inchD;
        }
        return d;
    }

    /// <summary>
    /// True when the two lengths differ by at most 4 units (1/8 inch), with null counted as 0. For
    /// example, 100 and 104 match, but 100 and 105 do not.
    /// </summary>
    private static bool Equivalent(int? length1, int? length2)
    {
        var diff = length1.GetValueOrDefault() - length2.GetValueOrDefault();
        if (diff <= 4 && diff >= -4)
        {
            return true;
        }
        return false;
    }

    public static bool Equivalent(Length length1, Length length2)
    {
        var len2 = length1.len;
        var len1 = length2.len;
        return Equivalent(len2, len1);
    }

    /// <summary>
    /// True only for a positive raw count. Null and zero give false.
    /// </summary>
    public bool ToBoolean(IFormatProvider provider)
    {
        if (Value != null && Value > 0)
            return true;
        return false;
    }

    /// <summary>
    /// Converts the raw count, so values above 255 or below 0 throw OverflowException from
    /// System.Convert.
    /// </summary>
    public byte ToByte(IFormatProvider provider)
    {
        return System.Convert.ToByte(value);
    }

    /// <summary>
    /// Null reads as 0 in every System.Convert call below.
    /// </summary>
    private int value
    {
        get
        {
            return Value.HasValue ? Value.GetValueOrDefault() : default(int);
        }
    }

    public char ToChar(IFormatProvider provider)
    {
        return System.Convert.ToChar(value);
    }

    public DateTime ToDateTime(IFormatProvider provider)
    {
        return System.Convert.ToDateTime(value);
    }

    /// <summary>
    /// Raw units, not feet: one foot gives 384 here but 1 through the explicit decimal cast.
    /// </summary>
    public decimal ToDecimal(IFormatProvider provider)
    {
        return System.Convert.ToDecimal(value);
    }

    public double ToDouble(IFormatProvider provider)
    {
        return System.Convert.ToDouble(value);
    }

    public short ToInt16(IFormatProvider provider)
    {
        return System.Convert.ToInt16(value);
    }

    public int ToInt32(IFormatProvider provider)
    {
        return System.Convert.ToInt32(value);
    }

    public sbyte ToSByte(IFormatProvider provider)
    {
        return System.Convert.ToSByte(value);
    }

    public float ToSingle(IFormatProvider provider)
    {
        return System.Convert.ToSingle(value);
    }

    public string ToString(IFormatProvider provider) => this.ToString();

    /// <summary>
    /// Splits the value the same way as ToString but adds no spaces and fills no cache. For
    /// example, 1000 units prints 2'-7-, then the fraction and an inch mark.
    /// </summary>
    public string ToShortString()
    {
        if (len.HasValue)
        {
            var feet = len.Value / feet32s;
            var r = len.Value % feet32s;
            var f = r % inch32s;
            var inches = r / inch32s;
            var frac = new Fraction(f / 2, inch16s);

            var sb = new StringBuilder();

            sb.Append(feet);
            sb.Append(FEET);
            sb.Append(DASH);
            sb.Append(inches);
            if (f > 0) { sb.Append(DASH); sb.Append(frac.ToString()); }
            sb.Append(INCHES);

            return sb.ToString();
        }

        return "";
    }

    public object ToType(Type conversionType, IFormatProvider provider)
    {
        var fName = "To" + conversionType.Name;
        var method = GetType().GetRuntimeMethod(fName, new[] { typeof(IFormatProvider) });
        return method != null ? method.Invoke(this, new object[] { provider }) : null;
    }

    public ushort ToUInt16(IFormatProvider provider)
    {
        return System.Convert.ToUInt16(value);
    }

    public uint ToUInt32(IFormatProvider provider)
    {
        return System.Convert.ToUInt32(value);
    }

    public ulong ToUInt64(IFormatProvider provider)
    {
        return System.Convert.ToUInt64(value);
    }
}

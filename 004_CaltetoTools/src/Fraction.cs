using System;
using System.Globalization;
using System.Linq;

namespace Calteto.Tools;

/// <summary>
/// Represents a fraction (or rational number) with decimal support for construction.
/// </summary>
public class Fraction
{
    /// <summary>
    /// Numerator and denominator are kept in lowest terms with a positive denominator once built
    /// through the private double constructor; the integer and copy constructors store their values
    /// as given.
    /// </summary>
    private int num;
    private int den;
    
    private static readonly NumberStyles DecimalNumberStyles = 
        NumberStyles.AllowLeadingWhite | 
        NumberStyles.AllowTrailingWhite | 
        NumberStyles.AllowLeadingSign | 
        NumberStyles.AllowDecimalPoint;

    /// <summary>
    /// Initializes a new instance of the <see cref="Fraction"/> class with the value 0.
    /// </summary>
    public Fraction()
    {
        Initialize(0, 1);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Fraction"/> class with an integer value.
    /// </summary>
    /// <param name="num">The numerator.</param>
    /// <example>
    /// <code>
    /// var frac = new Fraction(3); // 3
    /// </code>
    /// </example>
    public Fraction(int num)
    {
        CheckMinValue(num);
        Initialize(num, 1);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Fraction"/> class with another fraction.
    /// </summary>
    /// <param name="f">The fraction to copy.</param>
    public Fraction(Fraction f)
    {
        Initialize(f.num, f.den);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="Fraction"/> class with fractional values.
    /// </summary>
    /// <param name="num">The numerator.</param>
    /// <param name="den">The denominator.</param>
    /// <exception cref="ArithmeticException">The denominator is zero.</exception>
    /// <exception cref="OverflowException">The numerator or denominator is <see cref="int.MinValue"/>.</exception>
    /// <example>
    /// <code>
    /// var frac = new Fraction(2, 4); // 2/4 -> 1/2
    /// </code>
    /// </example>
    public Fraction(int num, int den)
    {
        CheckDenominatorZero(den);
        CheckMinValue(num);
        CheckMinValue(den);
        // Routes through the double constructor so 2/4 becomes 1/2 and 3/-6 becomes -1/2.
        var frac = new Fraction((double)num, (double)den);
        Initialize(frac.num, frac.den);
    }

    /// <summary>
    /// Checks if the input is the minimum value of <see cref="int"/>.
    /// </summary>
    private static void CheckMinValue(int n)
    {
        if (n == int.MinValue) 
            throw new OverflowException();
    }

    /// <summary>
    /// Initializes the numerator and denominator.
    /// </summary>
    private void Initialize(int num, int den)
    {
        this.num = num;
        this.den = den;
    }

    /// <summary>
    /// Initializes a new instance with doubles and simplifies them.
    /// </summary>
    private Fraction(double r1, double r2)
    {
        // Euclid on absolute values, so the gcd is never negative and the signs of r1 and r2
        // survive the divisions below.
        var gcd = GCD(Math.Abs(r1), Math.Abs(r2));
        // Casting a double that is out of int range does not throw in unchecked code, so the casts
        // are checked and sums or products too large for int throw OverflowException; CheckMinValue
        // also rejects int.MinValue.
        var n = checked((int)(r1 / gcd));
        var d = checked((int)(r2 / gcd));
        CheckMinValue(n);
        CheckMinValue(d);

        // Moves the sign to the numerator: 1 and -2 give -1/2, and -1 and -2 give 1/2.
        if (r2 < 0)
        {
            n = -n;
            d = -d;
        }

        num = n;
        den = d;
    }

    #region Properties

    public int Numerator => num;
    public int Denominator => den;

    #endregion

    #region Arithmetic Operators

    public static Fraction operator +(Fraction a, Fraction b)
    {
        // Products are taken in double so that two int products do not wrap before the result is
        // reduced; 1/2 + 1/3 gives 5/6.
        double n = (double)a.num * b.den + (double)b.num * a.den;
        double d = (double)a.den * b.den;
        return new Fraction(n, d);
    }

    public static Fraction operator +(Fraction a, int b) => a + new Fraction(b);
    public static Fraction operator +(int a, Fraction b) => new Fraction(a) + b;

    public static Fraction operator -(Fraction a, Fraction b)
    {
        double n = (double)a.num * b.den - (double)b.num * a.den;
        double d = (double)a.den * b.den;
        return new Fraction(n, d);
    }

    public static Fraction operator -(Fraction a, int b) => a - new Fraction(b);
    public static Fraction operator -(int a, Fraction b) => new Fraction(a) - b;

    public static Fraction operator *(Fraction a, Fraction b)
    {
        double n = (double)a.num * b.num;
        double d = (double)a.den * b.den;
        return new Fraction(n, d);
    }

    public static Fraction operator *(Fraction a, int b) => a * new Fraction(b);
    public static Fraction operator *(int a, Fraction b) => new Fraction(a) * b;

    public static Fraction operator /(Fraction a, Fraction b)
    {
        double n = (double)a.num * b.den;
        double d = (double)a.den * b.num;
        // Only the divisor's numerator can make this zero, because every stored denominator is
        // non-zero.
        if (d == 0) 
            throw new DivideByZeroException();
        return new Fraction(n, d);
    }

    public static Fraction operator /(Fraction a, int b) => a / new Fraction(b);
    public static Fraction operator /(int a, Fraction b) => new Fraction(a) / b;

    public static Fraction operator ^(Fraction a, int n)
    {
        // A negative n inverts the fraction and raises it to -n, so Math.Pow only sees whole
        // powers and the gcd and int casts stay exact.
        if (n < 0)
        {
            CheckDenominatorZero(a.num);
            return new Fraction(Math.Pow(a.den, -(double)n), Math.Pow(a.num, -(double)n));
        }
        return new Fraction(Math.Pow(a.num, n), Math.Pow(a.den, n));
    }

    #endregion

    #region Comparison Operators

    /// <summary>
    /// Compares by cross-multiplying, so 1/2 == 2/4 holds even when one side is unreduced; a null
    /// operand throws NullReferenceException.
    /// </summary>
    public static bool operator ==(Fraction a, Fraction b)
        => (double)a.num * b.den == (double)b.num * a.den;

    public static bool operator !=(Fraction a, Fraction b) => !(a == b);

    public static bool operator >(Fraction a, Fraction b)
        => (double)a.num * b.den > (double)b.num * a.den;

    /// <summary>
    /// Defined as not less-than, so any pair of values lands in exactly one of &lt;, == and &gt;.
    /// </summary>
    public static bool operator >=(Fraction a, Fraction b) => !(a < b);

    public static bool operator <(Fraction a, Fraction b)
        => (double)a.num * b.den < (double)b.num * a.den;

    public static bool operator <=(Fraction a, Fraction b) => !(a > b);

    #endregion

    #region Display

    public override string ToString()
    {
        if (den == 1)
            return num.ToString();
        return $"{num}/{den}";
    }

    public string ToRTFString()
    {
        if (den == 1)
            return num.ToString();
        var n = num.ToString();
        var d = den.ToString();
        // RTF control words: the numerator is superscript and the denominator subscript, each
        // reset with \nosupersub; the trailing space ends the last control word.
        return $"\\super {n}\\nosupersub/\\sub {d}\\nosupersub ";
    }

    #endregion

    #region Object Overrides

    public override bool Equals(object? o)
    {
        if (o == null || o.GetType() != GetType()) 
            return false;
        var f = (Fraction)o;
        return this == f;
    }

    /// <summary>
    /// Equal values only hash alike when both are stored in the same reduced form; 2/4 and 1/2
    /// compare equal but hash differently.
    /// </summary>
    public override int GetHashCode() => num ^ den;

    #endregion

    #region Conversions

    public static implicit operator double(Fraction f) => (double)f.num / f.den;

    #endregion

    #region Helper Methods

    public static double GCD(double a, double b)
    {
        // Works on doubles so it can reduce the double intermediates from the operators; 12 and 18
        // give 6.
        return b == 0 ? a : GCD(b, a % b);
    }

    private static void CheckDenominatorZero(double den)
    {
        if (den == 0)
            throw new ArithmeticException("The denominator of any fraction cannot have the value zero");
    }

    #endregion

    #region Parsing

    /// <summary>
    /// Attempts to parse a single number (integer or decimal) into a fraction.
    /// </summary>
    /// <param name="value">The string to parse.</param>
    /// <param name="frac">The resulting fraction.</param>
    /// <returns>True if parsing succeeded; otherwise, false.</returns>
    private static bool TryParseNumber(string value, out Fraction? frac)
    {
        frac = null;
        
        if (string.IsNullOrWhiteSpace(value))
            return false;

        // Try parsing as integer first
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var intValue))
        {
            frac = new Fraction(intValue);
            return true;
        }

        // Try parsing as decimal
        if (!decimal.TryParse(value, DecimalNumberStyles, CultureInfo.InvariantCulture, out var decimalValue))
            return false;

        // Convert decimal to fraction
        try
        {
            frac = FromDecimal(decimalValue);
            return true;
        }
        catch (OverflowException)
        {
            frac = null;
            return false;
        }
        catch (ArithmeticException)
        {
            frac = null;
            return false;
        }
    }

    /// <summary>
    /// Converts a decimal value to a fraction.
    /// </summary>
    private static Fraction FromDecimal(decimal value)
    {
        int sign = 1;
        if (value < 0)
        {
            sign = -1;
            value = -value;
        }

        int denominator = 1;
        // Scales by 10 until the value is whole, for at most nine factors; 0.125 becomes 125/1000,
        // which reduces to 1/8, and digits past that are truncated.
        while (value != Math.Truncate(value) && denominator <= 100_000_000)
        {
            value *= 10;
            denominator *= 10;
        }

        // Casting decimal to int throws OverflowException when the scaled value is out of range,
        // and TryParseNumber catches it.
        int numerator = (int)Math.Truncate(value) * sign;
        return new Fraction(numerator, denominator);
    }

    public static Fraction? Parse(string fraction)
    {
        // Returns null rather than throwing for null, empty input or empty parts, and for any
        // input with 2 or 4 parts that fails to parse.
        if (TryParse(fraction, out var result))
            return result;

        if (string.IsNullOrEmpty(fraction))
            return null;

        var parts = fraction.Split('/');
        // Only inputs with 1 or 3 or more than 4 parts, with no empty part, reach the
        // FormatException.
        if (parts.Any(string.IsNullOrEmpty) || parts.Length == 2 || parts.Length == 4)
            return null;

        throw new FormatException($"The input string '{fraction}' was not in a correct format.");
    }

    public static bool TryParse(string fraction, out Fraction? frac)
    {
        frac = null;
        if (string.IsNullOrEmpty(fraction))
            return false;
            
        var parts = fraction.Split('/');

        // Check for any empty parts
        if (parts.Any(string.IsNullOrEmpty))
            return false;

        try
        {
            // Single decimal number
            if (parts.Length == 1)
            {
                // Only accept if it has decimal point (to distinguish from integer parse)
                if (parts[0].IndexOf('.') < 0)
                    return false;
                    
                return TryParseNumber(parts[0], out frac);
            }

            // Simple fraction: num/den
            if (parts.Length == 2)
            {
                if (!TryParseNumber(parts[0], out var num) || 
                    !TryParseNumber(parts[1], out var den))
                    return false;

                // Division by zero is an error
                if (den!.Numerator == 0)
                    return false;

                frac = num! / den;
                return true;
            }

            // Compound fraction: (num/den1)/(num2/den2)
            if (parts.Length == 4)
            {
                if (!TryParseNumber(parts[0], out var num1) || 
                    !TryParseNumber(parts[1], out var den1) || 
                    !TryParseNumber(parts[2], out var num2) || 
                    !TryParseNumber(parts[3], out var den2))
                    return false;

                // Division by zero is an error
                if (den1!.Numerator == 0 || den2!.Numerator == 0)
                    return false;

                // The parts are read as (num1/den1)/(num2/den2): "1/2/3/4" gives (1/2)/(3/4) =
                // 2/3.
                frac = num1! / den1 / (num2! / den2);
                return true;
            }
        }
        catch (OverflowException)
        {
            frac = null;
            return false;
        }
        catch (ArithmeticException)
        {
            frac = null;
            return false;
        }

        return false;
    }

    /// <summary>
    /// The integers go through the checking constructor, so the inverse of zero throws
    /// ArithmeticException.
    /// </summary>
    public Fraction Inverse() => new Fraction(den, num);

    #endregion
}

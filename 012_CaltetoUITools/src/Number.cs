/*
 * Wraps a decimal in an immutable value type so mixed numeric values can be combined with decimal
 * precision. Constructors and explicit conversions turn decimal, double, float, int and long into
 * the stored decimal, and the object constructor also takes short and numeric strings. Every
 * arithmetic and comparison operator takes a Number on the left and a Number or primitive on the
 * right. It converts the right side to decimal, works on the stored value, and returns a new
 * Number for arithmetic. NumberEX.Sum folds a sequence with that same addition.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calteto.UI.Tools
	{
public readonly struct Number
        {
        /// <summary>
        /// The only state; default(Number) holds 0, and no operator changes it in place.
        /// </summary>
        private readonly decimal dval;
        /// <summary>
        /// The switch picks a decimal and then calls the decimal constructor. For example, 3.5f
        /// gives 3.5 and (short)7 gives 7. A string such as "12.5" is parsed with decimal.TryParse
        /// under the current culture, and an unparsable one such as "abc" gives 0. Null or any
        /// other boxed type, for example a byte, gives 0 without an error. The double and float
        /// arms throw OverflowException for NaN, infinities or values beyond the decimal range.
        /// </summary>
        public Number(object val) : this(val switch
        {
            decimal v => v,
            double v => (decimal)v,
            float v => (decimal)v,
            int v => v,
            long v => v,
            short v => v,
            string s => decimal.TryParse(s, out decimal d) ? d : 0.0M,
            _ => 0.0M
            })
        { }
        public Number(decimal val)
            {
            dval = val;
            }
        /// <summary>
        /// The cast to decimal throws OverflowException for NaN, infinities and magnitudes above
        /// about 7.9e28; the float constructor below behaves the same.
        /// </summary>
        public Number(double  val)
            {
            dval = (decimal)val;
            }
        public Number(float  val)
            {
            dval = (decimal)val;
            }
        /// <summary>
        /// int and long values always fit in decimal, so these two conversions are exact.
        /// </summary>
        public Number(int  val)
            {
            dval = (decimal)val;
            }
        public Number(long  val)
            {
            dval = (decimal)val;
            }
        /// <summary>
        /// Uses the current culture and keeps the decimal's scale, so a value built from 1.50m
        /// prints as 1.50 with the culture's separator.
        /// </summary>
        public override string ToString()
            {
            return dval.ToString();
            }
        public decimal Value
            {
            get
                {
                return dval;
                }
            }
        /// <summary>
        /// Decimal arithmetic is always checked, so a sum beyond the decimal range throws
        /// OverflowException instead of wrapping; 0.1m plus 0.2m gives exactly 0.3.
        /// </summary>
        public static Number operator+(Number d1, Number d2)
            {
            return new Number(d1.dval + d2.dval);
            }
        /// <summary>
        /// Mixed overloads exist only with the Number on the left. No overload takes a primitive
        /// first, and conversions into Number are explicit, so 2 + n matches no operator and needs
        /// a cast or n.Value.
        /// </summary>
        public static Number operator+(Number d1, decimal  d2)
            {
            return new Number(d1.dval + d2);
            }
        public static Number operator+(Number d1, double  d2)
            {
            return new Number(d1.dval + (decimal)d2);
            }
        public static Number operator+(Number d1, float  d2)
            {
            return new Number(d1.dval + (decimal)d2);
            }
        public static Number operator+(Number d1, int d2)
            {
            return new Number(d1.dval + (decimal)d2);
            }
        public static Number operator+(Number d1, long d2)
            {
            return new Number(d1.dval + (decimal)d2);
            }

        public static Number operator-(Number d1, Number d2)
            {
            return new Number(d1.dval - d2.dval);
            }
        public static Number operator-(Number d1, decimal  d2)
            {
            return new Number(d1.dval - d2);
            }
        /// <summary>
        /// The double is cast before subtracting, so a NaN or out-of-range operand throws
        /// OverflowException. The same holds for every double and float overload below, comparisons
        /// included.
        /// </summary>
        public static Number operator-(Number d1, double  d2)
            {
            return new Number(d1.dval - (decimal)d2);
            }
        public static Number operator-(Number d1, float  d2)
            {
            return new Number(d1.dval - (decimal)d2);
            }
        public static Number operator-(Number d1, int d2)
            {
            return new Number(d1.dval - (decimal)d2);
            }
        public static Number operator-(Number d1, long d2)
            {
            return new Number(d1.dval - (decimal)d2);
            }
        /// <summary>
        /// Works on a copy of the stored value, so n++ rebinds n to a new Number: 1.5 becomes 2.5.
        /// </summary>
        public static Number operator ++(Number d)
            {
            var val = d.dval;
            ++ val;
            return new Number(val);
            }
        public static Number operator --(Number d)
            {
            var val = d.dval;
            -- val;
            return new Number(val);
            }
        public static Number operator*(Number d1, Number d2)
            {
            return new Number(d1.dval * d2.dval);
            }
        public static Number operator*(Number d1, decimal  d2)
            {
            return new Number(d1.dval * d2);
            }
        public static Number operator*(Number d1, double  d2)
            {
            return new Number(d1.dval * (decimal)d2);
            }
        public static Number operator*(Number d1, float  d2)
            {
            return new Number(d1.dval * (decimal)d2);
            }
        public static Number operator*(Number d1, int d2)
            {
            return new Number(d1.dval * (decimal)d2);
            }
        public static Number operator*(Number d1, long d2)
            {
            return new Number(d1.dval * (decimal)d2);
            }
        /// <summary>
        /// A zero right operand throws DivideByZeroException; 1 divided by 3 yields
        /// 0.3333333333333333333333333333, rounded to decimal's 28 digits.
        /// </summary>
        public static Number operator/(Number d1, Number d2)
            {
            return new Number(d1.dval / d2.dval);
            }
        public static Number operator/(Number d1, decimal  d2)
            {
            return new Number(d1.dval / d2);
            }
        public static Number operator/(Number d1, double  d2)
            {
            return new Number(d1.dval / (decimal)d2);
            }
        public static Number operator/(Number d1, float  d2)
            {
            return new Number(d1.dval / (decimal)d2);
            }
        public static Number operator/(Number d1, int d2)
            {
            return new Number(d1.dval / (decimal)d2);
            }
        public static Number operator/(Number d1, long d2)
            {
            return new Number(d1.dval / (decimal)d2);
            }
        /// <summary>
        /// The remainder takes the sign of the left operand: -7 % 3 gives -1 and 7 % -3 gives 1,
        /// and a zero right side throws DivideByZeroException.
        /// </summary>
        public static Number operator%(Number d1, Number d2)
            {
            return new Number(d1.dval % d2.dval);
            }
        public static Number operator%(Number d1, decimal  d2)
            {
            return new Number(d1.dval % d2);
            }
        public static Number operator%(Number d1, double  d2)
            {
            return new Number(d1.dval % (decimal)d2);
            }
        public static Number operator%(Number d1, float  d2)
            {
            return new Number(d1.dval % (decimal)d2);
            }
        public static Number operator%(Number d1, int d2)
            {
            return new Number(d1.dval % (decimal)d2);
            }
        public static Number operator%(Number d1, long d2)
            {
            return new Number(d1.dval % (decimal)d2);
            }
        /// <summary>
        /// Equality compares decimal values and ignores scale, so Numbers made from 1.0m and 1.00m
        /// are equal.
        /// </summary>
        public static bool operator==(Number d1, Number d2)
            {
            return d1.dval == d2.dval;
            }
        public static bool operator==(Number d1, decimal  d2)
            {
            return d1.dval == d2;
            }
        /// <summary>
        /// Comparing with double.NaN throws OverflowException from the cast rather than returning
        /// false.
        /// </summary>
        public static bool operator==(Number d1, double  d2)
            {
            return d1.dval == (decimal)d2;
            }
        public static bool operator==(Number d1, float  d2)
            {
            return d1.dval == (decimal)d2;
            }
        public static bool operator==(Number d1, int d2)
            {
            return d1.dval == (decimal)d2;
            }
        public static bool operator==(Number d1, long d2)
            {
            return d1.dval == (decimal)d2;
            }
        /// <summary>
        /// Each != overload gives the opposite result of the matching == overload.
        /// </summary>
        public static bool operator!=(Number d1, Number d2)
            {
            return d1.dval != d2.dval;
            }
        public static bool operator!=(Number d1, decimal  d2)
            {
            return d1.dval != d2;
            }
        public static bool operator!=(Number d1, double  d2)
            {
            return d1.dval != (decimal)d2;
            }
        public static bool operator!=(Number d1, float  d2)
            {
            return d1.dval != (decimal)d2;
            }
        public static bool operator!=(Number d1, int d2)
            {
            return d1.dval != (decimal)d2;
            }
        public static bool operator!=(Number d1, long d2)
            {
            return d1.dval != (decimal)d2;
            }
        /// <summary>
        /// Ordering uses decimal comparison, so -0.5 is less than 0, and 2.10 and 2.1 pass both
        /// &lt;= and &gt;=.
        /// </summary>
        public static bool operator<(Number d1, Number d2)
            {
            return d1.dval < d2.dval;
            }
        public static bool operator<(Number d1, decimal  d2)
            {
            return d1.dval < d2;
            }
        public static bool operator<(Number d1, double  d2)
            {
            return d1.dval < (decimal)d2;
            }
        public static bool operator<(Number d1, float  d2)
            {
            return d1.dval < (decimal)d2;
            }
        public static bool operator<(Number d1, int d2)
            {
            return d1.dval < (decimal)d2;
            }
        public static bool operator<(Number d1, long d2)
            {
            return d1.dval < (decimal)d2;
            }
        public static bool operator>(Number d1, Number d2)
            {
            return d1.dval > d2.dval;
            }
        public static bool operator>(Number d1, decimal  d2)
            {
            return d1.dval > d2;
            }
        public static bool operator>(Number d1, double  d2)
            {
            return d1.dval > (decimal)d2;
            }
        public static bool operator>(Number d1, float  d2)
            {
            return d1.dval > (decimal)d2;
            }
        public static bool operator>(Number d1, int d2)
            {
            return d1.dval > (decimal)d2;
            }
        public static bool operator>(Number d1, long d2)
            {
            return d1.dval > (decimal)d2;
            }
        public static bool operator<=(Number d1, Number d2)
            {
            return d1.dval <= d2.dval;
            }
        public static bool operator<=(Number d1, decimal  d2)
            {
            return d1.dval <= d2;
            }
        public static bool operator<=(Number d1, double  d2)
            {
            return d1.dval <= (decimal)d2;
            }
        public static bool operator<=(Number d1, float  d2)
            {
            return d1.dval <= (decimal)d2;
            }
        public static bool operator<=(Number d1, int d2)
            {
            return d1.dval <= (decimal)d2;
            }
        public static bool operator<=(Number d1, long d2)
            {
            return d1.dval <= (decimal)d2;
            }
        public static bool operator>=(Number d1, Number d2)
            {
            return d1.dval >= d2.dval;
            }
        public static bool operator>=(Number d1, decimal  d2)
            {
            return d1.dval >= d2;
            }
        public static bool operator>=(Number d1, double  d2)
            {
            return d1.dval >= (decimal)d2;
            }
        public static bool operator>=(Number d1, float  d2)
            {
            return d1.dval >= (decimal)d2;
            }
        public static bool operator>=(Number d1, int d2)
            {
            return d1.dval >= (decimal)d2;
            }
        public static bool operator>=(Number d1, long d2)
            {
            return d1.dval >= (decimal)d2;
            }
        /// <summary>
        /// Delegates to decimal hashing, which gives equal values such as 1.0m and 1.00m the same
        /// hash, matching operator==.
        /// </summary>
        public override int GetHashCode()
            {
            return dval.GetHashCode();
            }
        /// <summary>
        /// Another Number compares by value. Any other object goes to decimal.Equals, which is true
        /// only for a boxed decimal of the same value, so n.Equals(1) is false even when n == 1 is
        /// true.
        /// </summary>
        public override bool Equals(object obj)
            {
            if (obj is Number other)
                return dval == other.dval;
            return dval.Equals(obj);
            }

        /// <summary>
        /// All conversions into Number are explicit, as in (Number)5, and there is no conversion
        /// back; read Value to get the decimal.
        /// </summary>
        public static explicit operator Number (decimal  d)
            {
            return new Number(d);
            }

        public static explicit operator Number (double  d)
            {
            return new Number(d);
            }
        public static explicit operator Number (float  d)
            {
            return new Number(d);
            }
        public static explicit operator Number (int d)
            {
            return new Number(d);
            }
        public static explicit operator Number (long d)
            {
            return new Number(d);
            }
        }

	public static class NumberEX
		{
		/// <summary>
		/// Starts from 0, copies the sequence with ToList, and adds each element through operator+
		/// into the captured v. An empty sequence gives 0, a null one throws ArgumentNullException
		/// from ToList, and [1.5, 2.5] sums to 4.0.
		/// </summary>
		public static Number Sum(this IEnumerable<Number> nums)
			{
			Number v = new Number(0.0);
            nums.ToList().ForEach(n => v+=n);
			return v;
			}
		}
    }

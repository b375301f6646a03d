/*
 * Number stores any supported numeric value as a decimal and does all arithmetic and comparison in
 * decimal. Its overloads let a Number be combined directly with decimal, double, float, int or
 * long operands. NumberEX adds summing over a sequence.
 */
using System;
using System.Collections.Generic;

namespace Calteto.Blazor
{
    /// <summary>
    /// Being a readonly struct, each operator returns a new Number and leaves its operands
    /// unchanged.
    /// </summary>
    public readonly struct Number
    {
        /// <summary>
        /// The single stored value; every constructor and operator reduces its input to this
        /// decimal.
        /// </summary>
        private readonly decimal dval;
        /// <summary>
        /// Unboxes the supported numeric types. A string is parsed with decimal.TryParse under the
        /// current culture. An unparsable string, null, or any other type such as byte or uint
        /// becomes 0.
        /// </summary>
        public Number(object val)
        {
            dval = val switch {
                decimal dc => dc,
                double dd => (decimal)dd,
                float f => (decimal)f,
                int i => (decimal)i,
                long l => (decimal)l,
                short s => (decimal)s,
                string str => decimal.TryParse(str, out var d) ? d : 0.0m,
                _ => 0.0m,
            };
        }
        public Number(decimal val) { dval = val; }
        /// <summary>
        /// Casting a double or float to decimal throws OverflowException for NaN, infinity or
        /// magnitudes beyond decimal's range. This holds here and in every operator that takes a
        /// double or float operand.
        /// </summary>
        public Number(double val) { dval = (decimal)val; }
        public Number(float val) { dval = (decimal)val; }
        public Number(int val) { dval = (decimal)val; }
        public Number(long val) { dval = (decimal)val; }

        /// <summary>
        /// Uses decimal formatting, so trailing zeros kept by decimal arithmetic show up; for
        /// example, 1.50m + 1 gives 2.50.
        /// </summary>
        public override string ToString()
        {
            return dval.ToString();
        }
        public decimal Value => dval;

        /// <summary>
        /// Mixed operands are converted to decimal first, so Number(0.1) + 0.2 compares equal to
        /// 0.3, unlike the same sum done in double.
        /// </summary>
        public static Number operator +(Number d1, Number d2) => new(d1.dval + d2.Value);
        public static Number operator +(Number d1, decimal d2) => new(d1.dval + d2);
        public static Number operator +(Number d1, double d2) => new(d1.dval + (decimal)d2);
        public static Number operator +(Number d1, float d2) => new(d1.dval + (decimal)d2);
        public static Number operator +(Number d1, int d2) => new(d1.dval + (decimal)d2);
        public static Number operator +(Number d1, long d2) => new(d1.dval + (decimal)d2);
        public static Number operator -(Number d1, Number d2) => new(d1.dval - d2.Value);
        public static Number operator -(Number d1, decimal d2) => new(d1.dval - d2);
        public static Number operator -(Number d1, double d2) => new(d1.dval - (decimal)d2);
        public static Number operator -(Number d1, float d2) => new(d1.dval - (decimal)d2);
        public static Number operator -(Number d1, int d2) => new(d1.dval - (decimal)d2);
        public static Number operator -(Number d1, long d2) => new(d1.dval - (decimal)d2);
        /// <summary>
        /// Serves both the prefix and postfix forms, stepping the value by exactly one.
        /// </summary>
        public static Number operator ++(Number d) => new(d.dval + 1);
        public static Number operator --(Number d) => new(d.dval - 1);
        public static Number operator *(Number d1, Number d2) => new(d1.dval * d2.Value);
        public static Number operator *(Number d1, decimal d2) => new(d1.dval * d2);
        public static Number operator *(Number d1, double d2) => new(d1.dval * (decimal)d2);
        public static Number operator *(Number d1, float d2) => new(d1.dval * (decimal)d2);
        public static Number operator *(Number d1, int d2) => new(d1.dval * (decimal)d2);
        public static Number operator *(Number d1, long d2) => new(d1.dval * (decimal)d2);
        /// <summary>
        /// Division and remainder throw DivideByZeroException when the right operand is zero, as
        /// decimal does.
        /// </summary>
        public static Number operator /(Number d1, Number d2) => new(d1.dval / d2.Value);
        public static Number operator /(Number d1, decimal d2) => new(d1.dval / d2);
        public static Number operator /(Number d1, double d2) => new(d1.dval / (decimal)d2);
        public static Number operator /(Number d1, float d2) => new(d1.dval / (decimal)d2);
        public static Number operator /(Number d1, int d2) => new(d1.dval / (decimal)d2);
        public static Number operator /(Number d1, long d2) => new(d1.dval / (decimal)d2);
        public static Number operator %(Number d1, Number d2) => new(d1.dval % d2.Value);
        public static Number operator %(Number d1, decimal d2) => new(d1.dval % d2);
        public static Number operator %(Number d1, double d2) => new(d1.dval % (decimal)d2);
        public static Number operator %(Number d1, float d2) => new(d1.dval % (decimal)d2);
        public static Number operator %(Number d1, int d2) => new(d1.dval % (decimal)d2);
        public static Number operator %(Number d1, long d2) => new(d1.dval % (decimal)d2);
        /// <summary>
        /// Equality compares decimal values, so scale does not matter: new Number(2.0m) == 2 is
        /// true.
        /// </summary>
        public static bool operator ==(Number d1, Number d2) => d1.dval == d2.Value;
        public static bool operator ==(Number d1, decimal d2) => d1.dval == d2;
        public static bool operator ==(Number d1, double d2) => d1.dval == (decimal)d2;
        public static bool operator ==(Number d1, float d2) => d1.dval == (decimal)d2;
        public static bool operator ==(Number d1, int d2) => d1.dval == (decimal)d2;
        public static bool operator ==(Number d1, long d2) => d1.dval == (decimal)d2;
        public static bool operator !=(Number d1, Number d2) => d1.dval != d2.Value;
        public static bool operator !=(Number d1, decimal d2) => d1.dval != d2;
        public static bool operator !=(Number d1, double d2) => d1.dval != (decimal)d2;
        public static bool operator !=(Number d1, float d2) => d1.dval != (decimal)d2;
        public static bool operator !=(Number d1, int d2) => d1.dval != (decimal)d2;
        public static bool operator !=(Number d1, long d2) => d1.dval != (decimal)d2;
        /// <summary>
        /// Ordering operators compare the decimal values after the same conversion that the
        /// arithmetic operators use.
        /// </summary>
        public static bool operator <(Number d1, Number d2) => d1.dval < d2.Value;
        public static bool operator <(Number d1, decimal d2) => d1.dval < d2;
        public static bool operator <(Number d1, double d2) => d1.dval < (decimal)d2;
        public static bool operator <(Number d1, float d2) => d1.dval < (decimal)d2;
        public static bool operator <(Number d1, int d2) => d1.dval < (decimal)d2;
        public static bool operator <(Number d1, long d2) => d1.dval < (decimal)d2;
        public static bool operator >(Number d1, Number d2) => d1.dval > d2.Value;
        public static bool operator >(Number d1, decimal d2) => d1.dval > d2;
        public static bool operator >(Number d1, double d2) => d1.dval > (decimal)d2;
        public static bool operator >(Number d1, float d2) => d1.dval > (decimal)d2;
        public static bool operator >(Number d1, int d2) => d1.dval > (decimal)d2;
        public static bool operator >(Number d1, long d2) => d1.dval > (decimal)d2;
        public static bool operator <=(Number d1, Number d2) => d1.dval <= d2.Value;
        public static bool operator <=(Number d1, decimal d2) => d1.dval <= d2;
        public static bool operator <=(Number d1, double d2) => d1.dval <= (decimal)d2;
        public static bool operator <=(Number d1, float d2) => d1.dval <= (decimal)d2;
        public static bool operator <=(Number d1, int d2) => d1.dval <= (decimal)d2;
        public static bool operator <=(Number d1, long d2) => d1.dval <= (decimal)d2;
        public static bool operator >=(Number d1, Number d2) => d1.dval >= d2.Value;
        public static bool operator >=(Number d1, decimal d2) => d1.dval >= d2;
        public static bool operator >=(Number d1, double d2) => d1.dval >= (decimal)d2;
        public static bool operator >=(Number d1, float d2) => d1.dval >= (decimal)d2;
        public static bool operator >=(Number d1, int d2) => d1.dval >= (decimal)d2;
        public static bool operator >=(Number d1, long d2) => d1.dval >= (decimal)d2;
        /// <summary>
        /// Hashes the decimal, so equal Numbers hash alike whatever their scale.
        /// </summary>
        public override int GetHashCode() => dval.GetHashCode();
        /// <summary>
        /// A Number matches by value. Any other object goes to decimal.Equals, which is true only
        /// for a boxed decimal of equal value, so Equals((object)5m) is true but Equals((object)5)
        /// is false.
        /// </summary>
        public override bool Equals(object? obj) => obj is Number n ? dval == n.dval : dval.Equals(obj);
        /// <summary>
        /// Conversions are explicit, so turning a primitive into a Number needs a cast, although
        /// the operators above accept primitives directly.
        /// </summary>
        public static explicit operator Number(decimal d) => new(d);
        public static explicit operator Number(double d) => new(d);
        public static explicit operator Number(float d) => new(d);
        public static explicit operator Number(int d) => new(d);
        public static explicit operator Number(long d) => new(d);
    }

    public static class NumberEX
    {
        /// <summary>
        /// Starts from zero, so an empty sequence sums to 0, and adds each element in turn with the
        /// Number + operator.
        /// </summary>
        public static Number Sum(this IEnumerable<Number> nums)
        {
            Number sum = new(0.0);
            foreach (Number d in nums)
                sum += d;
            return sum;
        }
    }
}

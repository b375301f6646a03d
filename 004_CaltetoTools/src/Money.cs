using System;
namespace Calteto.Tools
{ 
    public struct Money : IComparable<Money>
    {
        /// <summary>
        /// Whole units as a magnitude; the sign lives only in negative.
        /// </summary>
        int num;
        /// <summary>
        /// Cents, 0 to 99 after every constructor and operator, also a magnitude.
        /// </summary>
        int dec;
        bool negative;
        /// <summary>
        /// Only chooses the ToString format; every constructor sets it false, so results of
        /// arithmetic, casts, Abs and Neg never carry it.
        /// </summary>
        bool _currency; 

        private Money(Int32 n, Int32 d, bool neg)
        {
            num = n;
            dec = d;
            negative = neg;
            _currency = false;        
        }

        private Money(decimal n)
        {
            num = GetInt(n);
            dec = GetDec(n);
            // GetDec can round up to 100: 2.999 gives 99.9, which rounds to 100, so the value
            // becomes num 3, dec 0.
            if (dec == 100) { num++; dec = 0; }
            _currency = false;
            if (n < 0) negative = true;
            else negative = false;
        }

        private Money(double dbl)
        {
            decimal n = new decimal(dbl);
            num = GetInt(n);
            dec = GetDec(n);
            if (dec == 100) { num++; dec = 0; }
            _currency = false;
            if (n < 0) negative = true;
            else negative = false;
        }

        public Money ABS
        {
            get { return Money.Abs(this); }
        }

        private static int GetInt(decimal n)
        {
            n = Math.Abs(n);
            return Convert.ToInt32(decimal.Truncate(n));
        }

        /// <summary>
        /// Keeps two decimals and rounds half up on the third digit only: 2.345 gives 34.5, i2 34,
        /// i3 5, result 35; 2.3449 gives i3 4, result 34. The result may be 100, and callers carry
        /// it.
        /// </summary>
        private static int GetDec(decimal n)
        {
            n = Math.Abs(n);
            int i = GetInt(n);
            n = n - i;            
            n = n * 100;
            int i2 = GetInt(n);
            n = (n - i2) * 10;
            int i3 = GetInt(n);
            if (i3 >= 5) i2++;
            return i2;
        }

        #region Multiplication
        /// <summary>
        /// Expands (an + ad/100)(bn + bd/100) into whole times whole, cents times cents /10000 and
        /// two cross terms /100, splitting each term into units and cents and rounding each
        /// separately. E.g. 1.50 * 2.00: 2, then 0, 0, and 2*50*0.01 = 1 unit, giving 3.00. The
        /// result is negative when exactly one operand is.
        /// </summary>
        public static Money operator *(Money a, Money b)
        {
            int n = a.num * b.num;
            decimal z;
            z = ((decimal)(a.dec * b.dec)) * new decimal(0.0001);            
            int d = GetDec(z);
            n = n + GetInt(z);
            decimal n1 = ((decimal)(a.num * b.dec)) * new decimal(0.01);
            n = n + GetInt(n1);
            d = d + GetDec(n1);

            decimal n2 = ((decimal)(b.num * a.dec)) * new decimal(0.01);
            n = n + GetInt(n2);
            d = d + GetDec(n2);
            // The three cent parts can sum past 99, so whole hundreds move into n.
            n = n + d / 100;
            d = d % 100;
            bool neg = IsNeg(a, b);
            return new Money(n, d, neg);
        }

        /// <summary>
        /// Goes through double and the double constructor, so the product is rounded to cents like
        /// a cast.
        /// </summary>
        public static Money operator *(Money a, double b)
        {
            double z = a.ToDouble() * b;
            return new Money(z);
        }
        #endregion

        #region Comparison Functions
        /// <summary>
        /// Signs decide first; between two negatives the larger magnitude is the smaller value,
        /// e.g. -1.50 &gt; -2.00.
        /// </summary>
        public static bool operator >(Money a, Money b)
        {
            if (a.negative && !b.negative) return false;
            if (!a.negative && b.negative) return true;
            if (a.negative) return b.num > a.num || (a.num == b.num && b.dec > a.dec);
            if (a.num > b.num) return true;
            if (a.num == b.num && a.dec > b.dec) return true;
            return false;
        }

        public static bool operator >=(Money a, Money b)
        {
            return (a > b || a == b);
        }

        public static bool operator <=(Money a, Money b)
        {
            return (a < b || a == b);
        }

        public static bool operator <(Money a, Money b)
        {
            if (a > b) return false;
            if (a == b) return false;
            return true;
        }
        #endregion

        #region Utility Functions
        private static bool IsNeg(Money a, Money b)
        {
            return (a.negative && !b.negative) || (!a.negative && b.negative);
        }

        public static Money Abs(Money a)
        {
            return new Money(a.num, a.dec, false);
        }

        public static Money Neg(Money a)
        {
            return new Money(a.num, a.dec, true);
        }
        #endregion
        
        #region Division
        /// <summary>
        /// Computed in decimal and cast back, so the quotient is rounded to cents; a divisor not
        /// greater than zero gives zero instead of throwing.
        /// </summary>
        public static Money operator /(Money a, Money b)
        {
            if (b > (Money)0d) return (Money)(a.ToDecimal() / b.ToDecimal());
            else return new Money(0d);
        }

        public static Money operator /(Money a, double b)
        {
            if (b > 0) return (Money)(a.ToDouble() / b);
            else return new Money(0d);
        }
        #endregion

        #region Addition
        /// <summary>
        /// Mixed signs become a subtraction of magnitudes, e.g. -3 + 5 becomes 5 - 3; otherwise the
        /// magnitudes are added and the result takes the shared sign.
        /// </summary>
        public static Money operator +(Money a, Money b)
        {
            if (IsNeg(a, b))
            {
                //tests for one negative 
                if (a.negative) return b - Money.Abs(a); //a is neg
                else return a - Money.Abs(b); //b is neg
            }

            int n = a.num + b.num;

            // Cents are summed as a fraction of a unit: 75 + 50 gives 1.25, so 1.75 + 2.50 becomes
            // n 4, d 25.
            decimal dec = (((decimal)(a.dec + b.dec)) * new decimal(0.01));
            n = n + GetInt(dec);

            int d = GetDec(dec);

            bool neg = a.negative && b.negative;

            return new Money(n, d, neg);
        }
        #endregion

        #region Subtraction and helpers
        /// <summary>
        /// Mixed signs become additions and two negatives become a swapped subtraction, e.g. -5 -
        /// -2 becomes 2 - 5, so only non-negative operands reach the digit arithmetic.
        /// </summary>
        public static Money operator -(Money a, Money b)
        {
            //is this an addition?
            if (IsNeg(a, b))
            {
                if (a.negative)
                {
                    // -2 - 3 is computed as -(2 + 3).
                    return Money.Neg(Money.Abs(a) + b); //returns an addition
                }
                else return a + Money.Abs(b);
            }

            //BIG TEST!  Is this an addition that is already negative, if yes then the sign is going to flip. 
            if (a.negative && b.negative)
            {
                return Money.Abs(b) - Money.Abs(a);
            }

            int n = a.num - b.num;
            int d = a.dec - b.dec;

            // Borrows when units and cents differ in sign: 3.50 - 5.20 gives n -2, d 30, then d
            // 70, n -1, i.e. -1.70. For 0.30 - 1.20, n is 0 after the borrow, so the sign moves to
            // d, giving -0.90.
            if (n < 0 && d > 0)
            {
                d = d = TENPOWER(2) - Math.Abs(d);
                n++;
                if (n == 0) d = -d;
            }
            else if (n > 0 && d < 0)
            {
                // 5.20 - 3.50 gives n 2, d -30, then d 70, n 1, i.e. 1.70.
                d = TENPOWER(2) - Math.Abs(d);
                n--;
            }

            // The sign comes from n, or from d when no whole units remain: 1.20 - 1.50 gives n 0,
            // d -30, so -0.30.
            bool neg = ((n < 0) || (n == 0 && d < 0));

            return new Money(Math.Abs(n), Math.Abs(d), neg);
        }

        private static Int32 TENPOWER(Int32 power)
        {
            return POWER(10, power);
        }

        private static Int32 POWER(Int32 num, Int32 power)
        {
            return Convert.ToInt32(Math.Pow(num, power));
        }
        #endregion

        #region Casting
        public static explicit operator Money(decimal d)
        {
            return new Money(d);
        }

        public static explicit operator Money?(decimal? d)
        {
            if (d.HasValue) return new Money(d.Value);
            return null;
        }

        /// <summary>
        /// A null input gives zero here, while the Money? overload gives null.
        /// </summary>
        public static explicit operator Money(decimal? d)
        {
            if (d.HasValue) return new Money(d.Value);
            return new Money(0d);
        }

        public static explicit operator decimal(Money m)
        {
            return m.ToDecimal();
        }

        public static explicit operator decimal? (Money? m)
        {
            if (m.HasValue) return m.Value.ToDecimal();
            return null;
        }

        public static explicit operator Money(double d)
        {
            return new Money(Convert.ToDecimal(d));
        }

        public static explicit operator Money?(double? d)
        {
            if (d.HasValue) return new Money(System.Convert.ToDecimal(d));
            return null;
        }

        public static explicit operator double (Money m)
        {
            return m.ToDouble();
        }

        public static explicit operator double? (Money? m)
        {
            if (m.HasValue) return m.Value.ToDouble();
            return null;
        }
        #endregion

        #region Display
        public decimal ToDecimal()
        {
            decimal n = Math.Abs((decimal)this.num + ((decimal)this.dec * new decimal(.01)));
            if (negative) n = decimal.MinusOne * n;
            return n;
        }

        public double ToDouble()
        {
            double d = Math.Abs(this.num + (this.dec * .01));
            if (negative) d = d * -1;
            return d;
        }
        #endregion

        #region Equality
        public static bool operator ==(Money m1, Money m2)
        {
            // Compares only the three value fields, so Currency does not affect equality.
            return (m1.num == m2.num && m1.dec == m2.dec && m1.negative == m2.negative);
        }
        /// <summary>
        /// Also accepts a boxed double or decimal and compares it with this value converted to that
        /// type, so 1.50 equals 1.5m.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Money)
            {
                Money tempMoney = (Money)obj;
                return this == tempMoney;
            }
            else if (obj is double)
            {
                double tempDouble = (Double)obj;
                return this.ToDouble() == tempDouble;
            }
            else if (obj is decimal)
            {
                decimal tempDecimal = (decimal)obj;
                return this.ToDecimal() == tempDecimal;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Hashes the decimal value, so equal fields give equal hashes.
            return this.ToDecimal().GetHashCode();
        }
        public static bool operator !=(Money m1, Money m2)
        {
            return !(m1 == m2);
        }
        #endregion

        #region Formatting
        public override string ToString()
        {
            return this.ToString(Currency);
        }

        public string ToString(bool currancy)
        {
            // C2 uses the current culture's currency symbol with two decimals.
            if (currancy) return ToDecimal().ToString("C2");
            else return ToDecimal().ToString();
        }

        public bool Currency
        {
            get { return _currency; }
            set { _currency = value; }
        }
        #endregion

        /// <summary>
        /// Returns only -1, 0 or 1.
        /// </summary>
        public int CompareTo(Money other)
        {
            if (other == this) return 0;
            else if (this > other) return 1;
            else return -1;
        }    
    }
}

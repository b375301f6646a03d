/*
 * String, date and sequence extension helpers. For strings, NormalizeSpace uppercases text, splits
 * it on whitespace, rewrites numeric tokens and sorts the tokens. Normalize applies NormalizeSpace
 * to each side of an x-separated size, then orders the sides and joins them with "X". The date
 * helpers pack dates into decimal integers (yyyyMMdd as int, yyyyMMddHHmmss as long), unpack them,
 * and move dates to weekday boundaries. The sequence helpers run side-effect actions lazily or
 * eagerly and reconcile one list against another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Calteto.Tools
{
    public static class ExtensionFunctions
    {
        /// <summary>
        /// Accepts one @ and a domain ending in a dot plus at least two letters; IsEmail applies
        /// this pattern case-insensitively.
        /// </summary>
        const string emailRegex = @"^[A-Z0-9._%+-]+@[A-Z0-9.-]+\.[A-Z]{2,}$";
        const string splitSizeRegex = @"(?!<\D)\s*[x|X]\s*(?!\D)";
        const string numberRegex = @"^\s*[-+]?[0-9]*\.?[0-9]+\s*$";
        const char space = ' ';
        /// <summary>
        /// Place values for the packed yyyyMMddHHmmss layout. Each field takes two decimal digits,
        /// and the year starts at 10^10.
        /// </summary>
        const long yearTicks = 10000000000;
        const long monthTicks = 100000000;
        const long dayTicks = 1000000;
        const long hourTicks = 10000;
        const long minuteTicks = 100;

        /// <summary>
        /// Null, empty and whitespace-only strings all count as empty.
        /// </summary>
        public static bool IsEmpty([NotNullWhen(false)]this string str) =>
                str is null || str.Trim().Length < 1;

        public static bool None<T>(this IEnumerable<T> items) => !items.Any();

        /// <summary>
        /// Returns str2 when str1 is blank by IsEmpty's rule.
        /// </summary>
        public static string IfEmpty(this string str1, string str2) =>
            IsEmpty(str1) ? str2 : str1;

        public static bool NotEmpty([NotNullWhen(true)] this string str) =>
            !IsEmpty(str);

        public static bool IsEmail(this string str) => Regex.IsMatch(str, emailRegex, RegexOptions.IgnoreCase);

        /// <summary>
        /// Splits on the x separator, normalizes each part through NormalizeSpace, orders the parts
        /// descending with StringNumericComparer and joins them with "X". The order of the output
        /// comes from the comparer, not from the input.
        /// </summary>
        public static string Normalize(this string str)
        {

            if (str is null)
                return string.Empty;
                
            // Uppercasing first means only the capital form of x can appear as a separator.
            var parts = Regex.Split(str.ToUpper().Trim(), splitSizeRegex)
                .Select(i => NormalizeSpace(i))
                .OrderByDescending(item => item, new StringNumericComparer())
                .ToArray();

            return string.Join("X", parts);
        }

        /// <summary>
        /// Keeps only letters and digits, lowercased, so "A-1 b" becomes "a1b".
        /// </summary>
        public static string LettersOrDigits(this string str)
        {
            var sb = new StringBuilder(str.Length);
            foreach (var chr in str)
            {
                if (char.IsLetterOrDigit(chr))
                    sb.Append(char.ToLower(chr));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Drops leading and trailing whitespace and collapses each inner run to one space, so "  a
        /// \t b  " becomes "a b".
        /// </summary>
        public static string ShrinkSpace(this string str)
        {
            var sb = new StringBuilder(str.Length);

            char lastChar = ' '; // pretend to started with a space
            int length = str.Length;
            bool isStart = true;

            foreach (var chr in str)
            {
                if (!char.IsWhiteSpace(chr))
                {
                    // A space is written only before a non-whitespace character that follows
                    // whitespace, and never before the first one, so trailing whitespace never
                    // reaches the output.
                    if (char.IsWhiteSpace(lastChar) && isStart is false)
                        sb.Append(' ');
                    sb.Append(chr);
                    isStart = false;
                }
                lastChar = chr;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Format "d" follows the current culture.
        /// </summary>
        public static string ToShortDateString(this DateTime date) => 
            date.ToString("d");

        public static string ToShortTimeString(this DateTime date) => 
            date.ToString("t");

        /// <summary>
        /// Uppercases the text and splits it on whitespace runs. Numeric tokens go through
        /// double.Parse and ToString under the current culture, so "007" becomes "7". The tokens
        /// are then sorted descending with StringNumericComparer and joined with single spaces, and
        /// blank input gives an empty string.
        /// </summary>
        public static string NormalizeSpace(this string str)
        {
            if (str is null)
                return string.Empty;

            var parts = Regex.Split(str.ToUpper().Trim(), @"\s+")
                .Select(i => IsNumber(i) ? double.Parse(i).ToString() : i)
                .OrderByDescending(item => item, new StringNumericComparer())
                .ToArray();

            return string.Join(" ", parts);
        }

        /// <summary>
        /// Allows an optional sign, optional integer digits, an optional dot and at least one final
        /// digit, with whitespace around. So ".5" and " -3 " match, while "5." and "1e3" do not.
        /// </summary>
        public static bool IsNumber(this string str) =>
            Regex.IsMatch(str, numberRegex);

        /// <summary>
        /// Keeps the calendar day and replaces the time of day. Milliseconds are dropped, and the
        /// result's Kind is Unspecified.
        /// </summary>
        public static DateTime ChangeTime(this DateTime date, int hours, int minutes, int seconds = 0)=>
            new DateTime(date.Year, date.Month, date.Day, hours, minutes, seconds);

        public static DateTime ChangeTime(this DateTime date, DateTime newTime) =>
            new DateTime(date.Year, date.Month, date.Day, newTime.Hour, newTime.Minute, newTime.Second);

        /// <summary>
        /// Uses only the span's Hours, Minutes and Seconds, so a span of 1.02:30:00 sets 02:30 and
        /// its day is ignored.
        /// </summary>
        public static DateTime ChangeTime(this DateTime Date, TimeSpan newTime) =>
           new DateTime(Date.Year, Date.Month, Date.Day, newTime.Hours, newTime.Minutes, newTime.Seconds);

        public static DateTime ChangeDate(this DateTime date, int year, int month, int day) =>
            new DateTime(year, month, day, date.Hour, date.Minute, date.Second);

        public static TimeSpan AsTimeSpan(this DateTime date) => new  TimeSpan(date.Hour, date.Minute, date.Second);

        public static bool IsTrue(this bool? value) => value.HasValue && value.Value == true;
        /// <summary>
        /// For null, IsFalse returns true and IsTrue returns false.
        /// </summary>
        public static bool IsFalse(this bool? value) => value.HasValue == false || value.Value == false;

        /// <summary>
        /// Enumerable.Except works on sets, so the result also drops duplicates, not only the given
        /// item.
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> items, T item) =>
            items.Except(new T[] { item });

        public static DateTime NextSaturday() => NextSaturday(DateTime.Now);

        public static DateTime? NextSaturday(this DateTime? DT) =>
            DT.HasValue ? DT.Value.NextSaturday() : (DateTime?)null;

        public static DateTime? NextFriday(this DateTime? DT) =>
            DT.HasValue ? DT.Value.NextFriday() : (DateTime?)null;

        public static DateTime? NextWeek(this DateTime? DT) =>
            DT.HasValue ? DT.Value.NextWeek() : (DateTime?)null;

        public static DateTime NextWeek(this DateTime DT) =>
            DT.AddDays(7);

        /// <summary>
        /// Adds 6 minus the DayOfWeek number (Sunday is 0). A Wednesday (3) moves 3 days ahead, and
        /// a Saturday stays put.
        /// </summary>
        public static DateTime NextSaturday(this DateTime DT)
        {
            var day = (int)DT.DayOfWeek + 1;
            var days = (7d - day);
            return DT.AddDays(days);
        }

        /// <summary>
        /// Adds 5 minus the DayOfWeek number, so a Wednesday (3) moves 2 days ahead and a Friday
        /// stays put.
        /// </summary>
        public static DateTime NextFriday(this DateTime DT)
        {
            var day = (int)DT.DayOfWeek + 1;
            var days = (6d - day);
            return DT.AddDays(days);
        }

        /// <summary>
        /// Friday and Saturday both land on Monday; every other day moves one day ahead.
        /// </summary>
        public static DateTime NextWorkDay(this DateTime date)
        {
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Friday:
                    return date.AddDays(3);
                case DayOfWeek.Saturday:
                    return date.AddDays(2);
                case DayOfWeek.Sunday:
                    return date.AddDays(1);
                default:
                    return date.AddDays(1);
            }
        }

        /// <summary>
        /// Lazy: the action runs on each item only as it is enumerated, and runs again on every
        /// re-enumeration.
        /// </summary>
        public static IEnumerable<T> Post<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
                yield return item;
            }
        }
        /// <summary>
        /// Eager: the action runs on every item now. The source itself is returned, so enumerating
        /// the result iterates the source again.
        /// </summary>
        public static IEnumerable<T> PostNow<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
            return items;
        }

        /// <summary>
        /// A null source gives an empty list, and each item is added before its action runs.
        /// </summary>
        public static IList<T> ToList<T>(this IEnumerable<T> items, Action<T> action)
        {
            List<T> res = new List<T>();
            if (items is not null)
            {
                foreach (var item in items)
                {
                    res.Add(item);
                    action(item);
                }
            }
            return res;
        }

        /// <summary>
        /// Steps back DayOfWeek + 1 days. A Wednesday (3) goes back 4 days, and a Saturday goes
        /// back a full week.
        /// </summary>
        public static DateTime PreviousSaturday(this DateTime date)
        {
            int amount = (int)date.DayOfWeek + 1;
            return date.AddDays(-(amount));
        }

        public static DateTime PreviousSaturday() => PreviousSaturday(DateTime.Now);

        public static DateTime? PreviousSaturday(this DateTime? date)
        {
            return date.HasValue ? date.Value.PreviousSaturday() : (DateTime?)null;
        }

        /// <summary>
        /// Narrows the value to int and decodes it as yyyyMMdd, so it expects ToLong's short form.
        /// </summary>
        public static DateTime ToDate(this long DT) =>
            ((int)DT).ToDate();

        public static DateTime? ToDate(this long? dt) =>
            dt.HasValue ? dt.Value.ToDate() : (DateTime?)null;

        /// <summary>
        /// Decodes by place value, so 10203 gives year 1, month 2, day 3. Values below 10000 return
        /// default(DateTime), and a month or day out of range makes the constructor throw.
        /// </summary>
        public static DateTime ToDate(this int DT)
        {
            if (DT < 10000)
                return default;

            var year = DT / 10000;
            DT -= (year * 10000);
            var month = (int)Math.Floor(DT / 100.0);
            DT -= (month * 100);
            var day = DT;

            return new DateTime(year, month, day);
        }

        /// <summary>
        /// Text that does not parse gives 0, the same as a parsed zero.
        /// </summary>
        public static int ToInt(this ReadOnlySpan<char> span) => int.TryParse(span, out var val) ? val : 0;

        /// <summary>
        /// Reverses ToJsonDateTime: 10203040506 gives year 1, month 2, day 3, 04:05:06. Values
        /// below 10^8 return default(DateTime).
        /// </summary>
        public static DateTime ToDateTime(this long DT)
        {
            if (DT < (100000000))
                return default;

            var year = (int)(DT / yearTicks);
            DT -= (year * yearTicks);
            var month = (int)(DT / monthTicks);
            DT -= (month * monthTicks);
            var day = (int)(DT / dayTicks);
            DT -= (day * dayTicks);
            var hour = (int)(DT / hourTicks);
            DT -= (hour * hourTicks);
            var minute = (int)(DT / minuteTicks);
            DT -= (minute * minuteTicks);
            var second = (int)DT;

            return new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Packs the value as yyyyMMddHHmmss digits in a long and drops milliseconds.
        /// </summary>
        public static long ToJsonDateTime(this DateTime DT)
        {
            return 0
                + (DT.Year * yearTicks)
                + (DT.Month * monthTicks)
                + (DT.Day * dayTicks)
                + (DT.Hour * hourTicks)
                + (DT.Minute * minuteTicks)
                +  DT.Second
                ;
        }

        /// <summary>
        /// Packs the date alone as yyyyMMdd in an int, the inverse of ToDate(int).
        /// </summary>
        public static int ToLong(this DateTime DT)
        {
            return 0
                + (DT.Year * 10000)
                + (DT.Month * 100)
                +  DT.Day
                ;
        }

        public static int? ToLong(this DateTime? DT) =>
                DT.HasValue ? DT.Value.ToLong() : (int?)null;

        /// <summary>
        /// Null and empty become string.Empty, and a whitespace-only string also trims to empty.
        /// </summary>
        [return: NotNullIfNotNull("str")]
        public static string? TrimNull(this string? str)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            return str.Trim();
        }

        /// <summary>
        /// Unlike TrimNull, a null input stays null.
        /// </summary>
        public static string NullTrim(this string str) => str?.Trim();

        /// <summary>
        /// Updates items in place to hold newItems' values. Values absent from newItems are removed
        /// first, then new ones are appended. Except yields distinct values and Remove drops only
        /// the first match, so a repeated value that is absent from newItems loses only one copy.
        /// </summary>
        public static void Match<T>(this IList<T> items, IEnumerable<T> newItems)
        {
            var newItemsFixed = newItems.Except(items).ToList();

            var removeItems = items.Except(newItems).ToList();

            foreach (var item in removeItems)
                items.Remove(item);

            foreach (var item in newItemsFixed)
                items.Add(item);
        }

        /// <summary>
        /// Appends the distinct values of more that are not already in items, compared with comp or
        /// default equality. Duplicates within items stay.
        /// </summary>
        public static IEnumerable<T> Merge<T>(this IEnumerable<T> items, IEnumerable<T> more, IEqualityComparer<T> comp = null)
        {
            if (comp is null)
                return items.Concat(more.Except(items));
            return items.Concat(more.Except(items, comp));
        }


    }

}

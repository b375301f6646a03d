using System;
using System.Windows.Data;

namespace Calteto.UI.Tools
{
    // Date

    /// <summary>
    /// Converter between string used in the TextBoxEdit and an actual DateTime.
    /// </summary>
    public class DateConverter : IValueConverter
    {
        /// <summary>
        /// Converts a System.DateTime value in a binding source to the
        /// string representation in the target.
        /// </summary>
        /// <param name="value">DateTime representing the date to convert</param>
        /// <param name="targetType">Requested type that will appear in the target property.</param>
        /// <param name="parameter">Optional string to override the default date format</param>
        /// <param name="culture">Current culture</param>
        /// <returns>The DateTime converted to a string</returns>
        public object Convert(object value, Type targetType,
                object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                // The parameter is used as a DateTime format string, for example "yyyy-MM-dd".
                // Without it the short date pattern of the current culture is used.
                return parameter == null ? date.ToShortDateString() : date.ToString(parameter.ToString());
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Converts a string to a DateTime. Tries to parse any general date time format first and uses the text converter
        /// if a valid date isn't entered
        /// </summary>
        /// <param name="value">The string to be converted</param>
        /// <param name="targetType">Requested type - DateTime is the only type allowed</param>
        /// <param name="parameter">optional string overrideing the date converter format</param>
        /// <param name="culture">Current culture</param>
        /// <returns>Converted string to DateTime</returns>
        public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                string datetext = value as string;

                DateTime returnDate;
                // Normal date text wins. The digit shortcuts below apply only when TryParse fails.
                if (DateTime.TryParse(datetext, out returnDate))
                    return returnDate;
                else
                {
                    try
                    {
                        if (datetext.Length == 1)        // 2      Feb 1 of next valid year
                        {
                            int month = 1;
                            if (int.TryParse(datetext, out month))
                                return new DateTime(LatestYear(month), month, 1);
                        }
                        if (datetext.Length == 2)        // 22      Feb 2 of next valid year
                        {
                            int month = 0;
                            int day = 0;

                            if (int.TryParse(datetext[0].ToString(), out month))
                            {
                                if (int.TryParse(datetext[1].ToString(), out day))
                                {
                                    // With two digits, "23" is month 2, day 3, and "20" is Feb 1.
                                    // Only "10", "11", "12" (and "00", "01", "02") read as a
                                    // two-digit month.
                                    if (month > 1 || day > 2)            // 23      Feb 3 of next valid year
                                        return new DateTime(LatestYear(month), month, day == 0 ? 1 : day);
                                    else                                // 12        Dec 1 of next valid year
                                    {
                                        int rightMonth = month * 10 + day;
                                        return new DateTime(LatestYear(rightMonth), rightMonth, 1);
                                    }

                                }
                            }
                        }
                        if (datetext.Length == 3)        // 202        Feb 2 of next valid year
                        {                                // 121        Dec 1 of next valid year
                            int monthone = 0;
                            int monthtwo = 0;
                            int dayone = 0;
                            int daytwo = 0;
                            int[] y = new int[3];
                            if (int.TryParse(datetext[0].ToString(), out y[0]))
                                if (int.TryParse(datetext[1].ToString(), out y[1]))
                                    if (int.TryParse(datetext[2].ToString(), out y[2]))
                                    {
                                        monthone = y[0];
                                        monthtwo = y[0] * 10 + y[1];
                                        dayone = y[2];
                                        daytwo = y[1] * 10 + y[2];

                                        // "121" is read as month 12, day 1, and "202" as month 2,
                                        // day 2, because a month of 20 is over 12.
                                        if (monthtwo <= 12)
                                            return new DateTime(LatestYear(monthtwo), monthtwo, dayone);
                                        return new DateTime(LatestYear(monthone), monthone, daytwo);
                                    }
                        }
                        if (datetext.Length == 4)        // 0201     Feb 1 of next valid year
                        {                                // All formats are the same for 4 character
                            int month = 0;
                            int day = 0;
                            if (int.TryParse(datetext.Substring(0, 2), out month))
                                if (int.TryParse(datetext.Substring(2, 2), out day))
                                    return new DateTime(LatestYear(month), month, day);
                        }
                    }
                    catch (Exception)
                    {
                        // Out-of-range parts such as month 13 or day 32 throw in the DateTime
                        // constructor and give DateTime.MinValue.
                        return default(DateTime);
                    }
                }
            }

            // Non-string input, or a shortcut that does not parse, falls through to the current
            // moment.
            return DateTime.Now;
        }
        /// <summary>
        /// Picks the year nearest to now. In Jan–Mar, months Nov–Dec mean last year; in Nov–Dec,
        /// months Jan–Feb mean next year.
        /// </summary>
        public int LatestYear(int month)
        {
            var currentMonth = DateTime.Now.Month;
            var currentYear = DateTime.Now.Year;

            if (currentMonth <= 3 && month >= 11)
                return currentYear - 1;
            else if (currentMonth >= 11 && month <= 2)
                return currentYear + 1;
            else
                return currentYear;
        }
    }//DateConverter class ends

    // Time

    public class NullableTimeConverter : IValueConverter
    {
        /// <summary>
        /// The hour accepts 1–24, though the hour-parsing pattern in ParseStandard allows only up
        /// to 23. The minutes and the a/p marker are optional.
        /// </summary>
        const string regular = @"((1[0-9]|2[0-4])|(0?[1-9]))[\s]*:[\s]*([0-5][0-9]?)?\s*([aApP][mM]?)?";
        /// <summary>
        /// Decimal form such as "9.5p". The digits after the point are read as fractions of an
        /// hour.
        /// </summary>
        const string dec = @"((1[0-9]|2[0-3])|(0?[1-9]))[\s]*\.([0-9]?[0-9])?\s*([aApP][mM]?)?";
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime dt = new DateTime();

            if (value == null)
                return "";

            if (value is DateTime?)
            {
                dt = ((DateTime?)value).Value;

                return parameter == null ? dt.ToShortTimeString() : dt.ToString(parameter.ToString());
            }
            else
                return "";
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ParseTime(value as string);
        }

        private DateTime? ParseTime(string text)
        {
            // Empty input becomes 12:00 not PM, which SetTime turns into midnight.
            if (string.IsNullOrEmpty(text))
                return SetTime(12, 0, false);

            if (System.Text.RegularExpressions.Regex.IsMatch(text, regular))
            {
                return ParseStandard(System.Text.RegularExpressions.Regex.Match(text, regular).Value);
            }

            if (System.Text.RegularExpressions.Regex.IsMatch(text, dec))
                return ParseDecimal(System.Text.RegularExpressions.Regex.Match(text, dec).Value);

            // Text matching neither pattern gives null and clears the time.
            return null;
        }

        private DateTime? ParseStandard(string value)
        {
            var hrMatch = System.Text.RegularExpressions.Regex.Match(value, @"((1[0-9]|2[0-3])|(0?[1-9]))[\s]*(?=\:)"); //loose definition IAW ISD
            var minMatch = System.Text.RegularExpressions.Regex.Match(value, @"(?<=\:)[\s]*([0-5][0-9]?)");
            var apmMatch = System.Text.RegularExpressions.Regex.Match(value, @"[aApP][mM]?");

            var hr = GetHour(hrMatch.Value);
            var min = GetMin(minMatch.Groups[1].Value);

            return SetTime(hr, min, IsPM(hr, apmMatch.Value));
        }

        private DateTime? ParseDecimal(string value)
        {
            var hrMatch = System.Text.RegularExpressions.Regex.Match(value, @"((1[0-9]|2[0-3])|(0?[1-9]))[\s]*(?=\.)");
            var minMatch = System.Text.RegularExpressions.Regex.Match(value, @"(?<=\.)([0-9]?[0-9])");
            var apmMatch = System.Text.RegularExpressions.Regex.Match(value, @"[aApP][mM]?");

            var hr = GetHour(hrMatch.Value);
            var min = GetDecMin(minMatch.Value);

            return SetTime(hr, min, IsPM(hr, apmMatch.Value));
        }

        private int GetDecMin(string min)
        {
            // A single digit is padded first, so ".5" is 50, and 50*3/5 = 30 minutes. ".25" gives
            // 15.
            return (GetMin(min) * 3) / 5;
        }

        private int GetMin(string min)
        {
            if (string.IsNullOrEmpty(min))
                return 0;

            // A single minute digit is taken as tens, so "9:3" means 9:30.
            if (min.Length == 1)
                min += "0";

            return int.Parse(min);
        }

        private int GetHour(string hr)
        {
            if (string.IsNullOrEmpty(hr))
                return 0;

            return int.Parse(hr);
        }

        private bool IsPM(int hour, string ampm)
        {
            if (string.IsNullOrEmpty(ampm))
            {
                // With no a/p marker, hours above 12 count as PM. 1–12 stay AM.
                if (hour > 12)
                    return true;
                else
                    return false;
            }

            return System.Text.RegularExpressions.Regex.IsMatch(ampm, @"[pP]");
        }

        private DateTime? SetTime(int hour, int min, bool pm)
        {
            var now = DateTime.Today;
            try
            {
                int hourInt;
                if (pm)
                    hourInt = (hour < 12) ? hour + 12 : hour;
                else
                    hourInt = hour;

                // 12 without PM is midnight. With PM, 12 stays noon.
                if (hour == 12 && !pm)
                    hourInt = 0;

                // Always today's date. An invalid hour or minute gives null through the catch.
                DateTime value = new DateTime(now.Year, now.Month, now.Day, hourInt, min, 0, 0);

                return value;
            }
            catch
            {
                return null;
            }
        }
    }//NullableTimeConverter class ends

    // Currency

    /// <summary>
    /// Converts between decimal values and currency strings
    /// </summary>
    public class CurrencyConverter : IValueConverter
    {
        /// <summary>
        /// Converts a decimal to a currency string
        /// </summary>
        /// <param name="value">decimal value to be converted</param>
        /// <param name="targetType">Requested type - a string</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Current culture</param>
        /// <returns></returns>
        public object Convert(object value, System.Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            // First, convert zero values to an empty string
            if (value is double && (double)value == 0)
                return string.Empty;
            // Zero shows as blank, so ConvertBack of blank must give zero again.
            if (value is decimal && (decimal)value == decimal.Zero)
                return string.Empty;

            // Std format is "C"
            return (string.Format("{0:C}", value));
        }

        /// <summary>
        /// Converts a currency string to a decimal value
        /// </summary>
        /// <param name="value">The string to be converted</param>
        /// <param name="targetType">Type of value expected-should be decimal</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Current culture</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return decimal.Zero;

            decimal returnValue;

            // NumberStyles.Any accepts currency symbols, thousands separators and parentheses in
            // the current culture.
            if (value is string && decimal.TryParse(value as string, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.CurrentCulture, out returnValue))
                return NumberConversion.Convert(returnValue, targetType);

            // This handles the NULL value passed to empty string case. MaskedEdit controls that don't use SetNullValues
            // will perform this conversion when the mask is empty and will through an error when they attempt a ConvertBackSourceToTarget

            return decimal.Zero;
        }
    }//CurrencyConverter CLass ends

    /// <summary>
    /// Converts between decimal values and currency strings with zeros suppressed
    /// </summary>
    public class DashCurrencyConverter : IValueConverter
    {
        /// <summary>
        /// The dash is compared exactly, spaces included, in ConvertBack.
        /// </summary>
        string dash = " - ";

        /// <summary>
        /// Converts a decimal to a currency string
        /// </summary>
        /// <param name="value">decimal value to be converted</param>
        /// <param name="targetType">Requested type - a string</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Current culture</param>
        /// <returns></returns>
        public object Convert(object value, System.Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            // First, convert zero values to a dash
            if (value is double && (double)value == 0)
                return dash;
            // Zero shows as the dash, and ConvertBack maps the dash back to zero.
            if (value is decimal && (decimal)value == decimal.Zero)
                return dash;

            // Std format is "C"
            return (string.Format("{0:C}", value));
        }

        /// <summary>
        /// Converts a currency string to a decimal value
        /// </summary>
        /// <param name="value">The string to be converted</param>
        /// <param name="targetType">Type of value expected-should be decimal</param>
        /// <param name="parameter">Not used</param>
        /// <param name="culture">Current culture</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return decimal.Zero;

            // This handles the NULL value passed to empty string case. MaskedEdit controls that don't use SetNullValues
            // will perform this conversion when the mask is empty and will through an error when they attempt a ConvertBackSourceToTarget
            if (value is string && (value as string) == dash)
                return decimal.Zero;

            decimal returnValue;

            if (value is string && decimal.TryParse(value as string, System.Globalization.NumberStyles.Any,
                    System.Globalization.CultureInfo.CurrentCulture, out returnValue))
                return NumberConversion.Convert(returnValue, targetType);

            // Text that does not parse becomes zero instead of raising a binding error.
            return decimal.Zero;
        }
    }//DashCurrencyConverter Class ends
}

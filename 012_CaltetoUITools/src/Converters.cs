/*
 * WPF binding converters that turn numbers, phone numbers, minute counts, lengths and text into
 * display strings and parse edited text back into the source property's type. Most ConvertBack
 * methods parse with NumberStyles.Any under the current culture and hand the decimal to
 * NumberConversion, which boxes it as the binding's target type or returns that type's zero when
 * parsing fails. Several converters show zero or null as blank or a dash, so an untouched field
 * reads as empty. The only shared state is LengthConverter's static last length, which outside
 * code stores through setLastLength and which a later edit of "+" or "\" reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Calteto.Tools;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using System.ComponentModel;


namespace Calteto.UI.Tools
{
    #region Converter
    /// <summary>
    /// Shows a currency string, but zero and null always show a fixed "$0.00" whatever the culture.
    /// </summary>
    public class ZeroCurrencyConverter : IValueConverter
    {
        /// <summary>
        /// Double and decimal zero and null get the fixed text; any other value, including an int
        /// 0, goes through the C format of the current culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double && ((double)value) == 0)
            {
                return "$0.00";
            }
            else if (value is decimal && ((decimal)value) == 0.0M)
            {
                return "$0.00";
            }
            else if (value == null)
            {
                return "$0.00";
            }
            else
            {
                // string.Format with no provider uses the current culture, so the symbol and
                // grouping follow the user's settings, e.g. 1234.5 gives "$1,234.50" under en-US.
                return string.Format("{0:C}", value);
            }
        }

        /// <summary>
        /// An empty or unparseable edit gives the target type's zero rather than null, so the
        /// source always receives a number.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null)
            {
                return NumberConversion.Zero(targetType);
            }
            else if (value is string && decimal.TryParse((string)value, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
            {
                return NumberConversion.Convert(result, targetType);
            }
            else
            {
                return NumberConversion.Zero(targetType);
            }
        }
    }

    /// <summary>
    /// Formats with a chosen number of decimals taken from an int ConverterParameter, falling back
    /// to two.
    /// </summary>
    public class NumberConverter : IValueConverter
    {
        /// <summary>
        /// Zero shows as "0.00" whatever the parameter asks for, and any type other than double or
        /// decimal shows as empty.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //NumberFormatInfo is class which holds a bunch of formatting settings
            if (value is double && ((double)value) == 0)
            {
                return "0.00";
            }
            else if(value is decimal && ((decimal)value) == 0.0M)
            {
                return "0.00";
            }
            else if (value is double)
            {
                // A new NumberFormatInfo carries invariant settings, so the separators are "," and
                // "." regardless of the user's culture, while parsing in ConvertBack uses the
                // current culture.
                NumberFormatInfo n = new NumberFormatInfo();
                // The parameter must be a boxed int; a plain XAML string such as "3" is not an int
                // and gets two digits. With 3, the value 1234.5 gives "1,234.500".
                if (parameter is int)
                {
                    n.NumberDecimalDigits = (int)parameter;
                }
                else
                {
                    n.NumberDecimalDigits = 2;
                }
                return String.Format(n, "{0:N}", value);
            }
            else if (value is decimal)
            {
                NumberFormatInfo n = new NumberFormatInfo();
                if (parameter is int)
                {
                    n.NumberDecimalDigits = (int)parameter;
                }
                else
                {
                    n.NumberDecimalDigits = 2;
                }
                return String.Format(n, "{0:N}", value);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Rounds the parsed value to the same digit count used for display, so the source does not
        /// keep more precision than the user could see.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string && decimal.TryParse((string)value, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
            {
                if (parameter is int)
                {
                    int digits = (int)parameter;
                    // For an int target the value is truncated, not rounded (see
                    // NumberConversion).
                    return NumberConversion.Convert(result, targetType, digits);
                }
                else
                {
                    return NumberConversion.Convert(result, targetType, 2);
                }
            }
            else
            {
                return NumberConversion.Zero(targetType);
            }
        }
    }

    /// <summary>
    /// Formats phone numbers by digit count and stores them back as bare digits.
    /// </summary>
    public class PhoneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value becomes null here and so displays as "".
            return Convert(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is string)
            {
                // Only the digits are stored, so "(555) 123-4567" goes back as "5551234567".
                return StripPhone((string)value);
            }
            else
            {
                return value;
            }
        }

        public static string StripPhone(string num)
        {
            // Keeps every character for which char.IsDigit is true and drops the rest; the
            // argument must not be null.
            return new string(num.Where(c => char.IsDigit(c)).ToArray());
        }

        /// <summary>
        /// Groups from the right for long numbers: "15551234567" has 11 digits, pos = 11, giving
        /// "1(555) 123-4567" with the extra leading digits as the prefix.
        /// </summary>
        public static string Convert(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            var onlydigits = StripPhone(value);
            if (onlydigits.Length > 10)
            {
                int pos = onlydigits.Length;
                return string.Format("{0}({1}) {2}-{3}", onlydigits.Substring(0, pos - 10), onlydigits.Substring(pos - 10, 3), onlydigits.Substring(pos - 7, 3), onlydigits.Substring(pos - 4));
            }
            else if (onlydigits.Length > 7 && onlydigits.Length <= 10)
            {
                // 8 to 10 digits: "5551234567" gives "(555) 123-4567"; 8 digits "12345678" gives
                // "(123) 456-78", with the last group holding whatever is left.
                return string.Format("({0}) {1}-{2}", onlydigits.Substring(0, 3), onlydigits.Substring(3, 3), onlydigits.Substring(6));
            }
            else if (onlydigits.Length <= 7 && onlydigits.Length >= 3)
            {
                // 3 to 7 digits: "5551234" gives "555-1234"; exactly 3 digits give "555-" with an
                // empty tail.
                return onlydigits.Substring(0, 3) + "-" + onlydigits.Substring(3);
            }
            else
            {
                // Fewer than three digits are returned as they are, without punctuation.
                return onlydigits;
            }
        }
    }

    /// <summary>
    /// Shows zero as " - " and other values with an optional format string.
    /// </summary>
    public class DashDecimalConverter : IValueConverter
    {
        private const string dash = " - ";
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double && ((double)value) == 0)
            {
                return dash;
            }
            else if (value is decimal && ((decimal)value) == 0.0M)
            {
                return dash;
            }
            else if (parameter is string s && s.NotEmpty())
            {
                // The parameter is wrapped in braces as a whole format item, so it must include
                // the index, e.g. "0:N3" becomes "{0:N3}".
                return string.Format("{" + s + "}", value);
            }
            else
            {
                // The "#" drops a leading zero, so 0.5 shows as ".50"; a null value gives "".
                return $"{value:#.00}";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string && decimal.TryParse((string)value, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
            {
                return NumberConversion.Convert(result, targetType);
            }
            else
            {
                return NumberConversion.Zero(targetType);
            }
        }
    }

    /// <summary>
    /// Same display rules as DashDecimalConverter, but zero shows as an empty string.
    /// </summary>
    public class DecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double && ((double)value) == 0)
            {
                return "";
            }
            else if (value is decimal && ((decimal)value) == 0.0M)
            {
                return "";
            }
            else if (parameter is string s && s.NotEmpty())
            {
                return string.Format("{" + s + "}", value);
            }
            else
            {
                return $"{value:#.00}";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string && decimal.TryParse((string)value, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
            {
                return NumberConversion.Convert(result, targetType);
            }
            else
            {
                return NumberConversion.Zero(targetType);
            }
        }
    }

    /// <summary>
    /// Shows a fraction as a percentage with one to five decimals: 0.125 becomes "12.5%".
    /// </summary>
    public class PercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double dVal)
            {
                // The % specifier multiplies by 100 before formatting, which is why ConvertBack
                // divides by 100.
                return String.Format("{0:0.0####%}", dVal);
            }
            else if (value is decimal dec)
            {
                return String.Format("{0:0.0####%}", dec);
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string s)
            {
                // NumberStyles has no flag for a percent sign, so everything from the first "%" on
                // is cut off before parsing.
                if (s.Contains('%'))
                {
                    s = s.Substring(0, s.IndexOf('%'));
                }
                if(decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
                {
                    // "12.5%" is cut to "12.5", parsed, and stored as 0.125.
                    return NumberConversion.Convert(result / 100, targetType);
                }
            }
            return NumberConversion.Zero(targetType);
        }
    }

    /// <summary>
    /// Shows zero as blank and other values with the current culture's N format or a parameter
    /// format.
    /// </summary>
    public class DoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double d)
            {
                if (d == 0.0)
                {
                    return "";
                }
                else
                {
                    // The parameter must be null or a string; the cast rejects any other type.
                    var fs = (string)parameter;
                    if (string.IsNullOrEmpty(fs))
                    {
                        // N without a digit count uses the culture's default decimals, e.g. 1234.5
                        // gives "1,234.50" under en-US.
                        return $"{d:N}";
                    }
                    else
                    {
                        return string.Format("{" + fs + "}", value);
                    }

                }
            }
            else if (value is decimal dd)
            {
                if(dd == 0.0M)
                {
                    return "";
                }
                else
                {
                    var fs = (string)parameter;
                    if(string.IsNullOrEmpty(fs))
                    {
                        return $"{dd:N}";
                    }
                    else
                    {
                        return string.Format("{" + fs + "}", value);
                    }
                }
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The edit is read through ToString, so non-string values are parsed from their text
            // form.
            if (decimal.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
            {
                return NumberConversion.Convert(result, targetType);
            }
            else
            {
                return NumberConversion.Zero(targetType);
            }
        }
    }

    /// <summary>
    /// Boxes a parsed number as the binding's target type, treating each nullable type like its
    /// underlying type. The boxed type must match exactly, since a boxed decimal cannot be unboxed
    /// as a double.
    /// </summary>
    public static class NumberConversion
    {
        /// <summary>
        /// Any unlisted target type gets the decimal itself.
        /// </summary>
        public static object Convert(decimal d, Type targetType)
        {
            if (targetType == typeof(decimal) || targetType == typeof(decimal?))
            {
                return d;
            }
            else if (targetType == typeof(double) || targetType == typeof(double?))
            {
                return (double)d;
            }
            else if (targetType == typeof(float) || targetType == typeof(float?))
            {
                return (float)d;
            }
            else if (targetType == typeof(int) || targetType == typeof(int?))
            {
                // The decimal-to-int cast truncates toward zero (3.7 becomes 3) and throws
                // OverflowException outside the int range.
                return (int)d;
            }
            else
            {
                return d;
            }
        }

        /// <summary>
        /// Rounds through RoundTo for the floating targets and for unlisted types; the int branch
        /// truncates without rounding.
        /// </summary>
        public static object Convert(decimal d, Type targetType, int roundDigits)
        {
            if (targetType == typeof(decimal) || targetType == typeof(decimal?))
            {
                return d.RoundTo(roundDigits);
            }
            else if (targetType == typeof(double) || targetType == typeof(double?))
            {
                return (double)d.RoundTo(roundDigits);
            }
            else if (targetType == typeof(float) || targetType == typeof(float?))
            {
                return (float)d.RoundTo(roundDigits);
            }
            else if (targetType == typeof(int) || targetType == typeof(int?))
            {
                return (int)d;
            }
            else
            {
                return d.RoundTo(roundDigits);
            }
        }

        /// <summary>
        /// Double-to-decimal casts throw OverflowException for NaN, infinities and values beyond
        /// decimal's range; unlisted targets get a decimal.
        /// </summary>
        public static object Convert(double d, Type targetType)
        {
            if (targetType == typeof(double) || targetType == typeof(double?))
            {
                return d;
            }
            else if (targetType == typeof(decimal) || targetType == typeof(decimal?))
            {
                return (decimal)d;
            }
            else if (targetType == typeof(float) || targetType == typeof(float?))
            {
                return (float)d;
            }
            else if (targetType == typeof(int) || targetType == typeof(int?))
            {
                return (int)d;
            }
            else
            {
                return (decimal)d;
            }
        }

        /// <summary>
        /// Same mapping as the double overload, starting from a float.
        /// </summary>
        public static object Convert(float d, Type targetType)
        {
            if (targetType == typeof(float) || targetType == typeof(float?))
            {
                return d;
            }
            else if (targetType == typeof(double) || targetType == typeof(double?))
            {
                return (double)d;
            }
            else if (targetType == typeof(decimal) || targetType == typeof(decimal?))
            {
                return (decimal)d;
            }
            else if (targetType == typeof(int) || targetType == typeof(int?))
            {
                return (int)d;
            }
            else
            {
                return (decimal)d;
            }
        }

        /// <summary>
        /// Returns a zero of the target type for failed or empty edits; unlisted types get decimal
        /// zero.
        /// </summary>
        public static object Zero(Type targetType)
        {
            if (targetType == typeof(decimal) || targetType == typeof(decimal?))
            {
                return 0.0M;
            }
            else if (targetType == typeof(double) || targetType == typeof(double?))
            {
                return 0.0;
            }
            else if (targetType == typeof(float) || targetType == typeof(float?))
            {
                return 0.0F;
            }
            else if (targetType == typeof(int) || targetType == typeof(int?))
            {
                return 0;
            }
            else
            {
                return 0.0M;
            }
        }
    }

    /// <summary>
    /// Shows a weight in pounds with two decimals; anything that is not double or decimal shows as
    /// "0.0 lbs".
    /// </summary>
    public class WeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                return $"{(double)value:N2} lbs";
            }
            else if (value is decimal)
            {
                decimal d = (decimal)value;
                return $"{d:N2} lbs";
            }
            else
            {
                return "0.0 lbs";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unit is removed before parsing, and NumberStyles.Any allows the space left
            // behind, so "12.5 lbs" becomes "12.5 " and then 12.5.
            if (value is string s && decimal.TryParse(s.Replace("lbs", ""), NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
            {
                return NumberConversion.Convert(result, targetType);
            }
            else
            {
                return NumberConversion.Zero(targetType);
            }
        }
    }

    /// <summary>
    /// Shows null and zero as blank, and sends null back when the edit is not a number, so a
    /// nullable source can be cleared.
    /// </summary>
    public class NullDoubleConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj == null)
            {
                return "";
            }
            else if (obj is decimal)
            {
                decimal d = (decimal)obj;
                if (d == 0.0M)
                {
                    return "";
                }
                else
                {
                    // The parameter must be null or a string; the default "0:#.00" becomes
                    // "{0:#.00}".
                    var fs = (string)parameter;
                    if (string.IsNullOrEmpty(fs))
                    {
                        fs = "0:#.00";
                    }
                    return string.Format("{" + fs + "}", d);
                }
            }
            else if (obj is double)
            {
                double d = (double)obj;
                if (d == 0.0)
                {
                    return "";
                }
                else
                {

                    var fs = (string)parameter;
                    if (string.IsNullOrEmpty(fs))
                    {
                        fs = "0:#.00";
                    }
                    return string.Format("{" + fs + "}", d);
                }
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj is string && decimal.TryParse((string)obj, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
            {
                return NumberConversion.Convert(result, targetType);
            }
            else
            {
                // Failed or empty input gives null rather than a zero, unlike most converters
                // here.
                return null;
            }
        }
    }

    /// <summary>
    /// Unlike NullDoubleConverter, zero is formatted instead of blanked; with the default "#.00" a
    /// zero shows as ".00".
    /// </summary>
    public class ZeroDoubleConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj == null)
            {
                return "";
            }
            else if (obj is decimal)
            {
                decimal d = (decimal)obj;

                var fs = (string)parameter;
                if (string.IsNullOrEmpty(fs))
                {
                    fs = "0:#.00";
                }
                return string.Format("{" + fs + "}", d);
            }
            else if (obj is double)
            {
                double d = (double)obj;
                var fs = (string)parameter;
                if (string.IsNullOrEmpty(fs))
                {
                    fs = "0:#.00";
                }
                return string.Format("{" + fs + "}", d);

            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty edit is checked before parsing so that clearing the field sends null back.
            if (obj is string && (string)obj != string.Empty && decimal.TryParse((string)obj, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
            {
                return NumberConversion.Convert(result, targetType);
            }
            else
            {
                return null;
            }
        }

    }

    /// <summary>
    /// Blanks null and zero for display but stores the target type's zero when the field is
    /// cleared, so the source never receives null.
    /// </summary>
    public class NullToZeroDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            else if (value is double)
            {
                double d = (double)value;
                if (d == 0.0)
                {
                    return string.Empty;
                }
            }
            else if (value is decimal)
            {
                decimal d = (decimal)value;
                if (d == 0.0M)
                {
                    return string.Empty;
                }
            }

            // Values that are neither double nor decimal also reach here and are formatted with
            // the same parameter or the "0:#.00" default.
            var fs = (string)parameter;
            if (string.IsNullOrEmpty(fs))
            {
                fs = "0:#.00";
            }
            return string.Format("{" + fs + "}", value);
        }

        /// <summary>
        /// Null, empty and unparseable input all end in NumberConversion.Zero of the target type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return NumberConversion.Zero(targetType);
            }
            else if (value is string s)
            {
                if (s == string.Empty)
                {
                    return NumberConversion.Zero(targetType);
                }
                else if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out decimal result))
                {
                    return NumberConversion.Convert(result, targetType);
                }
            }
            return NumberConversion.Zero(targetType);
        }
    }

    /// <summary>
    /// Integer version of NullToZeroDoubleConverter; the default format "0" becomes "{0}".
    /// </summary>
    public class NullToZeroIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            else if (value is int)
            {
                int d = (int)value;
                if (d == 0)
                {
                    return string.Empty;
                }
            }

            var fs = (string)parameter;
            if (string.IsNullOrEmpty(fs))
            {
                fs = "0";
            }
            return string.Format("{" + fs + "}", value);
        }

        /// <summary>
        /// Always returns a boxed int, whatever the target type.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return 0;
            }
            else if (value is string s)
            {
                if (s == string.Empty)
                {
                    return 0;
                }
                else if (int.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out int result))
                {
                    return result;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Displays a Money value through its own ToString and builds one back from a parsed double.
    /// </summary>
    public class MoneyConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj is Money m)
            {
                return m.ToString();
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj is string s && double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out double result))
            {
                return (Money)result;
            }
            else
            {
                // Unparseable or non-string edits give a Money of zero.
                return (Money)0.0;
            }
        }
    }

    /// <summary>
    /// Shows a long, with zero shown as blank.
    /// </summary>
    public class LongConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj is long l)
            {
                if (l == 0)
                {
                    return "";
                }
                return l.ToString();
            }
            else
            {
                return string.Empty;
            }
        }


        public object ConvertBack(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            // NumberStyles.Integer allows only whitespace and a leading sign, so "1,000" fails and
            // stores 0.
            if (obj is string s && long.TryParse(s, NumberStyles.Integer, CultureInfo.CurrentCulture, out long result))
            {
                return result;
            }
            else
            {
                return 0L;
            }
        }
    }

    /// <summary>
    /// Shows a minute count as hours for display only.
    /// </summary>
    public class MinutesToHoursConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                int i = (int)value;
                // Dividing by 60.0 keeps the fraction: 90 gives 1.5 and "1.5"; 100 gives 1.666…
                // and "1.667" under the "0.0##" format.
                double d = i / 60.0;
                return string.Format($"{d:0.0##}");
            }
            else if (value is decimal)
            {
                decimal d = (decimal)value;
                d = d / 60.0M;
                return string.Format($"{d:0.0##}");
            }
            else if (value is double)
            {
                double d = (double)value;
                d = d / 60.0;
                return string.Format($"{d:0.0##}");
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Has no reverse conversion, so it must be used only in one-way bindings.
            throw new NotNeededException();
        }
    }

    /// <summary>
    /// Shows an hour count as whole minutes for display only.
    /// </summary>
    public class HoursToMinutesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                int i = (int)value;
                decimal d = i * 60.0M;
                // N0 rounds and adds group separators: 1.5 hours gives "90", and 25 hours gives
                // "1,500" under en-US.
                return string.Format($"{d:N0}");
            }
            else if (value is decimal)
            {
                decimal d = (decimal)value;
                d = d * 60.0M;
                return string.Format($"{d:N0}");
            }
            else if (value is double)
            {
                double d = (double)value;
                d = d * 60.0;
                return string.Format($"{d:N0}");
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotNeededException();
        }
    }

    /// <summary>
    /// Shows an int minute count as hours and minutes and parses such text, or decimal hours, back
    /// to minutes.
    /// </summary>
    public class HourMinuteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int ii)
            {
                // 135 gives d = 2.25, hrs = 2 and mins = 15, shown as "2h 15m"; 120 gives "2h"; 45
                // gives "45 min".
                decimal d = (decimal)ii / 60.0M;
                int hrs = (int)Math.Floor(d);

                decimal mins = ((d - hrs) * 60.0M).RoundTo(0);

                if (mins > 0 && hrs > 0)
                {
                    return $"{hrs}h {mins}m";
                }
                else if (hrs > 0)
                {
                    return $"{hrs}h";
                }
                else
                {
                    // Values under an hour, including 0, use the "min" form, e.g. "0 min".
                    return $"{mins} min";
                }
            }
            // Any value that is not an int shows as nothing.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is string)
            {
                string s = value as string;
                // Alternatives are tried in order at the first position that matches, so "2h 15m"
                // fills both named groups, while "2h" or "45m" fills just one; spaces are allowed
                // between a number and its unit.
                var regex = new Regex(@"(?<hour>\d+\s*h)\s*(?<min>\d+\s*m)|(?<hour>\d+\s*h)|(?<min>\d+\s*m)|(?<dec>\d+\.\d+)|(?<dec>0?\.\d+)|(?<dec>\d+\.0?)");
                var match = regex.Match(s);

                decimal hrs = 0.0M;
                decimal mins = 0.0M;

                var hg = match.Groups["hour"];
                var mg = match.Groups["min"];
                if (hg.Success || mg.Success)
                {
                    if (hg.Success)
                    {
                        // After the unit letter is removed, the remaining "2 " still parses
                        // because the default number style allows trailing whitespace.
                        hrs = decimal.Parse(hg.Value.Replace("h", ""));
                    }

                    if (mg.Success)
                    {
                        mins = decimal.Parse(mg.Value.Replace("m", ""));
                    }

                    // "2h 15m" gives 2 * 60 + 15 = 135 minutes; a missing part stays 0.
                    return (int)((hrs * 60) + mins);
                }
                else
                {
                    // Without h or m the whole text is read as decimal hours, so "1.5" gives 90
                    // and a bare "90" gives 5400 minutes.
                    return ProcessDecimal(s);
                }
            }
            else
            {
                // A non-string value arrives as null, which fails to parse and gives 0.
                return ProcessDecimal(value as string);
            }
        }

        /// <summary>
        /// Converts decimal hours to minutes, passing the product through RoundTo(0) before the int
        /// cast; the parse uses the current culture.
        /// </summary>
        private int ProcessDecimal(string value)
        {
            if(decimal.TryParse(value, out decimal result))
            {
                return (int)(result * 60.0M).RoundTo(0);
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Shows an int, with zero shown as blank, and parses edits back with NumberStyles.Integer, so
    /// anything not a plain integer gives 0.
    /// </summary>
    public class IntConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj is int i)
            {
                if (i == 0)
                {
                    return "";
                }
                return i.ToString();
            }
            else
            {
                return string.Empty;
            }
        }


        public object ConvertBack(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj is string s && int.TryParse(s, NumberStyles.Integer, CultureInfo.CurrentCulture, out int result))
            {
                return result;
            }
            else
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Shows stored lengths through Length's own formatting and parses typed lengths back into
    /// Length's integer value, including "+"-joined sums.
    /// </summary>
    public class LengthConverter : IValueConverter
    {
        /// <summary>
        /// Static, so it is shared by every instance and every binding; it holds only what
        /// setLastLength last stored.
        /// </summary>
        private static int lastLength = 0;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            else if(value is int intVal)
            {
                // Int values go through Length.New, while floating values are read as feet through
                // FromFeet.
                return Length.New(intVal).ToString();
            }
            else if (value is double dblVal)
            {
                return Length.FromFeet(dblVal).ToString();
            }
            else if (value is double?  && ((double?)value) != null)
            {
                return Length.FromFeet((double)value).ToString();
            }
            else if (value is decimal decVal)
            {
                return Length.FromFeet(decVal).ToString();
            }
            else if (value is decimal? && ((decimal?)value) != null)
            {
                return Length.FromFeet((decimal)value).ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is string sVal)
            {
                sVal = sVal.TrimNull();
                // A lone "+" or "\" stands for the last stored length, so the user can repeat it
                // without retyping.
                if(sVal == "+" || sVal == "\\")
                {
                    return lastLength;
                }
                else if(sVal.Contains('+'))
                {
                    // Each "+"-separated part is parsed on its own and the values are added; parts
                    // that fail to parse are skipped, so "a+b" with both invalid gives 0.
                    var split = sVal.Split('+');
                    int totalLen = 0;
                    foreach(var s in split)
                    {
                        if(Length.TryParse(s, out Length len))
                        {
                            // A Length with no value adds 0.
                            totalLen += len.Value.GetValueOrDefault();
                        }
                    }
                    return totalLen;
                }
                else
                {
                    if(Length.TryParse(sVal, out Length len))
                    {
                        return len.Value.GetValueOrDefault();
                    }
                }
            }
            // Non-string input and text that fails to parse both give 0.
            return 0;
        }

        /// <summary>
        /// Callers must set this before a "+" or "\" edit can return anything but 0.
        /// </summary>
        public static void setLastLength(int len)
        {
            lastLength = len;
        }
    }

    /// <summary>
    /// Passes booleans through both ways and turns anything else, including null, into false.
    /// </summary>
    public class BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return (bool)value;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Uppercases text in both directions with the current culture; non-strings go through
    /// ToString, and null stays null.
    /// </summary>
    public class UCaseConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj is string s)
            {
                return s.ToUpper();
            }
            else
            {
                return obj?.ToString().ToUpper();
            }
        }

        public object ConvertBack(object obj, Type targetType, object parameter, CultureInfo culture)
        {
            if (obj is string s)
            {
                return s.ToUpper();
            }
            else
            {
                return obj?.ToString().ToUpper();
            }
        }
    }

    /// <summary>
    /// Sets the case of a mark the same way in both directions: with the parameter "DWG" every
    /// value is uppercased; otherwise text starting with a digit is uppercased and other text
    /// lowercased.
    /// </summary>
    public class MarkConverter : IValueConverter
    {
        const string DWG = "DWG";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string && (parameter as string) == DWG)
            {
                // Non-string values are uppercased through ToString in this mode, and null stays
                // null.
                return value?.ToString().ToUpper();
            }
            else if (value is string s)
            {
                if (s.Length > 0)
                {
                    // "3a" becomes "3A", while "Ab" becomes "ab".
                    if (char.IsDigit(s[0]))
                    {
                        return s.ToUpper();
                    }
                    else
                    {
                        return s.ToLower();
                    }
                }
                else
                {
                    // Empty strings and non-string values are returned unchanged.
                    return value;
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter is string && (parameter as string) == DWG)
            {
                return value?.ToString().ToUpper();
            }
            else if (value is string s)
            {
                if(s.Length > 0)
                {
                    if (char.IsDigit(s[0]))
                    {
                        return s.ToUpper();
                    }
                    else
                    {
                        return s.ToLower();
                    }
                }
                else
                {
                    return value;
                }
            }

            return value;
        }
    }

    /// <summary>
    /// A sort description collection whose collection-change event subscribers can attach to under
    /// a separate public name.
    /// </summary>
    public class CustomSortDescriptionCollection : SortDescriptionCollection
    {
        /// <summary>
        /// Adding or removing a handler goes straight to the base CollectionChanged event, so
        /// handlers see exactly the base notifications.
        /// </summary>
        public event NotifyCollectionChangedEventHandler MyCollectionChanged
        {
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }
    }
    #endregion //Converter
}

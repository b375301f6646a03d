/*
 * One-way binding converter that shows a JobHoursSummary's total hours for the category given as
 * the converter parameter, with two decimals; for example, 7.5 shows as 7.50. A zero total, a
 * value that is not a summary, or a parameter that is not a string all show " - ".
 */
using System;

using System.Windows;
using System.Windows.Data;
using Cards.Documents;
using Cards.Services;

namespace DorriRio.Converters
{
	public class HoursSummaryConverter : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var summary = value as JobHoursSummary;
            if (summary is not null)
            {
                var sCat = parameter as string;
                if (sCat is not null)
                {
                    var total = summary.TotalHours(sCat);
                    // N2 formats with the current thread culture rather than the culture argument;
                    // in en-US, 1234.5 becomes 1,234.50.
                    return total == 0 ? " - " : $"{total:N2}";
                }
            }
            return " - ";
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way binding is supported, so converting back always throws.
            throw new System.NotSupportedException();
        }
	}
}

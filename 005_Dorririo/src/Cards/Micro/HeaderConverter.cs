/*
 * One-way converter that shows a bound object's header text through GetHeader, or an empty string
 * when it has no string title property.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Cards.Micro
{
    public class HeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.GetHeader();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;  // no change
        }
    }
}

/*
 * WPF binding converter that wraps a bound customer in a new customerLink for display. Any other
 * value, null included, converts to null, and converting back is not supported.
 */
using System;
using Cards.Documents;

namespace DorriRio
{
    public class CustomerLinkConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is customer c)
            {
                return new customerLink(c);
            }
            else return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

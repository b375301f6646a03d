/*
 * Binding converter that turns a view model into a view through BootStrapper.LocateAndBindView
 * using the injected locator. It returns the original value when that call gives null, and
 * ConvertBack always returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Calteto.Repository;

namespace Cards.Micro
{
    public class ViewModelContentConverter : IValueConverter
    {
        private ILocator locator;

        public ViewModelContentConverter(ILocator loc)
        {
            locator = loc;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BootStrapper.LocateAndBindView(value, locator) ?? value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Calteto.UI.Tools
{
    /// <summary>
    /// Visible when the bound number is zero (or null), collapsed otherwise.
    /// </summary>
    public class ZeroVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            IsZero(value) ? Visibility.Visible : Visibility.Collapsed;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();

        internal static bool IsZero(object value) =>
            value is null || System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) == 0m;
    }

    /// <summary>
    /// Visible when the bound number is not zero, collapsed for zero or null.
    /// </summary>
    public class NotZeroVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            ZeroVisibilityConverter.IsZero(value) ? Visibility.Collapsed : Visibility.Visible;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}

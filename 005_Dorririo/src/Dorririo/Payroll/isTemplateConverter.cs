/*
 * One-way WPF converter: a bound value that is a boxed true shows TEMPLATE, while false, null or
 * any non-bool shows EMPLOYEE.
 */
using System.Windows.Data;

namespace DorriRio.Payroll
{
    public class IsTemplateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value as bool?) == true ? "TEMPLATE" : "EMPLOYEE";
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotNeededException();
        }
    }
}

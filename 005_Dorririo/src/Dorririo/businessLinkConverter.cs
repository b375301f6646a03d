/*
 * Wraps a business value in a new businessLink for WPF bindings and returns null for anything
 * else. Binding back is not supported, because ConvertBack throws.
 */
using Cards.Documents;
using System.Globalization;
using System.Windows.Data;
namespace DorriRio;
public class businessLinkConverter : IValueConverter
{
    public object Convert(object value,Type targetType,object parameter,CultureInfo culture)
    {
        if(value is business b)
        {
            return new businessLink(b);
        }
        return null;
    }
        
    public object ConvertBack(object value,Type targetType,object parameter,CultureInfo culture)
    {
        throw new NotNeededException();
    }
}

using System.Globalization;
using System.Windows.Data;

namespace Calteto.UI.Tools;

/// <summary>
/// The date shown in date cells: DateConverter with its default (short date) format.
/// </summary>
public class DefaultDateConverter : DateConverter
{
}

/// <summary>
/// The time shown in time cells: NullableTimeConverter with its default (short time) format.
/// </summary>
public class DefaultTimeConverter : NullableTimeConverter
{
}

/// <summary>
/// Date and short time ("g"); anything that is not a DateTime shows as empty text, and text that is not a date
/// gives null back.
/// </summary>
public class DefaultDateTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is DateTime d ? d.ToString(parameter as string ?? "g", culture) : string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is string s && DateTime.TryParse(s, culture, DateTimeStyles.None, out var d) ? d : null;
}

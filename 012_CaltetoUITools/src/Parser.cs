using System.ComponentModel;
using System.Globalization;

namespace Calteto;

/// <summary>
/// Reads text as a value of a given type.
/// </summary>
public static class Parser
{
    /// <summary>
    /// Nullable targets take empty text as null; enums parse by name (any case); other types go through their
    /// TypeConverter with the current culture. False when the text does not convert.
    /// </summary>
    public static bool TryParse(Type type, string text, out object value)
    {
        value = null;
        if (type == null)
            return false;
        var underlying = Nullable.GetUnderlyingType(type);
        if (underlying != null && string.IsNullOrWhiteSpace(text))
            return true;
        var target = underlying ?? type;
        if (target == typeof(string))
        {
            value = text;
            return true;
        }
        if (text == null)
            return false;
        if (target.IsEnum)
        {
            if (Enum.TryParse(target, text.Trim(), true, out var e))
            {
                value = e;
                return true;
            }
            return false;
        }
        var converter = TypeDescriptor.GetConverter(target);
        if (!converter.CanConvertFrom(typeof(string)))
            return false;
        try
        {
            value = converter.ConvertFrom(null, CultureInfo.CurrentCulture, text.Trim());
            return value != null;
        }
        catch (Exception ex) when (ex is FormatException or NotSupportedException or ArgumentException or OverflowException)
        {
            return false;
        }
    }
}

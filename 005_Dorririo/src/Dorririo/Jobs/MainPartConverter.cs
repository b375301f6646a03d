/*
 * One-way binding converter that shows an assembly's main member as type and size joined without a
 * space, then the grade; any other value gives an empty string.
 */
using System.Globalization;
using System.Windows.Data;
using Cards.Documents;

namespace DorriRio.Jobs;

public class MainPartConverter : IValueConverter {
				public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
								if (value is assemblyVM assembly && assembly.mainmember() is { } part)
												return part.type + part.size + " " + part.grade;

								return "";
				}

				public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => null;
}

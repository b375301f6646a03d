/*
 * Turns a bound sequence of view models into a list where each item is replaced by the view
 * BootStrapper locates and binds for it, or kept as is when none is found. The conversion is
 * one-way.
 */
namespace Cards.Micro
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Data;
	using Calteto.Repository;

	public class ViewModelItemsSourceConverter : IValueConverter
	{
		private readonly ILocator locator;

		public ViewModelItemsSourceConverter(ILocator loc)
		{
			locator = loc;
		}

		public object? Convert(object? value, Type targetType, object? parameter,
			System.Globalization.CultureInfo culture)
		{
			var newItems = new List<object?>();

			// Only reference-type sequences match IEnumerable<object>; any other value, including
			// null, passes through unchanged.
			IEnumerable<object>? enm = value as IEnumerable<object>;

			if (enm != null)
			{
				foreach (var o in enm)
				{
					DependencyObject? dependencyObject =
						BootStrapper.LocateAndBindView(o, locator);

					newItems.Add(dependencyObject ?? o);
				}

				return newItems;
			}
			else
			{
				return value;
			}
		}

		public object? ConvertBack(object? value, Type targetType, object? parameter,
			System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}

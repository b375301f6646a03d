/*
 * Chooses a text brush for a (date, bid status) pair. Awarded or complete bids are black. Other
 * bids are red once the date has passed, or dark red if not accepted. They are dark blue if the
 * date falls later today and forest green if it is less than five days ahead. Anything else is
 * black. ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using Cards.Documents;

namespace DorriRio.Converters
{
	public class RedGreenDateStatusConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is ValueTuple<DateTime, BidStatus>(var dateTime, var status))
			{
				if (status is BidStatus.AWARDED or BidStatus.COMPLETE)
					return System.Windows.Media.Brushes.Black;

                // Because the full time is compared first, a date earlier today already counts as
                // past, so dark blue only covers times later today.
                if (dateTime < DateTime.Now)
				{
					if (status == BidStatus.NOTACCEPTED)
						return System.Windows.Media.Brushes.DarkRed;
					else
						return System.Windows.Media.Brushes.Red;
				}
				else if (dateTime.Date == DateTime.Now.Date)
				{
					return System.Windows.Media.Brushes.DarkBlue;
				}
				else
				{
					var tspan = dateTime - DateTime.Now;
					if (tspan.TotalDays > 0 && tspan.TotalDays < 5)
					{
						return System.Windows.Media.Brushes.ForestGreen;
					}
				}
			}
			return System.Windows.Media.Brushes.Black;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}

/*
 * Binding converter that shows the total of a bid item's children, using the locator given at
 * construction for the lookup.
 */
using Cards.Documents;
using System;
using System.Globalization;
using System.Windows.Data;
using Calteto.Repository;

namespace DorriRio.Bids
{
    public class ChildSumConverter : IValueConverter
    {
        private ILocator _loc;
        public ChildSumConverter(ILocator loc)
        {
            _loc = loc;
        }
        /// <summary>
        /// Any value that is not an IBidItem, null included, gives 0.0, so the binding always gets
        /// a double.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IBidItem item)
            {
                return item.ChildrenTotal(_loc);
            }
            return 0.0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way, and writing back through this binding throws.
            throw new NotNeededException();
        }
    }
}

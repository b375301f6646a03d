/*
 * Two WPF binding converters, each wrapping a bound IList in a new ListCollectionView with live
 * sorting. One sorts ascending by the property named in the converter parameter, and the other
 * sorts by an IComparer passed as the parameter. Values that are not an IList pass through
 * unchanged. ConvertBack unwraps a view to its source collection and returns null for anything
 * else.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Calteto.UI.Tools
{
    public class SortedCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IList list = value as IList;
            if (list != null)
            {
                // A new view is built on each conversion, so its sort state is not shared with
                // other bindings to the same list.
                ListCollectionView col = new ListCollectionView(list);

                string sortcolumn = parameter as string;
                // A missing or empty parameter leaves the view unsorted, in source order.
                if (sortcolumn != null && sortcolumn != string.Empty)
                {
                    // Listing the property for live sorting makes the view re-sort when that
                    // property changes on an item, not only when items are added or removed.
                    col.LiveSortingProperties.Add(sortcolumn);
                    col.IsLiveSorting = true;
                    col.SortDescriptions.Add(new SortDescription(sortcolumn, ListSortDirection.Ascending));
                }

                return col;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ListCollectionView col = value as ListCollectionView;
            if (col != null)
            {
                return col.SourceCollection;
            }
            return null;
        }
    }

    public class IComparerSortedCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IList list = value as IList;
            if (list != null)
            {
                ListCollectionView col = new ListCollectionView(list);

                // A parameter that is not an IComparer leaves the view in source order.
                IComparer comparer = parameter as IComparer;
                if (comparer != null)
                {
                    col.CustomSort = comparer;
                    col.IsLiveSorting = true;
                }

                return col;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ListCollectionView col = value as ListCollectionView;
            if (col != null)
            {
                return col.SourceCollection;
            }
            return null;
        }
    }
}

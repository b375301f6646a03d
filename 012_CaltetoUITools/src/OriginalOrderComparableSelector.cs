/*
 * Sorts items back into their position in a given list, using each item's index in that list as
 * its sort key.
 */
using DynamicData.Binding;
using System.Collections;

namespace Calteto.UI.Tools
{
    public class OriginalOrderComparableSelector : ComparableSelector
    {
        private IList _source;

        public OriginalOrderComparableSelector(IList source)
        {
            this._source = source;
        }

        public override System.IComparable SelectComparable(string columnName, object obj, SortType stype)
        {
            // IndexOf gives -1 for an item not in the list, which puts it first in ascending
            // order; a null list gives every item the key 0.
            return this._source?.IndexOf(obj) ?? 0;
        }

        public SortExpressionComparer<T> Comparer<T>(SortDirection dir = SortDirection.Ascending)
        {
            SortExpressionComparer<T> comparer = new SortExpressionComparer<T>();
            // SelectComparable ignores the column name and sort mode, so empty values are passed.
            comparer.Add(Expression<T>("", SortType.Regular, dir));
            return comparer;
        }
    }
}

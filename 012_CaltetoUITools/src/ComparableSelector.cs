/*
 * Turns a per-row sort key into DynamicData sort objects. A subclass supplies SelectComparable,
 * and SelectFactory wraps it as a key selector. Expression pairs that selector with a direction,
 * and Comparer puts it into a one-key SortExpressionComparer.
 */
using DynamicData.Binding;
using System;

namespace Calteto.UI.Tools
{
    public abstract class ComparableSelector
    {
        /// <summary>
        /// Returns the key for obj under the given column and sort mode; keys from different rows
        /// of one column are compared against each other.
        /// </summary>
        public abstract IComparable SelectComparable(string columnName, object obj, SortType sortType);

        public Func<T, IComparable> SelectFactory<T>(string columnName, SortType sortType)
        {
            // The lambda captures columnName and sortType, so every call to the returned selector
            // asks SelectComparable again instead of caching the key.
            return t => SelectComparable(columnName, t, sortType);
        }

        public SortExpression<T> Expression<T>(string columnName, SortType stype, SortDirection dir = SortDirection.Ascending)
        {
            SortExpression<T> expr = new SortExpression<T>(SelectFactory<T>(columnName, stype), dir);
            return expr;
        }

        public SortExpression<T> Expression<T>(Func<T, IComparable> columnComparer, SortType stype, SortDirection dir = SortDirection.Ascending)
        {
            SortExpression<T> expr = new SortExpression<T>(columnComparer, dir);
            return expr;
        }

        public SortExpressionComparer<T> Comparer<T>(string columnName, SortType stype, SortDirection dir = SortDirection.Ascending)
        {
            SortExpressionComparer<T> comparer = new SortExpressionComparer<T>();
            comparer.Add(Expression<T>(columnName, stype, dir));
            return comparer;
        }
    }
}

using System.Collections.Generic;
using System.ComponentModel;

namespace Calteto.Blazor
{
    /// <summary>
    /// The rows shown by the grid, together with their sorting state.
    /// </summary>
    public interface IEditItemsSource : IDisposable
    {
        // SortType.Regular uses LINQ OrderBy, SortType.AlphaNumeric uses Natural Sorting
        void Sort(string prop, ListSortDirection? direction, bool add, SortType sortType);

        // for providers that can pass a sort expression to re-query and return a new sorted list, call this with the sort expression object
        void SetPrimarySort(object sort);

        // set default sorting for the table
        // this will be overriden by subsequent sorts in effect, but whenever they are all removed,
        // the table will revert to this default behavior.
        // passing null will clear this.
        void SetDefaultSort(string property);
        /// <summary>
        /// Sets the direction used with the default sort property.
        /// </summary>
        void SetDefaultSortDirection(ListSortDirection property);
        /// <summary>
        /// Applies the sorts already in effect again, for example after the data has changed.
        /// </summary>
        void Resort();

        /// <summary>
        /// The property names sorted on, in the order they were added.
        /// </summary>
        IEnumerable<string> CurrentSorts { get; }
    }
}

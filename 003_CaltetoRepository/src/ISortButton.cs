/*
 * Holds an optional sort property name and sort direction; either may be null.
 */
using System.ComponentModel;

namespace Calteto.Repository
{
    public interface ISortButton
    {
        string? SortProperty { get; set; }
        ListSortDirection? SortDirection { get; set; }
    }
}

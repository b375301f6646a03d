/*
 * Names the two sort modes passed to IEditItemsSource.Sort.
 */
using System.Collections.Immutable;

namespace Calteto.Blazor
{
    public enum SortType
    {
        Regular,
        AlphaNumeric
    }
}

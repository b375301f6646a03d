/*
 * Contract for an items source that sorts by property name and direction and takes a primary sort.
 */
namespace DorriRio.Controls
{
    using System.ComponentModel;

    public interface IDynamicItemsSource
    {
        void Sort(string prop, ListSortDirection? direction, bool add);
        void SetPrimarySort(object sort);
    }
}

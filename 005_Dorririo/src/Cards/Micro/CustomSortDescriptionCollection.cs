/*
 * Exposes the base collection's CollectionChanged notifications as a public event whose add and
 * remove forward handlers straight to it.
 */
using System.ComponentModel;

namespace Cards.Micro
{
    public class CustomSortDescriptionCollection : SortDescriptionCollection
    {
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler MyCollectionChanged
        {
            add { this.CollectionChanged += value; }
            remove { this.CollectionChanged -= value; }
        }
    }
}

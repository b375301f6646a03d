/*
 * Object cache by type: store a batch, then list or clear one class type.
 */
using Calteto.Documents;
using System.Collections.Concurrent;

namespace Calteto.Repository
{
    public interface ICache
    {
        void Clear<T>() where T : class;
        void StoreItems(IEnumerable<object> objs);
        IEnumerable<T> Items<T>() where T : class;
    }
}

/*
 * Store contract that, beyond its locator, enumerates every stored document.
 */
using System.Collections.Generic;

namespace Calteto.Repository
{
    public interface IStoreItems : IHaveLocator
    {
        IEnumerable<IDocument> AllItems();
    }
}

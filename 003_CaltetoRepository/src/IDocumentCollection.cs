using System.Collections;
using System.Collections.Specialized;

namespace Calteto.Repository
{
    /// <summary>
    /// A collection of sub-documents held by a parent document property.
    /// </summary>
    public interface IDocumentCollection : ISubDocument, IList, INotifyCollectionChanged
    {
    }

    public interface IDocumentCollection<T> : IDocumentCollection, IEnumerable<T>
    {
    }
}

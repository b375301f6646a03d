/*
 * A type cache checks ids, clears, and projects its items as a DynamicSet; a holder reports
 * whether documents are held, pinned or pending, and releases them.
 */
using System;

namespace Calteto.Repository
{
    public interface ITypeCache
    {
        Type CacheType { get; }
        bool Contains(string id);
        void Clear();
        DynamicSet<T> TransformConnect<T>() where T : class;
    }

    public interface ITypeCacheHolder<T> where T : class, IDocument
    {
        string RepositoryId { get; }

        void Release(T item);

        bool Holds(T item);

        bool IsPinned(T item);

        bool HasPending(T item);

        ILocator? Locator { get; }
    }
}

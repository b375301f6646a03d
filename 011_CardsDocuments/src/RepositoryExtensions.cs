/*
 * Id-based document lookups against a locator's cache or a repository. An empty id returns null
 * before any lookup is made.
 */
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public static class RepositoryExtensions
{
    public static T? GetDocument<T>(this ILocator loc, string? id)
        where T : TDocument
    {
        if (id.IsEmpty())
            return null;
        return loc.CacheItem<T>(id);
    }

    public static object? GetDocument(this ILocator loc, Type docType, string? id)
    {
        if (id.IsEmpty())
            return null;
        var found = loc.CacheItem(id, docType);
        // Unlike the generic overload, this one throws when the cache has no entry for a non-empty
        // id.
        return found ?? throw new Exception(docType.Name + " not loaded yet");
    }

    /// <summary>
    /// Looks up a document by id and type in the repository <paramref name="rep"/>.
    /// </summary>
    public static object? Find(this IRepository rep, string id, Type docType)
    {
        if (rep == null)
            return null;
        return rep.Item(id, docType);
    }
}

/*
 * Resolves a size's material type through the cache and merges the grade lists of a size and its
 * type. MType is the shared lookup: it returns null when the size or its type id is empty, but
 * throws when a non-empty id finds nothing. GetDefaultGrade, AllGrades, SearchGrades and
 * FullGrades all inherit that behavior. MTypeValue starts the same lookup without awaiting it and
 * has no not-loaded check.
 */
using Cards.Services;
using Calteto.Tools;

namespace Cards.Documents;

public static class MTypeExtensions
{
    public static async Task<mtype?> MType(this msize? size, IMTypeMSizeCache cache)
    {
        var id = size?.mtypeId;
        if (id.IsEmpty()) return null;

        return await cache.FindMTypeById(id) ??
               throw new Exception("MType not loaded");
    }

    public static async Task SetMType(this msize size, string typeAlias, IMTypeMSizeCache cache)
    {
        var type = await cache.FindMTypeByAlias(typeAlias);
        // An alias the cache does not know leaves the existing mtypeId untouched.
        if (type != null) size.mtypeId = type.Id;
    }

    public static async Task<string?> GetDefaultGrade(this msize? m, IMTypeMSizeCache cache)
    {
        // The size's own default grade takes precedence, so the cache is consulted only when the
        // size has none.
        if (m?.defaultGrade.NotEmpty() == true) return m.defaultGrade;
        var defaultGrade = await m.MType(cache);
        return defaultGrade?.defaultGrade;
    }

    public static LazyAsync<mtype?> MTypeValue(this msize? size, IMTypeMSizeCache cache,
        Action<mtype?>? afterLoaded = null)
    {
        var id = size?.mtypeId;
        if (id.IsEmpty()) return new LazyAsync<mtype?>(Task.FromResult<mtype?>(null));

        var task = cache.FindMTypeById(id);
        return afterLoaded != null ? new LazyAsync<mtype?>(task, afterLoaded) : new LazyAsync<mtype?>(task);
    }

    public static async Task<IEnumerable<string?>?> AllGrades(this msize? m, IMTypeMSizeCache cache)
    {
        var type = await m.MType(cache);
        // Union keeps the size's grade names first and drops duplicate names across both lists; a
        // null size gives null.
        return m?.MGrades.Where(g => g != null).Select(g => g.Name)
            .Union(type?.MGrades.Where(g => g != null).Select(g => g.Name) ?? Enumerable.Empty<string>());
    }

    /// <summary>
    ///     The normalized grade names of the size and of its type, without duplicates.
    /// </summary>
    public static async Task<IEnumerable<string?>?> SearchGrades(this msize? m, IMTypeMSizeCache cache)
    {
        var type = await m.MType(cache);
        return m?.MGrades.Where(g => g != null).Select(g => g.normal)
            .Union(type?.MGrades.Where(g => g != null).Select(g => g.normal) ?? Enumerable.Empty<string>());
    }

    /// <summary>
    ///     The grade rows of the size and of its type, without duplicates.
    /// </summary>
    public static async Task<IEnumerable<SearchProperty?>?> FullGrades(this msize? m, IMTypeMSizeCache cache)
    {
        var type = await m.MType(cache);
        return m?.MGrades.Where(g => g != null)
            .Union(type?.MGrades.Where(g => g != null) ?? Enumerable.Empty<SearchProperty>());
    }
}

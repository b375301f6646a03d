/*
 * Extension overloads of LoadAll on IRepository take, await or call for one or more sequences of
 * documents and pass each sequence through rep.StoreItems. They return what StoreItems gives back
 * rather than the input. Tuple and array overloads store each sequence separately and keep it in
 * its position. Only the overload taking a delegate for a single sequence also calls AddRepository
 * with the repository id, and it does so only when that id is non-empty.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Calteto.Data;
using Calteto.Repository;

// ReSharper disable once CheckNamespace
namespace Cards.Documents.Extensions;

public static class RepositoryLoadExtensions
{
    /// <summary>
    /// Add repository id to item and store
    /// </summary>
    public static async Task<IEnumerable<T>> LoadAll<T>(this IRepository rep, Func<Task<IEnumerable<T>>> exp) where T : TDocument
    {
        var items = await exp();
        // A null or empty repository Id skips tagging; otherwise tagging runs before StoreItems,
        // so the sequence handed to it has already had the id added.
        if (string.IsNullOrEmpty(rep.Id) == false)
        {
            items.Apply(t => t.AddRepository(rep.Id));
        }

        // The StoreItems result replaces items, so the caller receives what the repository
        // returned, not the original sequence.
        items = rep.StoreItems(items);

        return items;
    }

    /// <summary>
    ///     Stores the awaited items in the repository
    /// </summary>
    public static async Task<IEnumerable<T>> LoadAll<T>(this IRepository rep, Task<IEnumerable<T>> t) where T : TDocument
    {
        var items = await t;
        return rep.StoreItems(items);
    }

    /// <summary>
    /// Each inner sequence is stored on its own, and the returned array has the same length and
    /// order as the awaited one.
    /// </summary>
    public static async Task<IEnumerable<T>[]> LoadAll<T>(this IRepository rep, Func<Task<IEnumerable<T>[]>> exp)
        where T : TDocument
    {
        var values = await exp();
        var rt = new List<IEnumerable<T>>();
        foreach (var value in values)
        {
            rt.Add(rep.StoreItems(value));
        }

        return rt.ToArray();
    }

    public static async Task<(IEnumerable<T>, IEnumerable<K>)> LoadAll<T, K>(this IRepository rep,
        Func<Task<(IEnumerable<T>, IEnumerable<K>)>> exp)
        where T : TDocument
        where K : TDocument
    {
        var (t, k) = await exp();
        return (rep.StoreItems(t), rep.StoreItems(k));
    }
    
    public static async Task<(IEnumerable<T>, IEnumerable<Y>, IEnumerable<K>)> LoadAll<T, Y, K>(this IRepository rep,
        Func<Task<(IEnumerable<T>, IEnumerable<Y>, IEnumerable<K>)>> exp)
        where T : TDocument
        where Y : TDocument
        where K : TDocument
    {
        var (t, y, k) = await exp();
        return (rep.StoreItems(t), rep.StoreItems(y), rep.StoreItems(k));
    }

    /// <summary>
    ///     Stores the items in the repository
    /// </summary>
    public static IEnumerable<T> LoadAll<T>(this IRepository rep, IEnumerable<T> items) where T : TDocument
    {
        items = rep.StoreItems(items);
        return items;
    }
}

/*
 * Wraps one page of query results: its items, whether more pages exist and the token that resumes
 * the query. The non-generic record fixes the item type to JsonDocument. Extension methods turn
 * such a page into typed documents, or rewrap a generic JsonDocument page as the non-generic
 * record, and carry the token and flag over unchanged each time.
 */
using System.Linq;
using System.Text.Json;
using Calteto.Repository;

namespace Cards.Documents;
public record QueryResults:QueryResults<JsonDocument>
{
    public QueryResults() {
    }

    public QueryResults (IList<JsonDocument> items, bool hasmore, string continueToken): base(items, hasmore, continueToken) { }

    /// <summary>
    /// Calls ToList on the sequence first, so the base IList constructor is used.
    /// </summary>
    public QueryResults (IEnumerable<JsonDocument> items, bool hasmore, string continueToken): base(items.ToList(), hasmore, continueToken) { }
}

public record QueryResults<T>
{
    public QueryResults() {
        Items = new List<T>();
    }
    public QueryResults (IEnumerable<T> items, bool hasmore, string continueToken)
        : this(items.ToList(), hasmore, continueToken) { }

    public QueryResults (IList<T> items, bool hasmore, string continueToken)
    {
        Items = items;
        ContinuationToken = continueToken;
        HasMoreResults = hasmore;
    }

    public IList<T> Items { get; init; }
    public bool HasMoreResults { get; init; }
    public string ContinuationToken { get; init; }
}

public static class QueryResultsEX {



    /// <summary>
    /// Converts a JsonDocument page into a page of T, copying the token and flag.
    /// </summary>
    public static QueryResults<T> SafeConvert<T>(this QueryResults res)
        where T : IDocument {

        IEnumerable<T> docs = Array.Empty<T>();

        // An empty page skips conversion and keeps the empty array, so Items ends up as an empty
        // list.
        if (res.Items.Any())
        {
            docs = res.Items.SafeConvert<T>();
        }

        return new QueryResults<T> { Items = docs.ToList(), ContinuationToken = res.ContinuationToken, HasMoreResults = res.HasMoreResults };
    }

    /// <summary>
    /// Reuses the same Items list; no copy is made.
    /// </summary>
    public static QueryResults AsResult(this QueryResults<JsonDocument> res) {
        return new QueryResults { Items = res.Items, ContinuationToken = res.ContinuationToken, HasMoreResults = res.HasMoreResults};
    }

}

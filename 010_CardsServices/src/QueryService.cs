/*
 * Base for typed document services. It builds dynamic queries bound to itself and loads documents
 * by id, singly or in batches, optionally with a timestamp. Single loads take one result and
 * return the first or default. LoadSingleAsync instead runs an untyped query and turns the
 * returned JSON into a document.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;

public abstract class QueryService<T> : QueryService {
  public QueryService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc, true) {
  }

  public DynamicQueryParameters<T> Query() => new(this);

  /// <summary>
  /// An empty id list returns an empty result without querying.
  /// </summary>
  public virtual async Task<IEnumerable<T>> LoadAsync(IEnumerable<string> ids, DateTime? stamp = null) =>
    ids.Any() ? await Query(stamp).ArrayContains(ids, "Id").Execute() : [];

  public virtual async Task<IEnumerable<T2>> LoadAsync<T2>(IEnumerable<string> ids, DateTime? stamp = null) =>
    await Query<T2>(stamp).ArrayContains(ids, "Id").Execute();

  public virtual async Task<T> LoadAsync(string id, DateTime? stamp = null) =>
    (await Query(stamp).Add("Id", id).Take(1).Execute()).FirstOrDefault();

  public virtual async Task<T2> LoadAsync<T2>(string id, DateTime? stamp = null) =>
    (await Query<T2>(stamp).Add("Id", id).Take(1).Execute()).FirstOrDefault();
  public DynamicQueryParameters<T> Query(int take) => new DynamicQueryParameters<T>(this).Take(take);
  public DynamicQueryParameters<T> Query(DateTime? timeStamp) => new DynamicQueryParameters<T>(this) { Timestamp = timeStamp };
  public DynamicQueryParameters<T2> Query<T2>(DateTime? timeStamp) => new DynamicQueryParameters<T2>(this) { Timestamp = timeStamp };

  public async Task<QueryResults> ExecutePartial(DynamicQueryParameters<T> q) =>
    await DynamicQueryPartial<T>(q);

  internal Task<T> LoadAsync(string id) =>
    Query<T>().Add("Id", id).Take(1).ExecuteOne<T>();

  public async Task<object> LoadSingleAsync(string id) {
    var qq = new DynamicQueryParameters();
    // The id must contain '~'; the text before the first one becomes the docType, so "a~b" queries
    // docType "a".
    var docType = id.Substring(0, id.IndexOf('~'));
    qq.AddString("id", id);
    qq.AddString("docType", docType);
    var json = (await DynamicQuery(qq)).FirstOrDefault();
    // When nothing matches, null is returned rather than a document.
    return json != null ? json.AsDocument() : null;
  }

  internal Task<T2> LoadAsync<T2>(string id) =>
    Query<T2>().Add("Id", id).Take(1).ExecuteOne<T2>();

  public Task Initializing { get; init; }
}

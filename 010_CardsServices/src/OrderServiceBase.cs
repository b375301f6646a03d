/*
 * Hands out page-by-page readers over orders: either a plain query ordered by number, newest
 * first, or a search through SearchService. Each reader returns one page per ExecuteNext call and
 * carries the continuation token between calls. Once no more results remain, it returns empty
 * pages.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Services;
public class OrderServiceBase<T> : QueryService<T> where T : IDocument {
  public OrderServiceBase(ITokenProviderFactory factory, ILocator loc, SearchService search)
    : base(factory, loc) {
    _search = search;
  }

  public virtual IPagedQuery<T> PagedQuery() =>
    new PagedQuery<T>(Query().OrderByDescending("number"));

  public virtual IPagedQuery<T> PagedSearchQuery(string filter) => new PagedSearchQuery<T>(filter, _search);
  SearchService _search;
}

public class PagedQuery<T> : IPagedQuery<T> where T : IDocument {
  public PagedQuery(DynamicQueryParameters<T> q) {
    _query = q;
    // Turning off ReturnAllResults makes ExecutePartial return a single page along with a
    // continuation token.
    _query.ReturnAllResults = false;
  }

  public async Task<IEnumerable<T>> ExecuteNext() {
    if (hasmoreresults) {
      var results = await _query.ExecutePartial();
      if (results == null)
        return [];
      _query.ContinuationToken = results.ContinuationToken;
      hasmoreresults = results.HasMoreResults;
      return (results.Items ?? []).SafeConvert<T>();
    }

    return [];
  }

  bool hasmoreresults = true;
  DynamicQueryParameters<T> _query;
}

public class PagedSearchQuery<T> : IPagedQuery<T> where T : IDocument {
  public PagedSearchQuery(string search, SearchService service) {
    _query = search;
    _service = service;
  }

  public async Task<IEnumerable<T>> ExecuteNext() {
    if (_results?.HasMoreResults == false) {
      return [];
    }

    // The first call, with no results yet, runs a fresh search; later calls continue from the
    // stored token.
    if (_results?.ContinuationToken.NotEmpty() == true) {
      _results = await _service.ContinueSearch<T>(_query, _results.ContinuationToken);
    } else {
      _results = await _service.Search<T>(_query);
    }

    return _results.Items.SafeConvert<T>();
  }

  string _query;
  SearchService _service;
  QueryResults _results = null;
}

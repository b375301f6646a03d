namespace Cards.Services;

using System.Text.Json;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

/// <summary>
/// The client-side transport for the server's <c>HomeSearch</c> endpoint.
/// </summary>
public class SearchService : QueryService<JsonDocument>
{
	/// <summary>
	/// Every search variant posts to this one endpoint; the request fields choose the mode.
	/// </summary>
	private string HomeSearchURL => $"{BaseURL}HomeSearch";

	/// <summary>
	/// Builds the service from a token factory and the service locator.
	/// </summary>
	/// <param name="factory">The token factory.</param>
	/// <param name="loc">The service locator.</param>
	public SearchService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
	{
	}

	/// <summary>
	/// Runs a free-text search over the given entity types.
	/// </summary>
	/// <param name="searchText">The text to search for.</param>
	/// <param name="types">The set of entity types to search.</param>
	/// <returns>The matching documents.</returns>
	public async Task<QueryResults> Search(string searchText, SearchTypes types)
	{
		// Types come from the caller's flags and are not checked against the user's permissions
		// here.
		var Request = new SearchQuery { SearchText = searchText, Types = types.List };
		return DistinctById(
			await (await PostAsync(HomeSearchURL, Request)).ConvertContent<QueryResults>());
	}

	/// <summary>
	/// Resolves documents by the exact ids the server returned for a search (via POST
	/// <c>HomeSearch</c> with <see cref="SearchQuery.SearchIds"/>).
	/// </summary>
	/// <param name="searchids">The ids to resolve.</param>
	/// <returns>Documents for the given ids.</returns>
	public async Task<QueryResults> SearchIds(IEnumerable<string> searchids)
	{
		var User = Locator.Current == null ? null : Locator.Current.CurrentUser();
		// Resolving ids still limits the result to the types the current user may view; with no
		// locator or user, the type list is empty.
		var Request = new SearchQuery { SearchIds = [.. searchids], Types = SearchTypes.VisibleTo(User).List };
		return DistinctById(
			await (await PostAsync(HomeSearchURL, Request)).ConvertContent<QueryResults>());
	}

	/// <summary>
	/// Begins a new search, passing no continuation token. The types are derived
	/// from <typeparamref name="T"/>.
	/// </summary>
	/// <typeparam name="T">The concrete search document type.</typeparam>
	/// <param name="searchText">The text to search for.</param>
	/// <returns>The matching documents and an optional continuation token.</returns>
	public async Task<QueryResults> Search<T>(string searchText)
	{
		// Uses the CLR type name as the search type, so T must be named after the server's
		// document type.
		var Types = new[] { typeof(T).Name };
		var Request = new SearchQuery { SearchText = searchText, Types = Types };
		return DistinctById(
			await (await PostAsync(HomeSearchURL, Request)).ConvertContent<QueryResults>());
	}

	/// <summary>
	/// Continues a search the server started.
	/// </summary>
	/// <typeparam name="T">The concrete search document type.</typeparam>
	/// <param name="searchText">The text to search for.</param>
	/// <param name="continuationToken">The token returned by the previous page.</param>
	/// <returns>The matching documents and an optional continuation token.</returns>
	public async Task<QueryResults> ContinueSearch<T>(string searchText, string continuationToken)
	{
		var Types = new[] { typeof(T).Name };
		// Text and types have to match the first page for the continuation token to stay valid.
		var Request = new SearchQuery { SearchText = searchText, ContinuationToken = continuationToken, Types = Types };
		return DistinctById(
			await (await PostAsync(HomeSearchURL, Request)).ConvertContent<QueryResults>());
	}

	private static QueryResults DistinctById(QueryResults? results)
	{
		// A failed or empty response becomes an empty page instead of null, so callers need no
		// null check.
		if (results == null)
			return new QueryResults { Items = [] };
		if (results.Items.Count <= 1)
			return results;
		// A shallow copy keeps the continuation token and other fields; only the item list is
		// replaced. It keeps the first document for each id, in order, e.g. ids A, B, A become A, B.
		var Page = results with { Items = results.Items.DistinctBy(d => d.Id).ToList() };
		return Page;
	}
}

namespace Cards.Services;

using System.Net.Mime;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

/// <summary>
/// Reads and writes saved-layout report files through the API.
/// </summary>
public class DxReportService : QueryService<DxReportInfo>
{
	/// <summary>
	/// Base URL plus controller action; the file name is added as a further path segment on each
	/// call.
	/// </summary>
	private readonly string SetReport = $"{BaseURL}SaveDxReport";
	private readonly string GetReport = $"{BaseURL}LoadDxReport";

	/// <summary>
	/// Builds the service from a token factory and the service locator.
	/// </summary>
	/// <param name="factory">The token factory.</param>
	/// <param name="loc">The service locator.</param>
	public DxReportService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
	{
	}

	/// <summary>
	/// Fetches a saved file, or <c>null</c> when the fetch fails.
	/// </summary>
	/// <param name="name">The controller-relative file name.</param>
	/// <returns>A readable stream, or <c>null</c>.</returns>
	public async Task<Stream?> LoadReport(string name)
	{
		// The name is inserted into the path as given, so a name with a slash turns into more path
		// segments.
		var Reachable = $"{GetReport}/{name}";
		var Response = await GetAsync(Reachable);
		// Any non-success status becomes null, so a missing file and a server error look the same
		// to the caller.
		return Response.IsSuccessStatusCode ? await Response.Content.ReadAsStreamAsync() : null;
	}

	/// <summary>
	/// Posts a saved layout stream to the server.
	/// </summary>
	/// <param name="name">The controller-relative file name.</param>
	/// <param name="data">The layout data.</param>
	/// <returns><c>true</c> when the file was stored.</returns>
	public async Task<bool> SaveReport(string name, Stream data)
	{
		var Reachable = $"{SetReport}/{name}";
		// Sent as raw octet bytes, not JSON; only the status decides the result and the body is
		// ignored.
		return (await PostStreamAsync(Reachable, data, MediaTypeNames.Application.Octet)).IsSuccessStatusCode;
	}
}

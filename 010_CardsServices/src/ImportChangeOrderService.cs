namespace Cards.Services;

using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Tools;

/// <summary>
/// Reads a change order (the contract of a job) out of a contract PDF through the server.
/// </summary>
public class ImportChangeOrderService : BaseHttpService2
{
	private static readonly string ExtractFromContractUrl = $"{BaseURL}ExtractJobChangeOrderFromContract";

	public ImportChangeOrderService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc, true)
	{
	}

	/// <summary>
	/// Extracts a <see cref="jobChangeOrder"/> for the job from the PDF, or null on failure or
	/// empty input.
	/// </summary>
	public async Task<jobChangeOrder?> ExtractFromContractPdf(string jobId, byte[] pdf, string? fileName = null)
	{
		if (jobId.IsEmpty() || pdf == null || pdf.Length == 0)
			return null;
		// The body carries only the PDF bytes, so the id and file name go in the query string.
		var requestUrl = QueryParameters(ExtractFromContractUrl, "jobId", jobId);
		if (fileName.NotEmpty())
			requestUrl = QueryParameters(requestUrl, "fileName", fileName!);
		var resp = await PostBytesAsync(requestUrl, pdf);
		return await SafeConvert<jobChangeOrder>(resp);
	}
}

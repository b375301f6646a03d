namespace Cards.Services;

using System;
using Calteto.Repository;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Tools;

/// <summary>
/// Import Project Billing to Job
/// </summary>
public class ImportBillingService : BaseHttpService2
{
	/// <summary>
	/// The endpoint name comes from the request type's name, so renaming ImportBilling changes the
	/// URL.
	/// </summary>
	private static readonly string ImportUrl = $"{BaseURL}{nameof(ImportBilling)}";
	private static readonly string ExtractFromContractUrl = $"{BaseURL}ExtractJobBillingFromContract";

	/// <summary>
	/// Creates a new instance of the ImportBillingService
	/// </summary>
	/// <param name="factory">The token provider factory</param>
	/// <param name="loc">The <see cref="ILocator"/></param>
	public ImportBillingService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc, true)
	{
	}

	/// <summary>
	/// Import a project billing 
	/// </summary>
	/// <param name="billing">The <see cref="jobBilling"/> object</param>
	/// <param name="overwriteExisting">If the Estimated Payment value is not null, you need to explicitly overwrite it, passing true</param>
	/// <returns>A Task with a pass/fail bool</returns>
	public async Task<bool> Import(jobBilling billing, bool overwriteExisting)
	{
		var imp = new ImportBilling { Billing = billing, OverwriteExisting = overwriteExisting };
		var resp = await PostAsJsonAsync(ImportUrl, imp);
		// Refusal because an estimated payment exists without overwriteExisting returns false, the
		// same as any other failure.
		if (resp.IsSuccessStatusCode)
			return true;
		return false;
	}

	/// <summary>
	/// Extracts a <see cref="jobBilling"/> from a contract PDF via the server.
	/// </summary>
	/// <param name="jobId">Job GUID.</param>
	/// <param name="pdf">PDF bytes.</param>
	/// <param name="fileName">Optional display file name.</param>
	/// <returns>Pre-filled billing or null on failure.</returns>
	public async Task<jobBilling?> ExtractFromContractPdf(string jobId, byte[] pdf, string? fileName = null)
	{
		// Empty input returns null before any request, the same result as a server failure.
		if (jobId.IsEmpty() || pdf == null || pdf.Length == 0)
			return null;
		// The id and file name go in the query string because the body carries only the raw PDF
		// bytes.
		var requestUrl = QueryParameters(ExtractFromContractUrl, "jobId", jobId);
		if (fileName.NotEmpty())
			requestUrl = QueryParameters(requestUrl, "fileName", fileName!);
		var resp = await PostBytesAsync(requestUrl, pdf);
		// SafeConvert is used so a failed response gives null instead of an exception, matching
		// the documented contract.
		return await SafeConvert<jobBilling>(resp);
	}
}

namespace Cards.Services;

using System.Net.Http;
using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Authorization;

/// <summary>
/// Checks a street address with the server and returns it completed (e.g. with its zip).
/// </summary>
public class StreetService : BaseHttpService2
{
	readonly string VerifyAddressUrl = $"{BaseURL}VerifyAddress";

	public StreetService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc, true)
	{
	}

	/// <summary>
	/// The verified address, or null when it can't be verified; the caller then keeps its own.
	/// </summary>
	public async Task<address?> Verify(address a)
	{
		if (a == null || (string.IsNullOrWhiteSpace(a.address1) && string.IsNullOrWhiteSpace(a.city)))
			return null;
		HttpResponseMessage response = await PostAsJsonAsync(VerifyAddressUrl, a);
		if (!response.IsSuccessStatusCode)
			return null;
		return await response.ConvertContent<address>();
	}
}

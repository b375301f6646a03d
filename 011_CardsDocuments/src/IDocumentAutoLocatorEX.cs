/*
 * Locator shortcuts that resolve ActiveData from loc.Current on each call and read its company id,
 * current user or company.
 */
using Cards.Services;
using Calteto;
using Calteto.Repository;

namespace Cards.Documents;

public static class IDocumentAutoLocatorEX
{
	public static string GetCompanyId(this ILocator loc)
	{
		return loc.ActiveData().CompanyId;
	}

	public static user GetUser(this ILocator loc)
	{
		return loc.ActiveData().CurrentUser;
	}

	/// <summary>
	/// Passes loc.Current to ActiveData.CurrentCompany and awaits it.
	/// </summary>
	public static async Task<Company> GetCompany(this ILocator loc)
	{
		return await loc.ActiveData().CurrentCompany(loc.Current);
	}

	public static ActiveData ActiveData(this ILocator loc)
	{
		return loc.Current.Resolve<ActiveData>();
	}
}

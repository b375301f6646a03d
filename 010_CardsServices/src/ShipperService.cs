using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

namespace Cards.Services;

/// <summary>
/// Shippers and their items: new shippers, lookups by number, item search and the shipper counter.
/// </summary>
public class ShipperService : OrderServiceBase<shipper>
{
	readonly string FindShipperItemsURL = BaseURL + "FindShipperItems";

	public ShipperService(ITokenProviderFactory factory, ILocator loc, IFunctionService funcs, SearchService search) : base(factory, loc, search)
	{
		_funcs = funcs;
	}

	IFunctionService _funcs;

	public async Task<shipper> NewShipper() => await _funcs.GetNewShipper();

	public async Task<IEnumerable<shipper>> LoadShipper(long number) =>
		await Query().Add("number", number).Execute();

	public async Task<IEnumerable<shipperitem>> FindShipperItems(MaterialQueryParameters p) =>
		await (await PostFindAsync(FindShipperItemsURL, p)).SafeConvertMany<shipperitem>();

	public virtual async Task<IEnumerable<shipperitem>> LoadShipperItems(long number)
	{
		var qq = new MaterialQueryParameters { Number = $"{number}" };
		var response = await PostAsync(FindShipperItemsURL, qq);
		return await response.SafeConvertMany<shipperitem>();
	}

	/// <summary>
	/// Copies the highest existing shipper number into the single NextShipperNumber document,
	/// creating it if it is absent. With no shippers, nothing is written.
	/// </summary>
	public async Task SetNextShipperNumber()
	{
		var docs = await Query().OrderByDescending("number").Take(1).Execute();
		var last = docs.FirstOrDefault();
		if (last != null)
		{
			var np = (await Query<NextShipperNumber>().Execute()).FirstOrDefault();
			if (np == null)
			{
				np = new NextShipperNumber();
				np.SetNewId();
			}
			np.number = last.number;
			await SaveDocument(np);
		}
	}
}

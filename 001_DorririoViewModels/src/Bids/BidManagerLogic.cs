/*
 * Loads pinned bids by fetching pins, storing them in the repository, then loading and flagging
 * the distinct bids they reference.
 */
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace Dorririo.ViewModels.Bids;

public static class BidManagerLogic
{
	public static async Task SaveChangesAsync(IRepository repository)
	{
		await repository.SaveChanges();
	}

	public static async Task<IReadOnlyList<Cards.Documents.bid>> LoadPinnedBidsAsync(
		BidFunctionService bidService,
		ILocator locator,
		CancellationToken cancellationToken = default)
	{
		// WaitAsync stops only the wait on cancellation; the pin load itself keeps running.
		var pins = await bidService.LoadBidPins().WaitAsync(cancellationToken);
		if (pins is null || !pins.Any())
			return [];

		locator.Repository(null).StoreItems(pins);
		// A bid referenced by several pins is requested once.
		var bidIds = pins.Select(p => p.bidId).Distinct();
		var bids = await bidService.LoadBids(bidIds).WaitAsync(cancellationToken);
		bids?.SetIsPinned(locator);
		return bids?.ToList() ?? [];
	}
}

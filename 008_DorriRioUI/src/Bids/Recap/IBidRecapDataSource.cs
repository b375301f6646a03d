/*
 * Asynchronous contract that loads recap data for a date range.
 */
namespace Dorririo.UI.Bids.Recap;

public interface IBidRecapDataSource
{
    Task<BidRecapData> LoadAsync(DateTime from, DateTime to);
}

/*
 * Save service extended with factories that asynchronously produce new purchase orders, work
 * orders, shippers, bids and jobs.
 */
using Calteto.Repository;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Documents.Docs.bids;

namespace Cards.Services
{
	public interface IFunctionService : ISaveService
	{
		Task<purchaseorder> GetNewPurchaseOrder();
		Task<workorder> GetNewWorkOrder();
		Task<shipper> GetNewShipper();

		Task<bid> GetNewBid();
		Task<job> GetNewJob();
	}
}

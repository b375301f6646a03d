/*
 * Pairs a synchronous CanLookup check on an address with an async TaxRates call.
 */
using Cards.Documents;
using System.Threading.Tasks;
using Calteto.Repository;

namespace Cards.Services
{
    public interface IOnlineTaxRateService
    {
        Task<TaxRate> TaxRates(address adrs);
        bool CanLookup(address a);
    }
}

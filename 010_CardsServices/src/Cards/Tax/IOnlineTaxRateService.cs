/*
 * Contract for looking up sales tax rates online from an address.
 */
using System.Threading.Tasks;
using Cards.Documents;

namespace Cards.Tax;

public interface IOnlineTaxRateService
{
    Task<double> TaxRate(address a);
    Task<TaxInfo> TaxRateInfo(address a);
    bool CanLookup(address a);
}

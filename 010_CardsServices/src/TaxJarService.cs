/*
 * Gets sales tax rates from the TaxJar API for a document address. Both lookups are guarded by
 * CanLookup. When the guard fails, no request is sent and they return 0.0 or an empty TaxInfo.
 */
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Tax;
using Taxjar;
using Calteto.Tools;
using Address = Cards.Documents.address;

namespace Cards.Services;

public class TaxJarService : IOnlineTaxRateService
{
    private TaxjarApi _client;
    private string token = "YOUR_TAXJAR_API_TOKEN";
    public TaxJarService()
    {
        _client = new TaxjarApi(token);
    }

    /// <summary>
    /// Returns the combined rate for the address, or 0.0 when CanLookup rejects it. A real zero
    /// rate and a skipped lookup therefore look the same.
    /// </summary>
    public async Task<double> TaxRate(Address a)
    {
        if (CanLookup(a))
        {
            // Looks up by zip, with street, city and state as extra detail. The country is always
            // sent as "US".
            var attributes = await _client.RatesForLocationAsync(a.zip, new { street = a.address1, city = a.city, state = a.state, country = "US" });
            return (double) attributes.CombinedRate;
        }
        return 0.0;
    }
    public async Task<TaxInfo> TaxRateInfo(Address a)
    {
        if (CanLookup(a))
        {
            var attributes = await _client.RatesForLocationAsync(a.zip, new { street = a.address1, city = a.city, state = a.state, country = "US" });
            // The decimal combined rate is cast to double. County and city come from TaxJar's
            // response, not from the input address.
            return new TaxInfo {rate = (double) attributes.CombinedRate, city = attributes.City, county = attributes.County};
        }
        return new TaxInfo();
    }

    /// <summary>
    /// Requires an address with a non-empty zip and city. State and street are not checked.
    /// </summary>
    public bool CanLookup(Address a)
    {
        if (a == null) return false;
        if (a.zip.IsEmpty()) return false;
        if (a.city.IsEmpty()) return false;
        return true;
    }

    private static Address Convert(Taxjar.Address ad)
    {
        return new Address { address1 = ad.Street, city = ad.City, state = ad.State, zip = ad.Zip };
    }
}

using Cards.Documents;
using Calteto.Tools;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Cards.Documents.Authorization;
using Calteto.Repository;

namespace Cards.Services
{
    public class TaxRateService : BaseHttpService2, IOnlineTaxRateService
    {
        string SalesTaxConnection = BaseURL + "SalesTax";
        public TaxRateService(ITokenProviderFactory factory, ILocator loc): base(factory, loc, true)
        {
        }

        public async Task<TaxRate> TaxRates(address adrs)
        {
            if (CanLookup(adrs))
            {
                HttpResponseMessage response = await this.PostAsJsonAsync(SalesTaxConnection, adrs);
                if (response.IsSuccessStatusCode)
                {
                    var locResponse = await response.Content.ReadFromJsonAsync<SalesTaxResponse>();
                    return locResponse?.rate;
                }
            }
            return null;
        }

        public bool CanLookup(address a)
        {
            if (a == null)
                return false;

            if (a.zip.IsEmpty())
                return false;

            if (a.city.IsEmpty())
                return false;

            return true;
        }
    }
}

/*
 * Finds inventory records by posting material query parameters to the FindInventory endpoint under
 * the shared base URL. The response is converted into inventory documents with SafeConvertMany.
 */
using System.Net.Http.Json;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;

namespace Cards.Services;

public class InventoryService : BaseHttpService2
{
    readonly string FindInventoryConnection = $"{BaseHttpService2.BaseURL}FindInventory";

    public InventoryService(
        ITokenProviderFactory factory,
        ILocator loc)
        : base(factory, loc, true)
    {
    }

    public async Task<IEnumerable<inventory>> FindInventory(MaterialQueryParameters parameters)
        => (await (await PostFindAsync(FindInventoryConnection, parameters))
            .SafeConvertMany<inventory>());
}

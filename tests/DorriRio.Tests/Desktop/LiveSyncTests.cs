using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Desktop;

/// <summary>
/// Live sync: the groups a screen joins (GroupSync.ToMessage, as 005 SignalRService sends them) against the
/// names a saved document is broadcast under (SyncGroupBroadcastNames), and a documentupdated /
/// documentdeleted message's JSON taken as its document type into the type cache by SignalRService.
/// </summary>
public class LiveSyncTests
{
    readonly ILocator _loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService(), s => s.LoadModule<DocumentModule>());

    public LiveSyncTests()
    {
        // As the program's start does (BootStrapper).
        Calteto.Services.ErrorServiceFactory.Setup(_loc.Current);
        _loc.Current.GetRequiredService<ActiveData>().SetCompanyIdManually("Company~1");
    }

    [Fact]
    public void The_groups_a_purchase_order_screen_joins_are_those_its_documents_are_broadcast_under()
    {
        // PoViewModel: all orders of the company, and the items of the order shown.
        var orders = new GroupSync { GroupName = "PurchaseOrders", IncludeCompanyId = true }.ToMessage(_loc).GroupName;
        var items = new GroupSync { GroupName = "PurchaseOrders", GroupId = "1203", IncludeCompanyId = true }.ToMessage(_loc).GroupName;

        var item = SyncGroupBroadcastNames.FromDocument(new poitem { number = 1203, CompanyId = "Company~1" }.FromObject()).ToList();
        var order = SyncGroupBroadcastNames.FromDocument(new purchaseorder { number = 1203, CompanyId = "Company~1" }.FromObject()).ToList();

        Assert.Equal(new[] { "PurchaseOrders<>1203<>Company~1", "PurchaseOrders<>1203" }, item);
        Assert.Equal(items, item[0]);
        Assert.Contains(orders, order);
        Assert.Equal("PurchaseOrders<>Company~1", orders);
        Assert.DoesNotContain(orders, item);
    }

    [Fact]
    public void An_update_refreshes_the_document_a_screen_holds_and_a_delete_takes_it_out()
    {
        var cache = _loc.Current.GetRequiredService<ITypeCache<poitem>>();
        // As loaded from the server: a version, a time stamp and no changes; the notice is a later version.
        var shown = new poitem { Id = "poitem~1", ETag = "e1", timestamp = new DateTime(2026, 3, 2, 8, 0, 0), number = 1203, mark = "B1" };
        shown.AcceptChanges();
        _loc.Repository().StoreItem(shown);
        var sent = new poitem { Id = shown.Id, ETag = "e2", timestamp = new DateTime(2026, 3, 2, 9, 0, 0), number = 1203, mark = "B2" };

        // The program's live-sync client, with no user signed in, so it opens no connection.
        var sync = new SignalRService(new ApiTokens("token"), _loc);
        sync.OnDocumentUpdated(sent.FromObject());
        Assert.Equal("B2", Assert.Single(_loc.Repository().Items<poitem>()).mark);

        sync.DocDeleted((poitem)sent.FromObject().AsDocument());
        Assert.Empty(_loc.Repository().Items<poitem>());
        Assert.Empty(cache.AllItems());
    }
}

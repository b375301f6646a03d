/*
 * Exercises QuickbooksService and IOnlineTaxRateService against LiveApi, which answers in place of
 * the outside services. The sync test seeds one billing and two invoices, then runs the
 * authorize-and-complete connection steps. It syncs a January range and checks that the billing
 * with the matching invoice number gained the invoice id and the paid amount. The tax test checks
 * which rate wins for zip, city and state.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Services;
using Microsoft.AspNetCore.WebUtilities;

namespace DorriRio.Tests.Services;

/// <summary>The program's clients of the outside services the API replacement stands in for (QuickBooks, sales tax).</summary>
[Collection(ApiTests.Collection)]
public class OutsideApiTests(LiveApi api) : SignedInServicesTests(api), IClassFixture<LiveApi>
{
    [Fact]
    public async Task Connected_sync_writes_the_invoice_balance_on_the_billing_of_its_number_and_lists_the_unmatched()
    {
        await Saved(new jobBilling { jobNumber = "21-500", InvoiceNumber = "1043", Amount = 1200m, Balance = 1200m, DateBilled = new DateTime(2026, 1, 15) });
        // The QuickBooks company's invoices, as the --store file holds them.
        using (var http = Get<ITokenProviderFactory>().CreateClient())
            foreach (var (id, number) in new[] { ("130", "1043"), ("131", "1044") })
                (await http.PostAsJsonAsync(BaseHttpService2.BaseURL + "SaveDocument", new JsonObject
                {
                    ["id"] = "quickbooksInvoice~" + id, ["docType"] = "quickbooksInvoice", ["DocNumber"] = number, ["SyncToken"] = "0",
                    ["TxnDate"] = "2026-01-15", ["TotalAmt"] = 1200m, ["Balance"] = 0m,
                })).EnsureSuccessStatusCode();
        var qb = Get<QuickbooksService>();

        // The authorize URL already carries code, realmId and state, and these are handed back as
        // the redirect would deliver them.
        var redirect = QueryHelpers.ParseQuery(new Uri((await qb.BeginAuthorizeAsync()).AuthorizeUrl).Query);
        var status = await qb.CompleteAuthAsync(new() { Code = redirect["code"]!, RealmId = redirect["realmId"]!, State = redirect["state"]! });
        Assert.True(status.IsConnected);
        var result = await qb.SyncInvoicesAsync(new() { FromDate = new DateTime(2026, 1, 1), ToDate = new DateTime(2026, 1, 31) });

        // Two invoices were fetched: 1043 matched the billing's InvoiceNumber and 1044 matched
        // nothing.
        Assert.Equal((2, 1, 1), (result.Fetched, result.Imported, result.Unmatched));
        Assert.Equal("1044", Assert.Single(result.UnmatchedInvoices).InvoiceNumber);
        // The sync leaves Balance at 0, so the search with the flag false no longer returns the
        // billing and the one with true does; AmountPaid is the full 1200.
        Assert.Empty(await Get<JobBillingService>().LoadSearch("", false, null));
        var billing = Assert.Single(await Get<JobBillingService>().LoadSearch("21-500", true, null));
        Assert.Equal(("130", 1200m), (billing.QuickbooksInvoiceId, billing.AmountPaid));
        Assert.False((await qb.DisconnectAsync()).IsConnected);
    }

    [Fact]
    public async Task Sales_tax_is_the_rate_of_the_zip_then_the_city_then_the_state_and_none_for_an_address_none_matches()
    {
        var tax = Get<IOnlineTaxRateService>();
        async Task<(string?, string?, decimal)?> Rate(string city, string state, string zip) =>
            await tax.TaxRates(new address { city = city, state = state, zip = zip }) is { } r ? (r.County, r.City, r.Rate) : null;

        // The zip-plus-four form still finds the Pasadena rate.
        Assert.Equal(("Los Angeles", "Pasadena", 0.1025m), await Rate("Pasadena", "CA", "91101-2204"));
        // A lowercase state is accepted.
        Assert.Equal(("King", "Seattle", 0.1035m), await Rate("Seattle", "wa", "98199"));
        // Only a state rate applies here, so county and city come back empty.
        Assert.Equal(("", "", 0.0625m), await Rate("Austin", "TX", "78701"));
        // With no zip, city or state rate, the result is null.
        Assert.Null(await Rate("Reno", "NV", "89501"));
    }
}

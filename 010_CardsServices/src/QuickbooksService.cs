/*
 * Client for the server's QuickBooks connection endpoints, using the HTTP helpers inherited from
 * BaseHttpService2. It starts and completes authorization, reads or drops the connection status,
 * seeds tokens and triggers invoice sync. Reads use GetAsync with the typed result. Writes post,
 * with a JSON body where a request object is given, and then convert the response content to the
 * result type. OpenAuthorizeUrl is static and only opens a URL on this machine.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;
using Cards.Documents.Authorization;
using Cards.Documents;

namespace Cards.Services;

public class QuickbooksService : BaseHttpService2
{
    /// <summary>
    /// These properties are expression-bodied, so each URL is rebuilt from BaseURL on every read
    /// and follows any change to it.
    /// </summary>
    static string AuthorizeUrl => BaseURL + "Quickbooks/Authorize";
    static string StatusUrl => BaseURL + "Quickbooks/Status";
    static string DisconnectUrl => BaseURL + "Quickbooks/Disconnect";
    static string SyncUrl => BaseURL + "Quickbooks/SyncInvoices";
    static string CompleteAuthUrl => BaseURL + "Quickbooks/CompleteAuth";
    static string SeedTokensUrl => BaseURL + "Quickbooks/SeedTokens";

    public QuickbooksService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
    {
    }

    public Task<QuickbooksAuthorizeResponse> BeginAuthorizeAsync() => GetAsync<QuickbooksAuthorizeResponse>(AuthorizeUrl);

    public Task<QuickbooksConnectionStatus> GetStatusAsync() => GetAsync<QuickbooksConnectionStatus>(StatusUrl);

    public async Task<QuickbooksConnectionStatus> DisconnectAsync()
    {
        // Posts with no body, and the reply is read back as the new connection status.
        var response = await PostAsync(DisconnectUrl);
        return await response.ConvertContent<QuickbooksConnectionStatus>();
    }

    public async Task<QuickbooksSyncInvoicesResult> SyncInvoicesAsync(QuickbooksSyncInvoicesRequest request)
    {
        // The request object is serialized as the JSON body, and the reply is converted to the
        // sync result type.
        var response = await PostAsJsonAsync(SyncUrl, request);
        return await response.ConvertContent<QuickbooksSyncInvoicesResult>();
    }

    public async Task<QuickbooksConnectionStatus> CompleteAuthAsync(QuickbooksCompleteAuthRequest request)
    {
        var response = await PostAsJsonAsync(CompleteAuthUrl, request);
        return await response.ConvertContent<QuickbooksConnectionStatus>();
    }

    public async Task<QuickbooksConnectionStatus> SeedTokensAsync(QuickbooksSeedTokensRequest request)
    {
        var response = await PostAsJsonAsync(SeedTokensUrl, request);
        return await response.ConvertContent<QuickbooksConnectionStatus>();
    }

    public static void OpenAuthorizeUrl(string authorizeUrl)
    {
        // UseShellExecute hands the URL to the operating system's default handler, usually a
        // browser. Without it, Process.Start would try to run the string as an executable file.
        Process.Start(new ProcessStartInfo(authorizeUrl)
        {
            UseShellExecute = true
        });
    }
}

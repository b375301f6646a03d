/*
 * Fetches autocomplete suggestions for streets, customers, vendors and users from the named "api"
 * HTTP client. Each public method chooses a server endpoint and passes it to one of three typed
 * helpers, and all three helpers follow the same pattern. They skip input shorter than two
 * characters, build the query with SearchUrl, and read a JSON list. Null results, cancellation and
 * failures all become an empty sequence. Failures other than cancellation are also reported to the
 * error service, so callers get no exception from these lookups.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Cards.Documents;
using Calteto.Services;

namespace Cards.Services.Local;

public sealed class AutoCompleteService
{
    private readonly HttpClient _httpClient;
    private readonly IErrorService _errorService;
    /// <summary>
    /// With no naming policy and case-sensitive matching, a JSON key binds only to a property whose
    /// name matches it exactly, including case.
    /// </summary>
    private readonly JsonSerializerOptions ops;

    public AutoCompleteService(IHttpClientFactory httpClientFactory, IErrorService errorService)
    {
        _httpClient = httpClientFactory.CreateClient("api");
        _errorService = errorService;
        ops = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = false
        };
    }

    public async Task<IEnumerable<address>> GetAddresses(string value, CancellationToken token)
    {
        return await GetAddress("StreetAutoComplete", value, token);
    }

    public Task<IEnumerable<businessRecord>> GetCustomers(string value, CancellationToken token)
    {
        return GetBusiness("autocompletecustomer", value, token);
    }

    public Task<IEnumerable<UserLink>> GetUsers(string value, CancellationToken token)
    {
        return GetUser("autocompleteuser", value, token);
    }

    public Task<IEnumerable<businessRecord>> GetVendors(string value, CancellationToken token)
    {
        return GetBusiness("autocompletevendor", value, token);
    }

    async Task<IEnumerable<businessRecord>> GetBusiness(string url, string value, CancellationToken token)
    {

        // Null, blank and one-character input return no suggestions without sending a request; "a"
        // returns empty, while " ab" (length 3) is sent as typed.
        if (string.IsNullOrWhiteSpace(value) || value.Length < 2)
        {
            return [];
        }

        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<businessRecord>>(SearchUrl(url, value), ops, token);
            return result ?? [];
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns an empty result and, unlike other exceptions, is not reported
            // to the error service.
            return [];
        }
        catch (Exception ex)
        {
            await _errorService.SendAsync(ex);
            return [];
        }
    }

    async Task<IEnumerable<UserLink>> GetUser(string url, string value, CancellationToken token)
    {

        if (string.IsNullOrWhiteSpace(value) || value.Length < 2)
        {
            return [];
        }

        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<UserLink>>(SearchUrl(url, value), ops, token);
            return result ?? [];
        }
        catch (OperationCanceledException)
        {
            return [];
        }
        catch (Exception ex)
        {
            await _errorService.SendAsync(ex);
            return [];
        }
    }

    async Task<IEnumerable<address>> GetAddress(string url, string value, CancellationToken token)
    {

        if (string.IsNullOrWhiteSpace(value) || value.Length < 2)
        {
            return [];
        }

        try
        {
            var result = await _httpClient.GetFromJsonAsync<List<address>>(SearchUrl(url, value), ops, token);
            return result ?? [];
        }
        catch (OperationCanceledException)
        {
            return [];
        }
        catch (Exception ex)
        {
            await _errorService.SendAsync(ex);
            return [];
        }
    }


    string SearchUrl(string path, string value)
    {
        // The search text is percent-escaped so spaces, & and ? stay inside the parameter: "Main
        // St" gives "StreetAutoComplete?search=Main%20St".
        var relative = path + "?search=" + Uri.EscapeDataString(value);
        if (_httpClient.BaseAddress is null)
        {
            return relative;
        }
        // With a base address, the relative path is resolved against it into an absolute URL;
        // without one, the relative string goes to the client unchanged.
        return new Uri(_httpClient.BaseAddress, relative).ToString();
    }
}

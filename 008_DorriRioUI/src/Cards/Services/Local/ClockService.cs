/*
 * Wraps the named "api" HTTP client's clock endpoints for listing active employees, saving a clock
 * operation and fetching an employee's latest operation. Each call reports any exception to the
 * error service and returns an empty list, false or null instead of throwing.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Cards.Documents;
using Calteto.Repository;
using Calteto.Services;

namespace Cards.Services.Local;

public sealed class ClockService : IClockService
{
    private readonly HttpClient _httpClient;
    private readonly IErrorService _errorService;
    private readonly JsonSerializerOptions ops;

    public ClockService(IHttpClientFactory httpClientFactory, IErrorService errorService)
    {
        _httpClient = httpClientFactory.CreateClient("api");
        _errorService = errorService;
        ops = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = false
        };
    }

    public async Task<IEnumerable<ClockEmployee>> GetActiveEmployees()
    {
        try
        {
            var employees = await _httpClient.GetFromJsonAsync<List<ClockEmployee>>("GetClockEmployees", ops);
            return employees ?? [];
        }
        catch (Exception ex)
        {
            await _errorService.SendAsync(ex);
            return [];
        }
    }

    public async Task<bool> PostClockOperation(ClockOperation operation)
    {
        try
        {
            var response = await _httpClient.PostAsJsonAsync("SaveClockOperation", operation, ops);
            // A non-success status returns false without being reported; only exceptions reach the
            // error service.
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            await _errorService.SendAsync(ex);
            return false;
        }
    }

    public async Task<ClockOperation?> GetLastOperation(string employeeId)
    {
        try
        {
            // The employee id is appended to the path as is, e.g. "GetLastClockOperation/42"; any
            // failure yields null.
            return await _httpClient.GetFromJsonAsync<ClockOperation>("GetLastClockOperation/" + employeeId, ops);
        }
        catch (Exception ex)
        {
            await _errorService.SendAsync(ex);
            return null;
        }
    }
}

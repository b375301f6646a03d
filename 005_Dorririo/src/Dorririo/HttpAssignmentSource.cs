using System.Net.Http;
using System.Text;
using System.Text.Json;
using Cards.Documents;
using Cards.Graph;
using Cards.Services;
using Microsoft.Identity.Client;
using Calteto.Repository;
using Calteto.Services;

namespace DorriRio;

/// <summary>
/// The authenticated source of assignment state for the watch: the open tasks that
/// name this user and the bids where this user is the estimator. Authentication is
/// silent; any failure yields no snapshot rather than an error.
/// </summary>
internal sealed class HttpAssignmentSource : IAssignmentSource
{
    /// <summary>A fixed client timeout, so a load never waits long on a hung host.</summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>
    /// A silent probe has nowhere to report, so errors are dropped.
    /// </summary>
    private sealed class SilentErrorService : IErrorService
    {
        public static readonly SilentErrorService Instance = new();

        public Task SendAsync(Exception ex) => Task.CompletedTask;
        public Task SendAsync(string error) => Task.CompletedTask;
        public Task SendAsync(IEnumerable<string> errors) => Task.CompletedTask;
    }

    public async Task<AssignmentSnapshot?> LoadAsync(CancellationToken cancellationToken)
    {
        AuthenticationResult? auth;
        try
        {
            // Only MsalException is caught here, so a missing silent token ends the load with
            // null.
            auth = await new AzureAD_SignInService(SilentErrorService.Instance)
                .TryAcquireTokenSilentAsync();
        }
        catch (MsalException)
        {
            return null;                 // no token available silently
        }

        // A result without a usable access token counts the same as no sign-in.
        if (auth is null || string.IsNullOrWhiteSpace(auth.AccessToken))
            return null;

        var currentUser = await GetJsonAsync<user>(BaseHttpService2.BaseURL + "GetUser", auth, cancellationToken);
        // The user id scopes the task query and the estimator match on bids, so nothing can be
        // loaded without it.
        if (currentUser is null || string.IsNullOrWhiteSpace(currentUser.Id))
            return null;

        var taskQuery = AssignmentWatch.OpenTasksFor(currentUser.Id);
        var taskItems = await PostDocumentsAsync<TaskItem>(
            BaseHttpService2.BaseURL + "TypeQueryItems", taskQuery, auth, cancellationToken);
        // Null means the task query failed, which is kept distinct from an empty list meaning no
        // open tasks.
        var tasks = taskItems is null
            ? null
            : MapMany(taskItems, task => MapTask(task, currentUser.Id));

        // The bid query is keyed by display name, so without one bids stay null (not loaded)
        // rather than empty.
        IReadOnlyList<AssignmentNotice>? bids = null;
        if (!string.IsNullOrWhiteSpace(currentUser.DisplayName))
        {
            var bidQuery = AssignmentWatch.BidsForEstimator(currentUser.DisplayName);
            var bidItems = await PostDocumentsAsync<bid>(
                BaseHttpService2.BaseURL + "FindBids", bidQuery, auth, cancellationToken);
            if (bidItems is not null)
                bids = MapMany(bidItems, bid => MapBid(bid, currentUser.Id, currentUser.DisplayName!));
        }

        // A snapshot is built when at least one query answered, even if both lists are empty; only
        // two failures give null.
        if (tasks is null && bids is null)
            return null;

        return new AssignmentSnapshot(currentUser.Id, tasks, bids);
    }

    /// <summary>
    /// Maps what the query returned, <em>skipping</em> anything that will not map
    /// rather than failing the whole load.
    /// </summary>
    private static List<AssignmentNotice> MapMany<T>(
        IEnumerable<T> documents, Func<T, AssignmentNotice?> map)
    {
        var notices = new List<AssignmentNotice>();
        foreach (var document in documents)
        {
            try
            {
                var notice = map(document);
                if (notice is not null)
                    notices.Add(notice);
            }
            catch (Exception)
            {
                // One unfamiliar shape cannot starve the rest.
            }
        }
        return notices;
    }

    private static AssignmentNotice? MapTask(TaskItem task, string userId)
        => AssignmentWatch.ForTask(task, userId);

    private static AssignmentNotice? MapBid(bid item, string userId, string displayName)
    {
        // A bid without an id cannot be identified, so it yields no notice.
        if (string.IsNullOrWhiteSpace(item.Id)) return null;

        // Keep only those where this user is the estimator.
        if (!AssignmentWatch.IsBidForUser(item.estimator?.Id, item.estimator?.DisplayName,
                userId, displayName))
            return null;

        return AssignmentWatch.Bid(item.Id, item.number, item.name, item.customer?.Name);
    }

    private static async Task<T?> GetJsonAsync<T>(string url, AuthenticationResult auth,
        CancellationToken cancellationToken) where T : class
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        request.Headers.TryAddWithoutValidation("Authorization", auth.CreateAuthorizationHeader());

        using HttpResponseMessage response = await Http.SendAsync(request, cancellationToken);
        // Any non-success status becomes null, so the caller treats it as no answer.
        if (!response.IsSuccessStatusCode) return null;

        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        if (string.IsNullOrWhiteSpace(body)) return null;

        using var document = JsonDocument.Parse(body);
        return GenericsService.Deserialize<T>(document);
    }

    private static async Task<IReadOnlyList<T>?> PostDocumentsAsync<T>(string url, object body,
        AuthenticationResult auth, CancellationToken cancellationToken) where T : class
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, url);
        request.Headers.TryAddWithoutValidation("Authorization", auth.CreateAuthorizationHeader());
        request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

        using HttpResponseMessage response = await Http.SendAsync(request, cancellationToken);
        if (!response.IsSuccessStatusCode) return null;

        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        // An empty body means the query answered with nothing, which is why it returns an empty
        // list rather than null.
        if (string.IsNullOrWhiteSpace(text)) return [];

        using var document = JsonDocument.Parse(text);
        // A root that is not an array is an unexpected shape and is treated as a failed query.
        if (document.RootElement.ValueKind != JsonValueKind.Array) return null;

        // Accept only what the query asked for: skip anything whose docType is
        // not the requested type.
        var expected = typeof(T).Name;
        var items = new List<T>();
        foreach (var element in document.RootElement.EnumerateArray())
        {
            var discriminator = Discriminator(element);
            // The match is ordinal and case-sensitive against the CLR type name, for example
            // "TaskItem" or "bid".
            if (discriminator is not null
                && !string.Equals(discriminator, expected, StringComparison.Ordinal))
                continue;

            // Each element is re-parsed into its own document because the deserializer takes a
            // JsonDocument; that document is disposed on each iteration.
            using var item = JsonDocument.Parse(element.GetRawText());
            var parsed = GenericsService.Deserialize<T>(item);
            // Elements that deserialize to null are dropped without failing the list.
            if (parsed is not null) items.Add(parsed);
        }
        return items;
    }

    /// <summary>
    /// Cards' <c>docType</c> discriminator. Elements without one are allowed
    /// through to the target type's own guard.
    /// </summary>
    private static string? Discriminator(JsonElement element)
    {
        if (element.TryGetProperty("docType", out var property)
            && property.ValueKind == JsonValueKind.String)
        {
            var value = property.GetString();
            // An empty docType is treated as absent, so the element is let through.
            if (!string.IsNullOrEmpty(value)) return value;
        }
        return null;
    }
}

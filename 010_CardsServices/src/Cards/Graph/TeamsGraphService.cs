/*
 * Client for Teams operations that run through a backend Function App: listing teams and channels,
 * finding the team and channel for a job number, creating channels, posting messages, and ensuring
 * or reading job folder trees in a channel's files. Each URL is the shared teams prefix plus a
 * team id and a sub-path, sent through the base class's GET and POST helpers. Job lookups chain
 * together: the job number gives a year, the year picks a team from the team list, and the channel
 * is then matched inside that team. Most failures come back as an empty list, a null or a result
 * carrying a message, but SendMessage throws.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Cards.Documents;
using Cards.Documents.Authorization;
using Cards.Graph.Models;
using Cards.Services;
using Calteto.Services;
using Calteto.Repository;
using Calteto.Tools;


namespace Cards.Graph;

public class TeamsGraphService : BaseHttpService2, ITeamsChannelOperations
{
    /// <summary>
    /// The endpoint fields share one teams prefix; each method appends the team id and its own
    /// sub-path, so ListChannels requests &lt;prefix&gt;/&lt;teamId&gt;/Channels.
    /// </summary>
    private readonly string ListTeamsUrl = $"{BaseURL}Graph/Teams";
    private readonly string GetTeamUrl = $"{BaseURL}Graph/Teams";
    private readonly string ListChannelsUrl = $"{BaseURL}Graph/Teams";
    private readonly string CreateChannelUrl = $"{BaseURL}Graph/Teams";
    private readonly string LookupJobChannelUrl = $"{BaseURL}Graph/Teams/LookupJob";
    private readonly string SendMessageUrl = $"{BaseURL}Graph/Teams";
    private readonly string EnsureFoldersUrl = $"{BaseURL}Graph/Teams";

    private readonly ITokenProviderFactory _tokenFactory;
    private readonly IScopeProvider? _scopeProvider;

    public TeamsGraphService(IErrorService errorService, ITokenProviderFactory factory,
        ILocator loc, IScopeProvider? scopeProvider = null) : base(factory, loc,true)
    {
        _tokenFactory = factory;
        _scopeProvider = scopeProvider;
    }

    /// <summary>
    /// Gets an authenticator for the provider's team scopes and authenticates a probe request to
    /// the Graph /me address. The request is only prepared and never sent, so the effect is getting
    /// a token for those scopes. Nothing happens when no scope provider was supplied.
    /// </summary>
    private async Task EnsureTeamGraphScopesConsentedAsync()
    {
        if (_scopeProvider == null) return;
        var auth = _tokenFactory.GetAuthenticator(_scopeProvider.Team_Scopes);
        var probe = new HttpRequestMessage(HttpMethod.Get, "https://graph.microsoft.com/v1.0/me");
        await auth.AuthenticateRequestAsync(probe);
    }

    public string StripSpecialCharacters(string input) => TeamsChannelLogic.StripSpecialCharacters(input);
    public bool ContainsSpecialCharacters(string input) => TeamsChannelLogic.ContainsSpecialCharacters(input);
    public string SpecialCharactersContained(string input) => TeamsChannelLogic.SpecialCharactersContained(input);

    /// <summary>
    /// The year comes from the channel's display name, so a channel without a name is not a valid
    /// input.
    /// </summary>
    public async Task<Team?> GetTeam(Channel c)
    {
        int year = GetYear(c.DisplayName!);
        return await GetJobTeam(year);
    }

    /// <summary>
    /// Lists every team on each call and lets the shared channel logic choose the team for the
    /// year. If listing fails the list is empty, so no team is found.
    /// </summary>
    public async Task<Team?> GetJobTeam(int year)
    {
        return TeamsChannelLogic.FindJobTeam(await ListTeams(), year);
    }

    public async Task<Team?> FindJobTeamAsync(int year) => await GetJobTeam(year);

    public async Task<IReadOnlyList<Team>> ListTeamsAsync() => (await ListTeams()).ToList();

    public async Task<IReadOnlyList<Channel>> ListChannelsAsync(string teamId) =>
        (await ListChannels(teamId)).ToList();

    public Task<(bool Succeeded, string[] CreatedFolders, string[] AlreadyExistedFolders, string? Warning)> EnsureStandardJobFoldersAsync(
        string teamId,
        string channelId,
        IEnumerable<JobFolderNode> folders) =>
        EnsureStandardJobFolders(teamId, channelId, folders);
    
    /// <summary>
    /// Posts the text as a body property. Unlike the other calls, a non-success status throws
    /// HttpRequestException instead of returning a fallback value.
    /// </summary>
    public async Task SendMessage(string teamId, string channelId, string body)
    {
        string url = $"{SendMessageUrl}/{teamId}/Channels/{channelId}/Messages";

        var res = await PostAsJsonAsync(url, new { body = body });
        res.EnsureSuccessStatusCode();
    }
    private async Task SendMessageAsync(string teamId, string channelId, string bodyStr)
    {
        await SendMessage(teamId, channelId, bodyStr);
    }

    /// <summary>
    /// Authenticates the team scopes before the request. An HTTP failure is reported through the
    /// locator with its status and body, or the reason phrase when the body is blank, and gives an
    /// empty list. Unreadable JSON also gives an empty list but is not reported. Callers therefore
    /// cannot tell a failure from having no teams.
    /// </summary>
    public async Task<IEnumerable<Team>> ListTeams()
    {
        await EnsureTeamGraphScopesConsentedAsync();
        var res = await GetAsync(ListTeamsUrl);
        if (!res.IsSuccessStatusCode)
        {
            var content = await SafeReadContentAsync(res);
            var msg = string.IsNullOrWhiteSpace(content) ? res.ReasonPhrase : content.Trim();
            var detail = new InvalidOperationException(
                $"Graph_ListTeams failed ({(int)res.StatusCode} {res.StatusCode}). {msg}");
            await Locator.SendErrorAsync(detail);
            return [];
        }

        string json = await res.Content.ReadAsStringAsync();

        try
        {
            var teams = JsonSerializer.Deserialize<List<Team>>(json, JsonOptions);
            return teams ?? Enumerable.Empty<Team>();
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Returns null both for a non-success status and for a body that does not parse as a team.
    /// </summary>
    public async Task<Team?> GetTeam(string teamId)
    {
        string requestUrl = GetTeamUrl + "/" + teamId;
        var res = await GetAsync(requestUrl);

        if (!res.IsSuccessStatusCode)
        {
            return null;
        }

        string content = await res.Content.ReadAsStringAsync();

        try
        {
            return JsonSerializer.Deserialize<Team?>(content, JsonOptions);
        }
        catch
        {
            return null;
        }
    }

    public async Task<(bool success, Channel? channel)> CreateChannel(string teamId, string channelName, string description)
    {
        var result = await CreateChannelAsync(teamId, channelName, description);
        return (result.Succeeded, result.Channel);
    }

    /// <summary>
    /// Creates a channel via the Function App. Failures come back as a result with a readable message.
    /// </summary>
    public async Task<TeamsChannelMutationResult> CreateChannelAsync(string teamId, string channelName, string? description)
    {
        string requestUrl = CreateChannelUrl + "/" + teamId + "/Channels";

        var payload = new
        {
            channelName = channelName,
            description = description ?? string.Empty
        };

        var res = await PostAsJsonAsync(requestUrl, payload);
        var content = await SafeReadContentAsync(res);
        // The body is parsed whatever the status, so an error field from the Function App can be
        // shown on any response.
        var parsed = TryParseCreateResponse(content);

        if (res.IsSuccessStatusCode)
        {
            var ch = parsed?.Channel;
            if (ch != null && !string.IsNullOrWhiteSpace(ch.Id))
                return TeamsChannelMutationResult.Ok(ch);
        }

        // Reached on failure, or on success without a usable channel id. An explicit error message
        // from the body wins over any text based on the status.
        if (!string.IsNullOrWhiteSpace(parsed?.Error))
            return TeamsChannelMutationResult.Failed(parsed.Error);

        if (!res.IsSuccessStatusCode)
        {
            // A short plain-text body is shown as it is; a body over 500 characters or one
            // starting with a JSON object falls back to the status code. For example, a 403 with
            // body "Forbidden" gives "Forbidden", while a 403 whose body is a JSON object with no
            // error field gives "Failed to create Teams channel (403)."
            if (!string.IsNullOrWhiteSpace(content) &&
                content.Length < 500 &&
                !content.TrimStart().StartsWith("{"))
            {
                return TeamsChannelMutationResult.Failed(content.Trim());
            }

            return TeamsChannelMutationResult.Failed(
                $"Failed to create Teams channel ({(int)res.StatusCode}).");
        }

        // Only reached when the status succeeded but the body gave neither a channel with a
        // non-blank id nor an error.
        return TeamsChannelMutationResult.Failed(
            "Function App created a channel but did not return a channel id.");
    }

    /// <summary>
    /// Null for a blank body and for one that fails to deserialize, so the caller treats both as a
    /// response with no error and no channel.
    /// </summary>
    private static CreateChannelResponse? TryParseCreateResponse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            return JsonSerializer.Deserialize<CreateChannelResponse>(json, JsonOptions);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A failed read becomes an empty string, so the error handling falls back to messages based on
    /// the status code instead of throwing.
    /// </summary>
    private static async Task<string> SafeReadContentAsync(HttpResponseMessage res)
    {
        try
        {
            return await res.Content.ReadAsStringAsync();
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns true whether or not a channel was found or opened.
    /// </summary>
    public async Task<bool> OpenChannel(string teamid, string channelId)
    {
        Channel? c = await GetChannel(teamid, channelId);
        OpenChannel(c);
        return true;
    }

    public async Task<string?> GetChannelWebUrlAsync(string teamId, string channelId)
    {
        Channel? c = await GetChannel(teamId, channelId);
        return c?.WebUrl;
    }

    /// <summary>
    /// Fetches the whole channel list and matches the id exactly. Returns null when the id is
    /// absent or the listing failed.
    /// </summary>
    private async Task<Channel?> GetChannel(string teamId, string channelId)
    {
        IEnumerable<Channel> channels = await ListChannels(teamId);
        return channels.FirstOrDefault(c => c.Id == channelId);
    }

    /// <summary>
    /// Does nothing when the channel or its web URL is missing. Uses the browser service from the
    /// locator when one is available, otherwise creates a desktop browser service.
    /// </summary>
    public void OpenChannel(Channel? c)
    {
        if (c?.WebUrl is { } url && url.NotEmpty())
        {
            (Locator?.Current.Resolve<IBrowserService>() ?? new DesktopBrowserService()).OpenUrl(url);
        }
    }

    /// <summary>
    /// Finds the first channel, in list order, whose display name contains the job number as a
    /// case-sensitive substring. Returns null when no team exists for that year or no channel
    /// matches.
    /// </summary>
    public async Task<Channel?> LookupChannel(string jobnumber)
    {
        int year = GetYear(jobnumber);

        Team? team = await GetJobTeam(year);

        if (team != null)
        {
            var channels = await ListChannels(team.Id);
            Channel? c = channels.FirstOrDefault(c => c.DisplayName.Contains(jobnumber));                
            return c;
        }

        return null;
    }

    public int GetYear(string jobno)
    {
        return TeamsChannelLogic.GetYearFromJobNumber(jobno);
    }

    /// <summary>
    /// Empty on a non-success status or an unparsable body, so GetChannel and LookupChannel then
    /// find nothing.
    /// </summary>
    public async Task<IEnumerable<Channel>> ListChannels(string teamId)
    {
        string requestUrl = ListChannelsUrl + "/" + teamId + "/Channels";

        var res = await GetAsync(requestUrl);

        if (!res.IsSuccessStatusCode)
        {
            return [];
        }

        string content = await res.Content.ReadAsStringAsync();

        try
        {
            return JsonSerializer.Deserialize<List<Channel>>(content, JsonOptions) ?? Enumerable.Empty<Channel>();
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// Asks the Function App to ensure the given job folders exist in the channel's files folder.
    /// </summary>
    public async Task<(bool Success, string[] CreatedFolders, string[] Existing, string? Message)> EnsureStandardJobFolders(
        string teamId,
        string channelId,
        IEnumerable<JobFolderNode> folders)
    {
        // Both guards return a failure with a message for the user before any request is made.
        if (string.IsNullOrWhiteSpace(channelId))
            return (false, Array.Empty<string>(), Array.Empty<string>(),
                "A channel id is required. Job folders are not created at the library root.");

        if (!JobFolderTree.HasNamedFolder(folders))
            return (false, Array.Empty<string>(), Array.Empty<string>(),
                "No job folders are saved in settings.");

        string requestUrl = $"{EnsureFoldersUrl}/{teamId}/Drive/EnsureFolders";
        var payload = new
        {
            channelId,
            folders = JobFolderDto.From(folders)
        };

        try
        {
            var res = await PostAsJsonAsync(requestUrl, payload);
            // A non-success status gives a generic message and is not reported. Only exceptions,
            // such as network errors or malformed JSON, are sent to the locator.
            if (!res.IsSuccessStatusCode)
                return (false, Array.Empty<string>(), Array.Empty<string>(), "The job folders could not be created.");

            string json = await res.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            string[] created = ReadNames(root, "created");
            string[] existing = ReadNames(root, "alreadyExisted");
            // Success needs a literal JSON true. A missing, false or string value counts as
            // failure, even when folders are listed as created.
            bool success = root.TryGetProperty("success", out var successEl) && successEl.ValueKind == JsonValueKind.True;
            string? warning = root.TryGetProperty("warning", out var warnEl) && warnEl.ValueKind == JsonValueKind.String
                ? warnEl.GetString()
                : null;
            return (success, created, existing, warning);
        }
        catch (Exception ex)
        {
            await Locator.SendErrorAsync(ex);
            return (false, Array.Empty<string>(), Array.Empty<string>(), "The job folders could not be created.");
        }
    }

    /// <summary>
    /// There are three outcomes. Nodes with a null error mean the template was found. (null, null)
    /// means the response says it was not found or has no folders list. (null, message) means the
    /// request or parsing failed.
    /// </summary>
    public async Task<(IReadOnlyList<JobFolderNode>? Nodes, string? Error)> ReadJobFolderTemplate(
        string teamId,
        int year)
    {
        string url = $"{EnsureFoldersUrl}/{teamId}/Drive/TemplateFolder/{year}";
        var res = await GetAsync(url);
        if (!res.IsSuccessStatusCode)
            return (null, "The template folder could not be read.");

        try
        {
            string json = await res.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            if (!root.TryGetProperty("found", out var foundEl) || foundEl.ValueKind != JsonValueKind.True)
                return (null, null);
            if (!root.TryGetProperty("folders", out var foldersEl))
                return (null, null);
            var dtos = JsonSerializer.Deserialize<List<JobFolderDto>>(foldersEl.GetRawText(), JsonOptions);
            return (JobFolderDto.ToNodes(dtos), null);
        }
        catch (Exception ex)
        {
            await Locator.SendErrorAsync(ex);
            return (null, "The template folder could not be read.");
        }
    }

    /// <summary>
    /// Returns the string entries of an array property and drops null and empty ones, so
    /// ["Drawings", null, ""] gives ["Drawings"]. A missing or non-array property gives an empty
    /// array. A non-string entry throws, and the caller catches it.
    /// </summary>
    private static string[] ReadNames(JsonElement root, string property)
    {
        if (!root.TryGetProperty(property, out var prop) || prop.ValueKind != JsonValueKind.Array)
            return Array.Empty<string>();

        return prop.EnumerateArray()
            .Select(e => e.GetString() ?? "")
            .Where(s => !string.IsNullOrEmpty(s))
            .ToArray();
    }

    /// <summary>
    /// Case-insensitive matching lets a response bind whatever the casing of its property names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };
}

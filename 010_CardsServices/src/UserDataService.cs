/*
 * Client for user-related HTTP endpoints, where each lookup is a GET against a URL built from
 * BaseURL and recent history is cached in memory. RecentHistory serves the cached copy for five
 * minutes. After a load that returns nothing, it holds off reloading an empty history for a
 * backoff window, and it skips the request once ApiUnauthorizedGate blocks the URL. A save that
 * answers OK replaces the cache with the server's returned copy.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using Calteto.Documents;

namespace Cards.Services;

public class UserDataService(ITokenProviderFactory auth, ILocator loc) : BaseHttpService2(auth, loc, true), IUserService, IHaveLocator
{
    private readonly string GetUserRecentHistoryURL = $"{BaseURL}GetUserRecentHistory";
    private readonly string SaveUserRecentHistoryURL = $"{BaseURL}SaveUserRecentHistory";
    private readonly string GetUsersConnection = $"{BaseURL}GetUsers";
    private readonly string GetActiveUsersConnection = $"{BaseURL}GetActiveUsers";
    private readonly string GetUserConnection = $"{BaseURL}GetUser";
    private readonly string GetAllUsersConnection = $"{BaseURL}GetAllUsers";
    private readonly string GetCompanyUrl = $"{BaseURL}GetCompany";
    UserRecentHistory _recentHistory;
    DateTime _recentHistoryDate;
    DateTime _recentHistoryRetryNotBefore = DateTime.MinValue;

    public async Task<IEnumerable<UserLink>> Links()
    {
        return await GetAsync<IEnumerable<UserLink>>(GetUsersConnection);
    }

    public async Task<IEnumerable<UserLink>> ActiveLinks()
    {
        return await GetAsync<IEnumerable<UserLink>>(GetActiveUsersConnection);
    }

    public async Task<IEnumerable<user>> Users()
    {
        return await GetAsync<IEnumerable<user>>(GetAllUsersConnection);
    }

    public async Task<user> Me()
    {
        return await GetAsync<user>(GetUserConnection);
    }

    /// <summary>
    /// Report the unauthorized gate's block state and remaining wait for the GetUser URL that Me
    /// calls.
    /// </summary>
    public bool IsMeBlocked => ApiUnauthorizedGate.IsBlocked(GetUserConnection);
    public TimeSpan MeRetryAfter => ApiUnauthorizedGate.Remaining(GetUserConnection);

    public bool IsRecentHistoryBlocked => ApiUnauthorizedGate.IsBlocked(GetUserRecentHistoryURL);
    public TimeSpan RecentHistoryRetryAfter => ApiUnauthorizedGate.Remaining(GetUserRecentHistoryURL);

    public async Task<UserRecentHistory> RecentHistory ()
    {
        // Example: history loaded at 10:00 is returned as is for a call at 10:04, while a call at
        // 10:06 falls through to the checks below.
        if (_recentHistory != null && DateTime.Now - _recentHistoryDate <= TimeSpan.FromMinutes(5) )
            return _recentHistory;

        // A history we already have is still usable; there is nothing to back off from. Only an
        // empty history triggers the load below, so only that is held off in the backoff window.
        if (_recentHistory == null && DateTime.UtcNow < _recentHistoryRetryNotBefore)
            return null;

        // Once this URL is blocked as unauthorized, do not attempt the GET again.
        if (ApiUnauthorizedGate.IsBlocked(GetUserRecentHistoryURL))
            return _recentHistory;
        // This replaces a stale cached history too, so a load that returns null leaves the cache
        // empty.
        _recentHistory = await LoadRecentHistory();
        // A null result starts a backoff of DefaultBackoff from now in UTC. A non-null result
        // clears it.
        if (_recentHistory == null)
            _recentHistoryRetryNotBefore = DateTime.UtcNow.Add(ApiUnauthorizedGate.DefaultBackoff);
        else
            _recentHistoryRetryNotBefore = DateTime.MinValue;
        return _recentHistory;
    }

    public async Task<UserRecentHistory> LoadRecentHistory ( )
    {
        // The timestamp is taken before the request, so the five-minute window counts from when
        // the load started.
        _recentHistoryDate = DateTime.Now;
        return await GetAsync<UserRecentHistory>(GetUserRecentHistoryURL);
    }

    public async Task SaveRecentHistory (UserRecentHistory his)
    {
        var response = await URLSaveDocument(his, SaveUserRecentHistoryURL);
        // Any status other than OK leaves the previous cached copy and its timestamp unchanged.
        if (response.Item1 == System.Net.HttpStatusCode.OK )
        {
            _recentHistory = response.Item2;
        }
    }

    public async Task<Company> Company()
    {
        return await GetAsync<Company>(GetCompanyUrl);
    }
}

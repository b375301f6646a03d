/*
 * Wraps the backend's current-user and user-list endpoints and turns their user documents into the
 * Graph user model.
 */
using System.Text.Json;
using Cards.Documents.Authorization;
using Cards.Graph.Models;
using Cards.Services;
using Calteto.Services;
using Calteto.Repository;

namespace Cards.Graph;

/// <summary>
/// Resolves users through the backend's GetUser and GetUsers endpoints.
/// Does not call Microsoft Graph /me or /users.
/// </summary>
public class UserGraphService : BaseHttpService2
{
    private readonly string GetUserUrl = $"{BaseURL}GetUser";
    private readonly string GetUsersUrl = $"{BaseURL}GetUsers";

    public UserGraphService(IErrorService errorService, ITokenProviderFactory fac, IScopeProvider scopes, ILocator loc)
        : base(fac, loc, true)
    {
    }

    /// <summary>
    /// Both Mail and UserPrincipalName take the document's Email value.
    /// </summary>
    private static User ToGraphUser(Cards.Documents.user docUser) => new()
    {
        Id = docUser.Id,
        DisplayName = docUser.DisplayName,
        Mail = docUser.Email,
        UserPrincipalName = docUser.Email
    };

    private static User ToGraphUser(Cards.Documents.UserLink link) => new()
    {
        Id = link.Id,
        DisplayName = link.DisplayName,
        Mail = link.Email,
        UserPrincipalName = link.Email
    };

    /// <summary>
    /// Null when the base GET returns no user; otherwise the document is mapped to the Graph user
    /// shape.
    /// </summary>
    public async Task<User?> GetMe()
    {
        var user = await GetAsync<Cards.Documents.user>(GetUserUrl);
        return user == null ? null : ToGraphUser(user);
    }

    public async Task<string?> GetMyId()
    {
        var user = await GetMe();
        return user?.Id;
    }

    /// <summary>
    /// The list is fetched once, but the mapping is deferred, so each enumeration of the result
    /// creates new User objects.
    /// </summary>
    public async Task<IEnumerable<User>> GetUsers()
    {
        var links = await GetManyAsync<Cards.Documents.UserLink>(GetUsersUrl);
        return links.Select(ToGraphUser);
    }
}

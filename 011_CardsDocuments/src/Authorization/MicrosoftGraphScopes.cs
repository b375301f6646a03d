namespace Cards.Documents.Authorization;

/// <summary>
/// Microsoft Graph delegated scopes used by the client.
/// </summary>
public static class MicrosoftGraphScopes {
    /// <summary>
    /// Lists the teams the signed-in user has joined.
    /// </summary>
    public const string TeamReadBasicAll = "Team.ReadBasic.All";

    /// <summary>
    /// Creates and manages Microsoft 365 groups.
    /// </summary>
    public const string GroupReadWriteAll = "Group.ReadWrite.All";

    /// <summary>
    /// Creates a team.
    /// </summary>
    public const string TeamCreate = "Team.Create";

    /// <summary>
    /// The delegated scopes needed to create and list teams.
    /// </summary>
    public static readonly string[] TeamDelegatedScopes = [GroupReadWriteAll, TeamReadBasicAll, TeamCreate];

    /// <summary>
    /// The scope that answers which teams the signed-in user has joined.
    /// </summary>
    public static readonly string[] JoinedTeams = [TeamReadBasicAll];

    /// <summary>
    /// A bare Graph permission is not mapped to a resource, so it is prefixed with the Graph resource.
    /// A scope that already carries an https resource is returned trimmed; an empty one is returned as it came.
    /// </summary>
    public static string? ToGraphResourceScope(string? scope) {
        // A null or whitespace scope is passed through unchanged, so the array can contain it
        // despite the null-forgiving operator.
        if (string.IsNullOrWhiteSpace(scope)) return scope;
        var trimmed = scope.Trim();
        return trimmed.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? trimmed : "https://graph.microsoft.com/" + trimmed;
    }
    public static string[] ToGraphResourceScopes(IEnumerable<string?> scopes) =>
        scopes.Select(ToGraphResourceScope).ToArray()!;
}

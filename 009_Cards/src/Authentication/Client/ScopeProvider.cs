/*
 * Exposes fixed Microsoft Graph permission scope sets for mail and user directory reads, and
 * forwards the API and team sets to the static lists on AzureAD_SignInService.
 */
using Cards.Documents.Authorization;
using Cards.Graph;

namespace Cards.Authentication.Client;

public class ScopeProvider : IScopeProvider
{
    private static string GraphScope1 = "user.read";
    private static string GraphScope2 = "Mail.Send";
    private static string GraphScope3 = "Mail.Read";
    private static string UserGraphScope1 = "Directory.Read.All";
    private static string UserGraphScope2 = "User.Read.All";
    private static string TeamGraphScope1 = "Group.ReadWrite.All";

    public string[] AD_Scopes => AzureAD_SignInService.AD_Scopes;
    /// <summary>
    /// Each read builds a new array, so a caller may change the result without affecting later
    /// reads.
    /// </summary>
    public string[] Mail_Scopes => [GraphScope1, GraphScope2, GraphScope3];
    public string[] User_Scopes => [UserGraphScope1, UserGraphScope2];
    public string[] Team_Scopes => AzureAD_SignInService.Team_Scopes;
}

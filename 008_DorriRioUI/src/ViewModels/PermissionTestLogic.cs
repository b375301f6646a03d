using Cards.Documents;
using Calteto.Repository;

namespace Dorririo.ViewModels;

/// <summary>
/// Rules of the administrators' "view as another user" testing: who may use it, how the header
/// names the user, and which user an email picks.
/// </summary>
public static class PermissionTestLogic
{
    /// <summary>Only a signed-in administrator may view the program as someone else.</summary>
    public static bool CanUsePermissionTesting(user? authenticated) =>
        authenticated is not null && userEX.IsAdministrator(authenticated);

    /// <summary>
    /// The signed-in user's name, or while an override is active the viewed user's name with the
    /// signed-in user after it.
    /// </summary>
    public static string FormatUserName(user? authenticated, user? current, bool hasOverride) =>
        hasOverride && current is not null
            ? $"{current.DisplayName} (viewed by {authenticated?.DisplayName})"
            : authenticated?.DisplayName ?? string.Empty;

    /// <summary>
    /// The user whose email matches, ignoring case and surrounding spaces; the repository's copy of
    /// that user when it holds one. Null when the email is blank or matches nobody.
    /// </summary>
    public static user? FindUserByEmail(IRepository? repository, IEnumerable<user> users, string? email)
    {
        var wanted = email?.Trim();
        if (string.IsNullOrEmpty(wanted)) return null;
        var match = users.FirstOrDefault(u => string.Equals(u?.Email?.Trim(), wanted, StringComparison.OrdinalIgnoreCase));
        if (match is null) return null;
        return repository?.Item<user>(match.Id) ?? match;
    }
}

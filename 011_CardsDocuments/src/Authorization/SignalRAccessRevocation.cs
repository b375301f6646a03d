using Cards.Documents.Authorization;

namespace Cards.Documents.Authorization;

/// <summary>
/// Membership of a SignalR group is decided when the client asks to join, and is never re-evaluated, so a
/// user who will no longer read what the group carries — a change of company, a change of role, or removal
/// — has to be taken out of the group rather than waited out.
/// </summary>
public static class SignalRAccessRevocation {
    /// <summary>
    /// Whether a user's reading access may have changed between two readings: the company, the active flag,
    /// the user type, the identity and the role claims are compared. A wrong <c>true</c> costs one reconnect.
    /// </summary>
    public static bool AccessChanged(user? before, user? after) {
        // With no earlier reading there is nothing to revoke. A user who disappears always counts
        // as changed.
        if (before is null) return false;
        if (after is null) return true;
        if (!string.Equals(Normalized(before.CompanyId), Normalized(after.CompanyId), StringComparison.Ordinal)) return true;
        if (before.IsActive != after.IsActive) return true;
        if (before.UserType != after.UserType) return true;
        if (!string.Equals(Normalized(before.Email), Normalized(after.Email), StringComparison.Ordinal)) return true;
        // The display name matters only when neither reading has an email, because it is the
        // SignalR identity only in that case.
        if (string.IsNullOrWhiteSpace(before.Email) && string.IsNullOrWhiteSpace(after.Email) &&
            !string.Equals(Normalized(before.DisplayName), Normalized(after.DisplayName), StringComparison.Ordinal)) return true;
        return !RoleClaims(before).SequenceEqual(RoleClaims(after), StringComparer.Ordinal);
    }

    /// <summary>
    /// Every identity a user may have been signalling under, before and after the change, because SignalR
    /// matches the name literally.
    /// </summary>
    public static IReadOnlyList<string> IdsToRevoke(user? before, user? after) {
        List<string> ids = [];
        // The before identity is added first. Add skips an identity that is already present, so an
        // unchanged email appears once.
        AddSignalRUserId(ids, before);
        AddSignalRUserId(ids, after);
        return ids;
    }

    /// <summary>The SignalR identities for one user, email first and display name as the fallback.</summary>
    public static IReadOnlyList<string> SignalRUserIds(user? user)
    {
        List<string> ids = [];
        AddSignalRUserId(ids, user);
        return ids;
    }

    /// <summary>Adds the one SignalR identity used for <paramref name="user"/>.</summary>
    private static void AddSignalRUserId(List<string> ids, user? user) {
        if (user is null) return;
        if (!string.IsNullOrWhiteSpace(user.Email)) {
            Add(ids, user.Email);
            return;
        }
        Add(ids, user.DisplayName);
    }

    private static void Add(List<string> ids, string? value) {
        if (string.IsNullOrWhiteSpace(value)) return;
        var trimmed = value.Trim();
        // The duplicate check is ordinal and case-sensitive, so two emails that differ only in
        // case are both kept.
        if (ids.Exists(id => string.Equals(id, trimmed, StringComparison.Ordinal))) return;
        ids.Add(trimmed);
    }

    private static string? Normalized(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>A role claim reduced to its value and level, sorted so that order does not matter.</summary>
    private static IEnumerable<string> RoleClaims(user user) =>
        userEX.GetClaims(user)
            .Where(claim => claim.Name == "Role")
            .Select(claim => claim.Value + "\u001F" + claim.Level)
            .OrderBy(claim => claim, StringComparer.Ordinal);
}

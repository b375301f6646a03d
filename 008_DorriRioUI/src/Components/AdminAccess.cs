using Cards.Documents;

namespace Dorririo.UI.Components;

/// <summary>
/// Administrator gate for deletion: an in-grid delete button is visible and enabled
/// only when the signed-in user is an administrator.
/// </summary>
public static class AdminAccess
{
    /// <summary>
    /// Null-safe: with no signed-in user there is nothing to administer, so the
    /// gate is closed.
    /// </summary>
    public static bool IsAllowed(user? user) =>
        user is not null && userEX.IsAdministrator(user);
}

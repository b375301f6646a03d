using System.Security.Claims;

namespace Cards.Documents.Authorization;

/// <summary>
/// The one place the API asks whether a test-only, sentinel-marked bearer token has a principal.
/// Every check below fails closed for a configuration that is not positively in test mode.
/// </summary>
public static class TestAuthGate
{
    /// <summary>
    /// Whether <paramref name="token"/> is a test bearer under the supplied decision: test mode must be
    /// enabled, the token must be a test token, and its signature must match the configured secret.
    /// </summary>
    public static bool TryAccept(
        string? token,
        TestAuthDecision decision,
        out ClaimsPrincipal? principal)
    {
        principal = null;
        // The enabled check comes first, so outside test mode the token is never parsed or its
        // signature checked.
        if (!TestAuthMode.IsEnabled(decision)) return false;
        if (!TestAuthToken.IsTestToken(token)) return false;
        if (!TestAuthToken.SignatureMatches(token, decision.Secret)) return false;

        // The principal is set only after all three checks pass. On every failure it stays null.
        principal = TestAuthToken.CreatePrincipal();
        return true;
    }
}

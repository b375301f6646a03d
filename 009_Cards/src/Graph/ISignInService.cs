using Microsoft.Identity.Client;

namespace Cards.Graph;

/// <summary>
/// Sign-in contract shared by authenticators and the UI.
/// </summary>
public interface ISignInService
{
    IPublicClientApplication ClientApp { get; }

    /// <summary>
    /// Raised before a new interactive sign-in UI is shown. Nested interactive
    /// acquisitions should only increment/decrement a global counter.
    /// </summary>
    event EventHandler? InteractiveSignInStarted;

    /// <summary>
    /// Raised after the final nested interactive sign-in UI has closed.
    /// </summary>
    event EventHandler? InteractiveSignInCompleted;

    /// <summary>
    /// Logs in the user with default scopes.
    /// </summary>
    /// <returns>AuthenticationResult</returns>
    Task<AuthenticationResult> SignIn();

    /// <summary>
    /// Logs in the user with the specified scopes.
    /// </summary>
    /// <param name="scopes">Scopes to request (Graph and/or custom API scopes).</param>
    /// <returns>AuthenticationResult, or null if sign-in failed or was canceled.</returns>
    Task<AuthenticationResult?> SignIn(IEnumerable<string> scopes);
    /// <summary>
    /// Removes only the first cached account.
    /// </summary>
    Task SignOut();
}

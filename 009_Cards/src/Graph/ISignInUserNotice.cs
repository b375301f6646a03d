namespace Cards.Graph;

/// <summary>
/// Lightweight, non-blocking notice about sign-in (e.g. unable to reach Microsoft).
/// Implemented by the app.
/// </summary>
public interface ISignInUserNotice
{
    void Show(string message);
}

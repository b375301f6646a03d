using System.Threading.Tasks;

namespace Dorririo.UI.Services;

/// <summary>
/// Resolves and opens a notification's document inside Dorririo (shell job/bid
/// page) instead of handing it to the OS for an external app. Same shape as
/// <see cref="INotificationTaskOpener"/>; returns false to fall back to the
/// network <see cref="INotificationOpener"/>.
/// </summary>
public interface INotificationNavigation
{
    /// <summary>
    /// False means not handled here; the caller then falls back to the network opener.
    /// </summary>
    Task<bool> OpenAsync(string documentId);
}

using System.Windows;
using Dorririo.ViewModels.Abstractions;
using Calteto.Repository;

namespace DorriRio;

/// <summary>
/// Routes attachment validation messages through the host's notifier when available,
/// otherwise through a message box.
/// </summary>
internal static class AttachmentNotice
{
    /// <summary>
    /// A null locator, or no registered IUiNotifier, falls back to the message box.
    /// </summary>
    public static void Show(ILocator? locator, string message)
    {
        var notifier = locator?.Current?.GetService(typeof(IUiNotifier)) as IUiNotifier;
        if (notifier != null)
        {
            notifier.Warning(message);
            return;
        }

        MessageBox.Show(message, "Dorririo", MessageBoxButton.OK, MessageBoxImage.Information);
    }
}

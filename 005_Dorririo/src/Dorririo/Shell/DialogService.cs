/*
 * Shows modal confirm and alert message boxes through DXMessageBox, and passes view-model dialogs
 * on to DialogViewModel; Confirm builds on Ask and runs its callback only after a Yes.
 */
using Cards.Services;
using DevExpress.Xpf.Core;
using DorriRio.Services;
using Dorririo.UI;
using System.Windows;
using System.Windows.Controls;
using Calteto.Repository;

namespace DorriRio.Shell;

public class DialogService : IDialogService
{
    public void Confirm(string parameters, Func<Task>? okCallback, ILocator loc)
    {
        // The callback is started only when the user answers Yes and a callback was passed; a No
        // or a null callback does nothing.
        if (Ask(parameters, loc) && okCallback != null)
        {
            okCallback();
        }
    }

    public void Show<T>(T vm, Action<T>? okCallback, bool showCancel, ILocator loc, bool showApply = true) =>
        DialogViewModel.Show(vm, okCallback, showCancel, loc, showApply);

    /// <summary>
    /// Show a yes/no confirm dialog.
    /// </summary>
    public static bool Ask(object? content, ILocator? loc = null, string? header = null)
    {
        string message = content?.ToString() ?? string.Empty;
        // A null, empty or whitespace header falls back to the Confirm caption.
        string caption = string.IsNullOrWhiteSpace(header) ? "Confirm" : header;

        // Center over the main window only when it is loaded
        Window? main = loc?.Current.GetMainWindow();

        // When the main window is loaded it owns the box; otherwise the box is shown without an
        // owner. Only a Yes answer returns true.
        return (main != null && main.IsLoaded
            ? DXMessageBox.Show(main, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question)
            : DXMessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question)) == MessageBoxResult.Yes;
    }

    public static void Alert(object? content, string? header = null)
    {
        string message = content?.ToString() ?? string.Empty;
        // As with Ask, a blank header is replaced, here by the application name.
        string caption = string.IsNullOrWhiteSpace(header) ? "Dorririo" : header;

        // Keep the existing app-name caption so callers don't have to pass one
        DXMessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
    }
}

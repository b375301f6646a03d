/*
 * Shows a sign-in message to the user as an alert dialog. The dialog is queued onto the
 * application's UI dispatcher when one exists, and is shown directly otherwise. Any
 * InvalidOperationException from dispatching or from the dialog is swallowed, so a notice never
 * throws to its caller.
 */
using Cards.Graph;
using System;
using System.Windows;
using System.Windows.Threading;

namespace DorriRio.Shell.Login;

/// <summary>Interactive sign-in notice using the WPF dialog service.</summary>
public sealed class DesktopSignInUserNotice : ISignInUserNotice
{
    public void Show(string message)
    {
        try
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher is null)
            {
                ShowOnUi(message);
                return;
            }

            dispatcher.BeginInvoke(() => ShowOnUi(message));
        }
        catch (InvalidOperationException)
        {
        }
    }

    static void ShowOnUi(string message)
    {
        try
        {
            DialogService.Alert(message, "Dorririo");
        }
        catch (InvalidOperationException)
        {
        }
    }
}

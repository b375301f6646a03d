/*
 * Builds a modal tool window in code that asks whether to retry a failed commit, discard it and
 * close, or stay. The button handlers store the user's choice and close the window. Because
 * ShowDialog blocks, the result comes back as an already completed task, and callers resume only
 * after the user has answered.
 */
using System.Windows;
using System.Windows.Controls;
using Dorririo.UI.Components;
using Window = System.Windows.Window;

namespace DorriRio.Shell;

/// <summary>
/// Asks the user what to do when a focused edit could not be committed before closing.
/// </summary>
public static class FocusedCommitPrompt
{
    /// <summary>The message for a failed commit.</summary>
    public const string FailedMessage =
        "The page did not finish the edit, so it was not saved.";

    /// <summary>
    /// The message for a close refused by a failed commit, offering retry, discard or cancel.
    /// </summary>
    public const string CloseMessage =
        FailedMessage + " Try again, discard the edit and close, or stay here.";
    public static Task<FocusedCommitCloseChoice> AskAsync()
    {
        // Cancel is the starting value, so closing the window from its title bar also yields
        // Cancel.
        FocusedCommitCloseChoice choice = FocusedCommitCloseChoice.Cancel;

        Window window = new()
        {
            Title = "Edit not saved", Width = 480, SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, ResizeMode = ResizeMode.NoResize,
            WindowStyle = WindowStyle.ToolWindow, ShowInTaskbar = false
        };

        // IsDefault lets Enter pick Retry, and IsCancel on the Cancel button lets Escape pick
        // Cancel.
        Button retry = new() { Content = "Retry", MinWidth = 120, Margin = new Thickness(0, 0, 8, 0), IsDefault = true };
        Button discard = new() { Content = "Discard and close", MinWidth = 140, Margin = new Thickness(0, 0, 8, 0) };
        Button cancel = new() { Content = "Cancel", MinWidth = 90, IsCancel = true };

        // Setting DialogResult closes the modal window, which lets ShowDialog return.
        retry.Click += (_, _) => { choice = FocusedCommitCloseChoice.Retry; window.DialogResult = true; };
        discard.Click += (_, _) => { choice = FocusedCommitCloseChoice.DiscardAndClose; window.DialogResult = true; };
        cancel.Click += (_, _) => { choice = FocusedCommitCloseChoice.Cancel; window.DialogResult = false; };

        StackPanel options = new()
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(16, 0, 16, 16)
        };
        options.Children.Add(retry);
        options.Children.Add(discard);
        options.Children.Add(cancel);

        StackPanel panel = new();
        panel.Children.Add(new TextBlock
        {
            Text = CloseMessage, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(16)
        });
        panel.Children.Add(options);

        window.Content = panel;

        // The main window becomes the owner only when it exists and is loaded; otherwise the
        // prompt has no owner.
        if (System.Windows.Application.Current?.MainWindow is { IsLoaded: true } owner)
        {
            window.Owner = owner;
        }

        window.ShowDialog();
        return Task.FromResult(choice);
    }
}

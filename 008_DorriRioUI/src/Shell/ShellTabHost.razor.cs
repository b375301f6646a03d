/*
 * Keeps the shell's tab strip in step with the browser. On start it opens the current URL as a
 * tab. Each later location change that the URL sync service does not filter out opens or refocuses
 * a tab for the new address. Tab service events trigger a re-render, and clicks, drag reordering
 * and closes are passed to the tab service, with a callback that asks about unsaved changes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Shell;

public partial class ShellTabHost : ComponentBase, IDisposable
{
    /// <summary>
    /// Index where the current drag began. It is null when no drag is in progress, so a drop
    /// without a matching start does nothing.
    /// </summary>
    private int? _dragFrom;
    private Task? _locationTask;
    private bool _started;

    [Inject]
    public required ShellTabService Tabs { get; set; }
    [Inject]
    public required NavigationManager Navigation { get; set; }
    [Inject]
    public required IShellUrlSync Urls { get; set; }
    [Inject]
    public required IDialogService Dialogs { get; set; }

    protected override void OnInitialized()
    {
        Tabs.Changed += OnTabsChanged;
        Navigation.LocationChanged += OnLocationChanged;
        // The handlers are attached before this guard, but the initial route is opened at most
        // once per instance.
        if (_started)
        {
            return;
        }

        _started = true;
        _locationTask = OpenInitialAsync();
    }

    public void Dispose()
    {
        Tabs.Changed -= OnTabsChanged;
        Navigation.LocationChanged -= OnLocationChanged;
    }

    private async Task OpenInitialAsync()
    {
        try
        {
            await Tabs.OpenRouteAsync(Navigation.ToBaseRelativePath(Navigation.Uri), true);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Could not open the shell: {e.Message}");
        }
    }

    private void OnTabsChanged()
    {
        // The re-render goes through InvokeAsync, which runs StateHasChanged on the renderer's
        // dispatcher whichever thread raised Changed.
        _locationTask = InvokeAsync(StateHasChanged);
    }

    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        if (Urls.IgnoreLocationChange(e.Location))
        {
            return;
        }

        _locationTask = OpenFromBrowserAsync(e.Location);
    }

    private async Task OpenFromBrowserAsync(string location)
    {
        try
        {
            await Tabs.OpenRouteAsync(Navigation.ToBaseRelativePath(location), true);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Shell navigation failed: {e.Message}");
        }
        finally
        {
            // Re-renders even after a failure, so the strip shows whatever the tab service now
            // holds.
            await InvokeAsync(StateHasChanged);
        }
    }

    private void StartDrag(int index)
    {
        _dragFrom = index;
    }

    private async Task DropAsync(int index)
    {
        if (_dragFrom is not { } from)
        {
            return;
        }

        // Cleared before the await, so a second drop during the move is ignored.
        _dragFrom = null;
        await Tabs.MoveAsync(from, index);
    }

    private async Task ActivateAsync(ShellTab tab)
    {
        await Tabs.ActivateAsync(tab);
    }

    private async Task CloseAsync(ShellTab tab)
    {
        await Tabs.CloseAsync(tab, AskAsync, true);
    }

    private async Task CloseOthersAsync(ShellTab tab)
    {
        await Tabs.CloseOthersAsync(tab, AskAsync);
    }

    private async Task<bool?> AskAsync(string name)
    {
        // Yes and No map to true and false, and the nullable result goes back to the tab service
        // unchanged.
        return await Dialogs.ShowMessageBoxAsync(
            "Unsaved changes",
            $"There are un-saved changes in {name}. Do you wish to save them before you close?",
            yesText: "Yes",
            noText: "No"
        );
    }
}

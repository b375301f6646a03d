using System.Collections.Concurrent;

using Microsoft.AspNetCore.Components;

using Dorririo.UI.Shell;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.UI.Services;

// Blazor implementation of the navigation port. Navigation delegates to the
// shell tab service; overlapping requests for the same route are coalesced in
// an in-flight table, and the most recent navigation is kept observable.
public sealed class BlazorNavigationService : INavigationService
{
    private readonly NavigationManager _navigation;
    private readonly ShellTabService _tabs;
    private readonly HashSet<string> _inFlight;

    public BlazorNavigationService(NavigationManager navigation, ShellTabService tabs)
    {
        _navigation = navigation;
        _tabs       = tabs;
        _inFlight  = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    internal ShellTabService Tabs => _tabs;

    // Completion of the most recently issued navigation.
    internal Task Pending { get; private set; }

    public string BaseUri => _navigation.BaseUri;

    // Fire-and-forget so a synchronous caller doesn't need an await.
    public void NavigateTo(string route)
        => NavigateToAsync(route);

    // A repeat request for a route already in flight is coalesced rather than
    // opened again.
    public Task NavigateToAsync(string route)
    {
        // Normalising first makes differently written forms of one route share a single in-flight
        // entry, and the set ignores case.
        var target = ShellRoutes.Normalize(route);

        // The check and the add happen under one lock, so two concurrent calls can't both open the
        // same route.
        lock (_inFlight)
            if (!_inFlight.Add(target))
                return Task.CompletedTask;

        // Pending is replaced by each new navigation, so it tracks only the latest one and not any
        // coalesced request.
        return Pending = OpenAsync(target);
    }

    // Opens the route through the shell tab service, the same way as NavigateTo.
    public void OpenInNewTab(string route)
        => NavigateTo(route);

    private async Task OpenAsync(string route)
    {
        try
        {
            await _tabs.OpenRouteAsync(route);
        }
        catch (Exception ex)
        {
            // A fire-and-forget route has no observable task for the caller to
            // check, so the failure is written out rather than left to fault
            // an unobserved task.
            Console.WriteLine($"Navigation failed: {ex.Message}");
        }
        finally
        {
            // Removed in finally so a failed open doesn't block later requests for the same route.
            lock (_inFlight)
                _inFlight.Remove(route);
        }
    }
}

/*
 * Keeps the shell's open tabs and which one is active. It opens tabs from routes or requests,
 * reuses a tab whose dedupe key matches, and closes tabs after asking about unsaved changes. Apart
 * from Dispose, every list change runs through RunAsync, which runs one piece of work at a time
 * behind a semaphore and raises Changed afterwards. Methods whose names end in Locked expect to
 * run inside that gate. Each tab gets its own service scope that supplies or takes its view model,
 * and the scope is disposed when the tab is removed or the service is disposed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Shell;

public sealed class ShellTabService : IDisposable
{
    private readonly IServiceProvider _services;
    private readonly IShellDocumentResolver _resolver;
    private readonly IShellUrlSync _urls;
    private readonly List<ShellTab> _tabs = [];
    /// <summary>
    /// Admits one RunAsync body at a time, so list edits, activation and the awaited id lookup in
    /// route opening never interleave.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Holds 0 while live and 1 once Dispose has run; it is read with Volatile and set with
    /// Interlocked so checks made after an await see disposal.
    /// </summary>
    private int _disposed;

    /// <summary>
    /// Opened when closing leaves no tabs and reopenHome is true; its "home" dedupe key means
    /// opening it again only activates the existing home tab.
    /// </summary>
    internal ShellOpenRequest HomeTemplate { get; set; } = new()
    {
        Route = "",
        Title = "Quick Search",
        ComponentType = typeof(HomePage),
        ViewModelType = typeof(QuickSearchViewModel),
        DedupeKey = "home"
    };

    public ShellTabService(IServiceProvider services, IShellDocumentResolver resolver, IShellUrlSync urls)
    {
        _services = services;
        _resolver = resolver;
        _urls = urls;
    }

    public event Action? Changed;
    public IReadOnlyList<ShellTab> Tabs => _tabs;
    public ShellTab? Active { get; private set; }

    /// <summary>
    /// Optional hook to supply a view-model instance for a request's
    /// <see cref="ShellOpenRequest.ViewModelType"/>. Defaults to resolving the
    /// type from the tab's scoped service provider.
    /// </summary>
    internal Func<Type, object>? ViewModelFactory { get; set; }

    /// <summary>
    /// Only a view model implementing IShellCloseable can make a tab dirty.
    /// </summary>
    public bool AnyDirty => _tabs.Any(IsDirty);

    public Task OpenRouteAsync(string uri, bool fromBrowser = false) =>
        RunAsync(() => OpenRouteLockedAsync(uri, fromBrowser));

    public Task OpenAsync(ShellOpenRequest request, bool updateUrl) =>
        RunAsync(() =>
        {
            OpenLocked(request, updateUrl);
            return Task.CompletedTask;
        });

    public Task ActivateAsync(ShellTab tab) =>
        RunAsync(() =>
        {
            ActivateLocked(tab, updateUrl: true);
            return Task.CompletedTask;
        });

    /// <summary>
    /// The ask callback gets the tab's display name and answers true to save, false to discard or
    /// null to cancel; with no callback a dirty tab stays open and the result is false.
    /// </summary>
    public Task<bool> CloseAsync(ShellTab tab, Func<string, Task<bool?>>? ask, bool reopenHome = true) =>
        CloseCoreAsync(tab, ask, reopenHome);

    public async Task CloseOthersAsync(ShellTab keep, Func<string, Task<bool?>>? ask)
    {
        // Iterates a snapshot because each close removes from _tabs, and stops at the first tab
        // that refuses to close, leaving later tabs open.
        foreach (var tab in _tabs.Where(item => item != keep).ToList())
        {
            if (!await CloseCoreAsync(tab, ask, reopenHome: false)) return;
        }
    }

    public Task MoveAsync(int fromIndex, int toIndex) =>
        RunAsync(() =>
        {
            // Out-of-range or equal indices do nothing, though RunAsync still raises Changed. For
            // tabs [A, B, C], moving 0 to 2 removes A to give [B, C], then inserts it at 2, giving
            // [B, C, A].
            if (fromIndex < 0 || toIndex < 0 || fromIndex >= _tabs.Count || toIndex >= _tabs.Count || fromIndex == toIndex)
                return Task.CompletedTask;

            var tab = _tabs[fromIndex];
            _tabs.RemoveAt(fromIndex);
            _tabs.Insert(toIndex, tab);
            return Task.CompletedTask;
        });

    public async Task<bool> CloseDirtyForShutdownAsync(Func<string, Task<bool?>> ask)
    {
        // Only dirty tabs are closed; the first cancel or failed save returns false and leaves the
        // remaining tabs open.
        foreach (var tab in _tabs.ToList())
        {
            if (IsDirty(tab) && !await CloseCoreAsync(tab, ask, reopenHome: false)) return false;
        }
        return true;
    }

    private async Task<bool> CloseCoreAsync(ShellTab tab, Func<string, Task<bool?>>? ask, bool reopenHome)
    {
        // A tab whose scope is disposed, or any tab once the service is disposed, reports failure;
        // a tab no longer in the list counts as already closed.
        if (IsDisposedTab(tab)) return false;
        if (!_tabs.Contains(tab)) return true;

        // A pending edit is committed before the dirty check, and a failed commit keeps the tab
        // open.
        if (tab.ViewModel is IShellCloseable closeable
            && await closeable.CommitOpenEditAsync() == Components.FocusedCommitOutcome.Failed)
            return false;

        if (IsDirty(tab))
        {
            if (ask is null) return false;
            var decision = await ask(DirtyName(tab));
            if (decision is null) return false;
            // Saving must succeed or the tab stays open; discarding tells the view model to drop
            // its changes.
            if (decision.Value)
            {
                if (!await SaveAsync(tab)) return false;
            }
            else if (tab.ViewModel is IShellCloseable closeableDiscard)
            {
                closeableDiscard.DiscardChanges();
            }
        }

        // The dialog and save above run outside the gate, so another call may already have removed
        // the tab; the Contains check inside the gate prevents a second removal and scope dispose.
        await RunAsync(() =>
        {
            if (_tabs.Contains(tab))
            {
                RemoveLocked(tab);
                if (reopenHome && _tabs.Count == 0) OpenLocked(HomeTemplate, updateUrl: true);
            }
            return Task.CompletedTask;
        });
        return !_tabs.Contains(tab);
    }

    private async Task OpenRouteLockedAsync(string uri, bool fromBrowser)
    {
        var normalized = ShellRoutes.Normalize(uri);
        // Authentication routes and URIs that match no shell route are ignored.
        if (normalized.StartsWith("authentication", StringComparison.OrdinalIgnoreCase)) return;
        if (!ShellRoutes.TryMatchNormalized(normalized, out var match)) return;

        // For browser navigation, any open tab on the same route with a non-empty dedupe key is
        // activated before any id lookup, so the route alone picks the tab.
        if (fromBrowser && TryActivateOpenDocument(match))
            return;

        var dedupeKey = match.DedupeKey;
        if (match.DocumentKind is not ShellDocumentKind.None)
        {
            // The lookup is awaited while holding the gate, and Dispose does not take the gate, so
            // disposal is checked again before a tab is opened.
            var id = await _resolver.ResolveIdAsync(match.DocumentKind, match.ParameterValue ?? "");
            if (Volatile.Read(ref _disposed) == 1) return;
            // A document route's dedupe key is built from its kind, the resolved id and the raw
            // parameter value.
            dedupeKey = ShellRoutes.DedupeKey(match.DocumentKind, id, match.ParameterValue ?? "");
        }

        var values = new Dictionary<string, object?>();
        if (match.ParameterName is not null && match.ParameterValue is not null) values[match.ParameterName] = match.ParameterValue;
        // Browser-driven opens do not write the URL back; other opens set it to the tab's route.
        OpenLocked(new ShellOpenRequest
        {
            Route = match.Route,
            Title = match.Title,
            ComponentType = match.ComponentType,
            ViewModelType = match.ViewModelType,
            DedupeKey = dedupeKey,
            RouteParameters = values
        }, updateUrl: !fromBrowser);
    }

    private void OpenLocked(ShellOpenRequest request, bool updateUrl)
    {
        // A null or empty dedupe key always opens a new tab; otherwise an ordinal match activates
        // the existing tab instead.
        if (!string.IsNullOrEmpty(request.DedupeKey))
        {
            var existing = _tabs.FirstOrDefault(tab => string.Equals(tab.DedupeKey, request.DedupeKey, StringComparison.Ordinal));
            if (existing is not null)
            {
                ActivateLocked(existing, updateUrl);
                return;
            }
        }

        // A view model from ViewModelFactory is passed to the scope's Own method; otherwise it is
        // resolved from the scope's own provider.
        var scope = new ShellTabScope(_services.GetRequiredService<IServiceScopeFactory>(), _services, request.ViewModelType);
        object? viewModel = null;
        try
        {
            if (request.ViewModelType is not null)
            {
                if (ViewModelFactory is not null)
                {
                    viewModel = ViewModelFactory(request.ViewModelType);
                    scope.Own(viewModel);
                }
                else
                {
                    viewModel = scope.ServiceProvider.GetRequiredService(request.ViewModelType);
                }
            }
        }
        catch
        {
            // A tab that never made it into _tabs is orphaned unless we release
            // the scope (the shell only disposes registered tabs at shutdown).
            scope.Dispose();
            throw;
        }
        var state = new TabGridState();
        var values = new Dictionary<string, object?>();
        if (request.RouteParameters is not null)
        {
            foreach (var item in request.RouteParameters) values[item.Key] = item.Value;
        }
        // The view model is added under "VM", overwriting any route parameter with that name.
        if (viewModel is not null) values["VM"] = viewModel;

        var tab = new ShellTab(request.Route, request.Title, request.ComponentType, request.DedupeKey, viewModel, state, scope, values);
        _tabs.Add(tab);
        ActivateLocked(tab, updateUrl);
    }

    private bool TryActivateOpenDocument(ShellRouteMatch match)
    {
        // None and PurchaseOrder routes always fall through to normal opening.
        if (match.DocumentKind is ShellDocumentKind.None or ShellDocumentKind.PurchaseOrder) return false;

        var existing = _tabs.FirstOrDefault(tab =>
            string.Equals(tab.Route, match.Route, StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrEmpty(tab.DedupeKey));
        if (existing is null) return false;

        ActivateLocked(existing, updateUrl: false);
        return true;
    }

    private void ActivateLocked(ShellTab tab, bool updateUrl)
    {
        Active = tab;
        if (updateUrl) _urls.SetUrl(tab.Route);
    }

    private void RemoveLocked(ShellTab tab)
    {
        _tabs.Remove(tab);
        tab.Scope.Dispose();
        // If the active tab closed, the last remaining tab becomes active, or none when the list
        // is empty; the URL then follows whichever tab is active.
        if (ReferenceEquals(Active, tab)) Active = _tabs.Count == 0 ? null : _tabs[^1];
        if (Active is not null && !ReferenceEquals(Active, tab)) _urls.SetUrl(Active.Route);
    }

    private static bool IsDirty(ShellTab tab) =>
        tab.ViewModel is IShellCloseable closeable && closeable.HasUnsavedChanges;

    private static string DirtyName(ShellTab tab) =>
        tab.ViewModel is IShellCloseable closeable && !string.IsNullOrWhiteSpace(closeable.DisplayName)
            ? closeable.DisplayName
            : tab.Title;

    private static async Task<bool> SaveAsync(ShellTab tab)
    {
        if (tab.ViewModel is not IShellCloseable closeable) return true;
        return await closeable.SaveAsync();
    }

    private bool IsDisposedTab(ShellTab tab) =>
        tab.Scope.IsDisposed || Volatile.Read(ref _disposed) == 1;

    /// <summary>
    /// Disposal is checked both before and after waiting on the gate, since Dispose can run while a
    /// caller waits.
    /// </summary>
    private async Task RunAsync(Func<Task> work)
    {
        if (Volatile.Read(ref _disposed) == 1) return;

        await _gate.WaitAsync();
        var changed = true;
        try
        {
            if (Volatile.Read(ref _disposed) == 1)
            {
                changed = false;
                return;
            }

            await work();
        }
        finally
        {
            _gate.Release();
            // Changed fires after the gate is released, even when work throws, but not when
            // disposal happened before or during the work.
            if (changed && Volatile.Read(ref _disposed) == 0) Changed?.Invoke();
        }
    }

    public void Dispose()
    {
        // The exchange lets only the first call proceed; repeated or concurrent calls return at
        // once.
        if (Interlocked.Exchange(ref _disposed, 1) == 1) return;

        // Disposes each tab's scope and empties the list without going through RunAsync, so no
        // Changed event is raised.
        foreach (var tab in _tabs.ToList()) tab.Scope.Dispose();
        _tabs.Clear();
        Active = null;
        // The gate is not disposed: work in flight still releases it, and queued callers still
        // wait on it and then return without doing work.
    }
}

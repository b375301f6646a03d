/*
 * Reads and writes the material-type catalogue through a JavaScript module that is imported on
 * first use and cached as a shared task. Writes serialise the snapshot with its stamp attached;
 * reads return null for a null or empty string and otherwise deserialise it. A lock guards both
 * the module task and the disposed flag, so disposal either finds a started import and releases
 * its reference or finds none, and any later call throws.
 */
using System.Text.Json;

using Cards.Services;

using Microsoft.JSInterop;

namespace Dorririo.UI.Services;

// Browser-owned durability for the material-type catalogue: IndexedDB keeps a
// snapshot across restarts.
public sealed class IndexedDbMaterialCatalogStore : IMaterialCatalogStore, IAsyncDisposable
{
    private const string ModulePath = "./_content/Dorririo.UI/materialCatalogStore.js";

    // Pretty-printed so the stored JSON snapshot stays readable.
    private static readonly JsonSerializerOptions SaveOptions = new() { WriteIndented = true };

    private readonly IJSRuntime _js;
    private Task<IJSObjectReference>? _module;
    private int _disposed;
    private readonly object _gate = new();

    public IndexedDbMaterialCatalogStore(IJSRuntime js) => _js = js;

    public async Task<MTypeCacheStorage?> ReadAsync(CancellationToken cancellationToken = default)
    {
        var module = await Module().ConfigureAwait(false);
        var json = await module.InvokeAsync<string>("readCatalog", cancellationToken).ConfigureAwait(false);
        return string.IsNullOrEmpty(json)
            ? null
            : JsonSerializer.Deserialize<MTypeCacheStorage>(json);
    }

    public async Task WriteAsync(
        MTypeCacheStorage snapshot,
        CatalogStamp stamp,
        CancellationToken cancellationToken = default)
    {
        var module = await Module().ConfigureAwait(false);
        var json = JsonSerializer.Serialize(snapshot.WithStamp(stamp), SaveOptions);
        await module.InvokeVoidAsync("writeCatalog", cancellationToken, json).ConfigureAwait(false);
    }

    public async ValueTask DisposeAsync()
    {
        Task<IJSObjectReference>? module;
        lock (_gate)
        {
            // The compare-exchange lets only the first DisposeAsync proceed; repeat calls return
            // at once.
            if (Interlocked.CompareExchange(ref _disposed, 1, 0) is not 0)
                return;

            module  = _module;
        }

        if (module is null)
            return;

        try
        {
            // Awaiting the cached task waits for an import still in progress before the reference
            // is released.
            var reference = await module.ConfigureAwait(false);
            await reference.DisposeAsync().ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException)
        {
            // The browser is gone. There is nothing left to clean up.
        }
    }

    private Task<IJSObjectReference> Module()
    {
        lock (_gate)
        {
            if (_disposed is not 0)
                throw new ObjectDisposedException(nameof(IndexedDbMaterialCatalogStore));
            // The first caller starts the import and every later caller awaits that same task, so
            // the module is imported once.
            return _module ??= _js.InvokeAsync<IJSObjectReference>("import", ModulePath).AsTask();
        }
    }
}

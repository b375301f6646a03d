/*
 * Keeps an IMTypeMSizeCache in step with the catalog held in the store for the active company.
 * Loading points the cache at the company and reads the store only when that company differs from
 * the last one loaded. A refresh waits for a company, refreshes the cache and writes it back, then
 * records the company so later saves may store again. After each await, a changed active company
 * makes the step drop its result.
 */
using Cards.Documents;

namespace Cards.Services;

/// <summary>
/// Loads a persisted material catalog into the cache for the active company, and stores the catalog
/// again once a refresh for that company has completed.
/// </summary>
public sealed class MaterialCatalogCoordinator(IMaterialCatalogStore store, ActiveData active) {
  /// <summary>
  /// Yields the active company at once when set; otherwise completes on the first
  /// EffectiveUserChanged that leaves a non-empty CompanyId, or cancels with the token.
  /// </summary>
  private Task<string> CompanyAsync(CancellationToken cancellationToken) {
    var current = active.CompanyId;
    if (!string.IsNullOrEmpty(current)) return Task.FromResult(current);

    var ready = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
    void changed() {
      var company = active.CompanyId;
      if (!string.IsNullOrEmpty(company)) ready.TrySetResult(company);
    }
    active.EffectiveUserChanged += changed;
    var registration = cancellationToken.Register(() => ready.TrySetCanceled(cancellationToken));
    // Once the task ends in any way, the handler is unhooked and the token registration freed, so
    // neither outlives the wait.
    _ = ready.Task.ContinueWith(_ => {
      active.EffectiveUserChanged -= changed;
      registration.Dispose();
    }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    changed();
    return ready.Task;
  }

  public async Task LoadAsync(IMTypeMSizeCache cache, CancellationToken cancellationToken = default) {
    var company = active.CompanyId;
    if (string.IsNullOrEmpty(company)) return;
    await LoadForAsync(cache, company, cancellationToken).ConfigureAwait(false);
  }

  public async Task RefreshAndStoreAsync(IMTypeMSizeCache cache, CancellationToken cancellationToken = default) {
    var company = await CompanyAsync(cancellationToken).ConfigureAwait(false);
    await LoadForAsync(cache, company, cancellationToken).ConfigureAwait(false);
    await cache.Refresh().ConfigureAwait(false);
    // A company switch during the refresh leaves the refreshed data unstored and unmarked.
    if (!string.Equals(active.CompanyId, company, StringComparison.Ordinal)) return;
    Volatile.Write(ref _refreshedFor, company);
    await StoreAsync(cache, company, cancellationToken).ConfigureAwait(false);
  }

  public async Task SaveIfRefreshCompletedAsync(IMTypeMSizeCache cache,
    CancellationToken cancellationToken = default) {
    var refreshed = Volatile.Read(ref _refreshedFor);
    if (refreshed is null || !string.Equals(active.CompanyId, refreshed, StringComparison.Ordinal)) return;
    await StoreAsync(cache, refreshed, cancellationToken).ConfigureAwait(false);
  }

  async Task LoadForAsync(IMTypeMSizeCache cache, string company, CancellationToken cancellationToken) {
    cache.UseCompany(company);
    // UseCompany runs first, so the cache switches even when this company's storage was already
    // read.
    if (string.Equals(_loadedFor, company, StringComparison.Ordinal)) return;
    var storage = await store.ReadAsync(cancellationToken).ConfigureAwait(false);
    if (!string.Equals(active.CompanyId, company, StringComparison.Ordinal)) return;
    // Storage tagged with another company is ignored, yet _loadedFor is still set, so the store is
    // not read again for this company.
    if (storage is not null && string.Equals(storage.CompanyId, company, StringComparison.Ordinal))
      cache.LoadStorage(storage);
    _loadedFor = company;
  }

  async Task StoreAsync(IMTypeMSizeCache cache, string company, CancellationToken cancellationToken) {
    var storage = cache.ToStorage().WithCompany(company);
    var stamp = CatalogStamp.From(storage, DateTime.UtcNow);
    await store.WriteAsync(storage, stamp, cancellationToken).ConfigureAwait(false);
  }

  string _loadedFor;
  string _refreshedFor;
}

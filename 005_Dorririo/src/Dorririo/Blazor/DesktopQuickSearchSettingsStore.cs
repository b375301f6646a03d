/*
 * Maps quick-search filter flags between the shared QuickSearchSettings object and the desktop
 * LocalSettings. LoadAsync reloads the current user's local settings, then copies the six flags
 * into a new settings object. SaveAsync copies them back into LocalSettings. Both methods work
 * synchronously and return already completed tasks.
 */
using System.Threading.Tasks;
using Cards.Services;
using Dorririo.UI.Shell;
using DorriRio.Services;

namespace DorriRio.Blazor;

/// <summary>
/// Desktop adapter over <see cref="LocalSettings"/> search filters.
/// </summary>
public sealed class DesktopQuickSearchSettingsStore : IQuickSearchSettingsStore
{
    private readonly LocalSettingsService _locals;
    private readonly LocalSettings _settings;
    private readonly ActiveData _active;

    public DesktopQuickSearchSettingsStore(
        LocalSettingsService locals,
        LocalSettings settings,
        ActiveData active)
    {
        _locals = locals;
        _settings = settings;
        _active = active;
    }

    public Task<QuickSearchSettings> LoadAsync()
    {
        // The reload for the active user comes before the reads, so the returned flags are taken
        // from that user's settings.
        _locals.Load(_active.CurrentUser);
        return Task.FromResult(new QuickSearchSettings
        {
            Jobs = _settings.SearchJobs,
            Bids = _settings.SearchBids,
            Scopes = _settings.SearchScopes,
            PurchaseOrders = _settings.SearchPOs,
            Shippers = _settings.SearchShippers,
            WorkOrders = _settings.SearchWOs
        });
    }

    public Task SaveAsync(QuickSearchSettings settings)
    {
        _settings.SearchJobs = settings.Jobs;
        _settings.SearchBids = settings.Bids;
        _settings.SearchScopes = settings.Scopes;
        _settings.SearchPOs = settings.PurchaseOrders;
        _settings.SearchShippers = settings.Shippers;
        _settings.SearchWOs = settings.WorkOrders;
        // Only the in-memory LocalSettings change here; unlike DesktopFontSettings.Step, this
        // method makes no save call.
        return Task.CompletedTask;
    }
}

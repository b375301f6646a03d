/*
 * Reads and writes two per-browser settings, a search folder path and whether reports open after
 * export, in the browser's localStorage through JavaScript interop. LoadAsync fills the bound
 * properties from storage, and SaveAsync writes them back as strings. Nothing goes to the server
 * repository. Both methods run inside BusyService and notify the view afterwards.
 */
using Microsoft.JSInterop;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class LocalSettingsViewModel : IDisposable
{
    /// <summary>
    /// Storage keys. Changing them orphans values saved under the old names.
    /// </summary>
    private const string SearchFolderKey = "dorririo.settings.searchFolderLocation";
    private const string OpenReportsKey = "dorririo.settings.openReportsAfterExport";

    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private readonly IJSRuntime _js;

    public event Action? OnChange;

    public string SearchFolderLocation { get; set; } = string.Empty;

    public LocalSettingsViewModel(
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator,
        IJSRuntime js)
    {
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _js = js;
        _busy.OnChange += Notify;
    }

    public ILocator Locator => _locator;

    public bool IsBusy => _busy.IsBusy;

    public string Title => "Settings";

    public bool OpenReportsAfterExport { get; set; }

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            // If a read throws partway, values already assigned keep their new contents; for
            // example, the folder can load while the report flag stays unchanged.
            try
            {
                // localStorage.getItem yields null for a missing key, and that null is mapped to
                // an empty path.
                SearchFolderLocation = (await GetStorageAsync(SearchFolderKey)) ?? string.Empty;
                var openReports = await GetStorageAsync(OpenReportsKey);
                // Only the text "true", in any letter case, turns the option on. A missing value
                // or any other value gives false.
                OpenReportsAfterExport = string.Equals(
                    openReports,
                    "true",
                    StringComparison.OrdinalIgnoreCase);
            }
            catch (JSException)
            {
                // Ignore storage read errors during prerender / private browsing.
            }
            catch (InvalidOperationException)
            {
                // Ignore storage read errors during prerender / private browsing.
            }
        });
        Notify();
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                await SetStorageAsync(SearchFolderKey, SearchFolderLocation ?? string.Empty);
                // The flag is stored as the text "true" or "false", which is what LoadAsync
                // compares against.
                await SetStorageAsync(OpenReportsKey, OpenReportsAfterExport ? "true" : "false");
                _snackbar.Add("Settings saved locally.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
            }
        });
        Notify();
    }

    private async Task<string?> GetStorageAsync(string key)
    {
        return await _js.InvokeAsync<string?>("localStorage.getItem", key);
    }

    private async Task SetStorageAsync(string key, string value)
    {
        await _js.InvokeVoidAsync("localStorage.setItem", key, value);
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}

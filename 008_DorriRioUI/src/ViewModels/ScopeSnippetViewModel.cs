/*
 * Loads scope snippets into the shared repository and lists the repository's instances. NewSnippet
 * registers a fresh snippet as new, appends it and selects it. SaveAsync then saves that
 * repository through ManagerSaveLogic, with any failure reported in a snackbar.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class ScopeSnippetViewModel : IDisposable
{
    private readonly ScopeSnippetService _service;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private List<scopeSnippet> _snippets = [];

    public event Action? OnChange;

    public ScopeSnippetViewModel(ScopeSnippetService service, BusyService busy, ISnackbar snackbar, ILocator locator)
    {
        _service = service;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _busy.OnChange += Notify;
    }
    public ILocator Locator => _locator;
    public bool IsBusy => _busy.IsBusy;
    public string Title => "Scope Snippets";
    public IReadOnlyList<scopeSnippet> Snippets => _snippets;
    public scopeSnippet? SelectedSnippet { get; set; }

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var items = await _service.GetScopeSnippets();
                // Loaded snippets go into the repository so edits to them are saved by SaveAsync;
                // the list shows the store's instances, as one the store already held stays its copy.
                _snippets = _locator.Repository().StoreItems(items).ToList();
                // OnChange is raised here only when loading succeeds. After a failure, only the
                // snackbar reports it.
                Notify();
            }
            catch (Exception ex) { _snackbar.Add($"Error loading snippets: {ex.Message}", Severity.Error); }
        });
    }

    public void NewSnippet()
    {
        var snippet = new scopeSnippet();
        snippet.SetNewId();
        snippet.Name = "New Snippet";
        // Storing the snippet as new lets the next SaveAsync include it alongside edits to loaded
        // snippets.
        _locator.Repository().StoreNew(snippet);
        // A new list replaces the old one instead of being added to, so a list already handed out
        // through Snippets is not changed underneath its holder.
        _snippets = _snippets.Append(snippet).ToList();
        SelectedSnippet = snippet;
        Notify();
    }

    public async Task SaveAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(_locator!.Repository());
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex) { _snackbar.Add($"Save failed: {ex.Message}", Severity.Error); }
        });
        // This runs after the busy block whether the save succeeded or failed, so the view
        // refreshes either way.
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose() => _busy.OnChange -= Notify;
}

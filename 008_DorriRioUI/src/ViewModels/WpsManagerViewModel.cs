using Cards.Documents;
using Cards.Services;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;
using MudBlazor;

namespace Dorririo.UI.ViewModels
{
    /// <summary>
    /// Drives the Welding Procedures (WPS) manager — the searchable list of
    /// welding procedures, like the other staff manager screens. The view also
    /// captures which procedure is selected so a page can attach it.
    /// </summary>
    public class WpsManagerViewModel : IDisposable
    {
        private readonly WeldingFunctionService _service;
        private readonly BusyService _busy;
        private readonly ISnackbar _snackbar;
        private readonly ILocator _locator;

        private List<WeldingProcedure> _procedures = new();

        /// <summary>Raised whenever a piece of state changes so the view can re-render.</summary>
        public event Action OnChange;

        public WpsManagerViewModel(WeldingFunctionService service, BusyService busy, ISnackbar snackbar, ILocator locator)
        {
            _service = service;
            _busy = busy;
            _snackbar = snackbar;
            _locator = locator;

            // Removed again in Dispose; without that the shared busy service keeps this view model
            // alive.
            _busy.OnChange += Notify;
        }

        public ILocator Locator => _locator;

        /// <summary>True while the view model is loading or saving.</summary>
        public bool IsBusy => _busy.IsBusy;

        /// <summary>Window title for the Blazor tab.</summary>
        public string Title => "Welding Procedures (WPS)";

        /// <summary>The filtered welding-procedure list, in the order it was loaded.</summary>
        public IReadOnlyList<WeldingProcedure> Procedures => _procedures;

        /// <summary>Quick-search box; free text matched against the coded process. Empty shows all.</summary>
        public string SearchText { get; set; } = string.Empty;

        /// <summary>The procedure the view currently has focused (e.g. for attaching to a page).</summary>
        public WeldingProcedure SelectedProcedure { get; set; }

        public async Task LoadAsync()
        {
            await SearchAsync();
        }

        /// <summary>
        /// Reruns the WPS query with the current <see cref="SearchText"/> and
        /// refreshes the list.
        /// </summary>
        public async Task SearchAsync()
        {
            await _busy.While(async () =>
            {
                try
                {
                    // A blank search leaves Process unset so every procedure is returned.
                    var parameters = new WeldQueryParameters();
                    if (!string.IsNullOrWhiteSpace(SearchText))
                        parameters.Process = SearchText;

                    // Replaces the list wholesale; results are not merged with earlier searches.
                    _procedures = (await _service.FindWPS(parameters)).ToList();

                    // Make the client's synchronous Items<WeldingProcedure>() lookups
                    // resolve for the code column and the edit/detail forms — the
                    // Razor list resets on each search.
                    _locator.Repository(null).StoreItems(_procedures);
                    Notify();
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error loading WPS: " + ex.Message, Severity.Error);
                }
            });
        }

        /// <summary>Persists all pending changes in this screen's repository.</summary>
        public async Task SaveAsync()
        {
            await _busy.While(async () =>
            {
                try
                {
                    // Saves the shared repository, so pending changes from anything else stored
                    // there are saved too.
                    await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository(null));
                    _snackbar.Add("Saved.", Severity.Success);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
                }
            });

            Notify();
        }

        private void Notify() => OnChange?.Invoke();

        public void Dispose()
        {
            _busy.OnChange -= Notify;
        }
    }
}

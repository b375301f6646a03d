using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Shell;
using Dorririo.ViewModels;
using Calteto.Blazor;
using Calteto.Repository;
using MudBlazor;

namespace Dorririo.UI.ViewModels
{
    /// <summary>
    /// Drives a single live <see cref="WorkScope"/> opened from the Job Dashboard
    /// master/detail pane.
    /// Unlike the job <see cref="WorkScope"/> <em>view</em> (which clones every scope for display),
    /// this loads the real repository-owned scope and edits it in place, sharing this tab's
    /// isolated <see cref="IRepository"/> so Save persists via the standard server save.
    /// </summary>
    public class WorkScopeDetailViewModel : IDisposable, IShellCloseable
    {
        private readonly WorkScopeService _scopeService;
        private readonly BusyService _busy;
        private readonly ISnackbar _snackbar;
        private readonly ILocator _locator;

        // One repository per open scope TAB (two tabs on the same scope must not
        // share unsaved edits).
        private readonly string _shellRepositoryId = Guid.NewGuid().ToString("N");

        /// <summary>Raised whenever a piece of state changes so the view can re-render.</summary>
        public event Action OnChange;

        public WorkScopeDetailViewModel(
            WorkScopeService scopeService,
            BusyService busy,
            ISnackbar snackbar,
            ILocator locator)
        {
            _scopeService = scopeService;
            _busy = busy;
            _snackbar = snackbar;
            _locator = locator;

            // Must be paired with the unsubscribe in Dispose, since the busy service outlives this
            // tab.
            _busy.OnChange += Notify;
        }

        public ILocator Locator => _locator;

        /// <summary>
        /// Repository owning this editor tab's live scope.
        /// </summary>
        public IRepository Repository => _locator.Repository(_shellRepositoryId);

        /// <summary>True while the view model is loading or saving.</summary>
        public bool IsBusy => _busy.IsBusy;

        /// <summary>
        /// The live scope being edited, stored in this tab's repository so
        /// edits to it are tracked. Null until <see cref="LoadAsync"/> resolves it.
        /// </summary>
        public WorkScope Scope { get; private set; }

        /// <summary>Message describing why the last load failed; null when it succeeded.</summary>
        public string LoadError { get; private set; }

        /// <summary>workscope id of the scope to edit; set by the pane from the dragged row.</summary>
        public string ScopeId { get; set; }

        /// <summary>Window title: "{scope.Number} {scope.JobScopeNumber}".</summary>
        public string Title => Scope is { } s ? $"{s.Number} {s.JobScopeNumber}".Trim() : "Scope Detail";

        /// <summary>Loads the live scope by id from the workscope endpoint.</summary>
        public async Task LoadAsync(string scopeId = null)
        {
            // A passed id replaces ScopeId; a blank one keeps the id already set by the pane.
            if (!string.IsNullOrWhiteSpace(scopeId))
                ScopeId = scopeId;

            if (string.IsNullOrWhiteSpace(ScopeId))
            {
                _snackbar.Add("No scope id specified.", Severity.Warning);
                return;
            }

            // Cleared before each attempt so a stale error does not show over a successful reload.
            LoadError = null;
            await _busy.While(async () =>
            {
                try
                {
                    Scope = await _scopeService.LoadAsync(ScopeId);
                    // Storing the scope in this tab's repository is what makes edits to it tracked
                    // and saved.
                    if (Scope != null)
                        Scope = Repository.StoreItem(Scope);
                    else
                        LoadError = "Couldn't load this scope.";
                    // The catch path does not call Notify, so views rely on the busy change event
                    // after a failure.
                    Notify();
                }
                catch (Exception ex)
                {
                    var message = HttpUserMessage.ForDisplay(ex);
                    LoadError = "Couldn't load this scope. " + message;
                    _snackbar.Add("Error loading scope: " + message, Severity.Error);
                }
            });
        }

        /// <summary>Saves the scope (and any pending changes) via the standard server save.</summary>
        public async Task SaveAsync()
        {
            await _busy.While(async () =>
            {
                try
                {
                    // Saves the whole tab repository, so any other pending items stored there go
                    // too.
                    await ManagerSaveLogic.SaveRepositoryAsync(Repository);
                    _snackbar.Add("Saved.", Severity.Success);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
                }
            });

            Notify();
        }

        bool IShellCloseable.HasUnsavedChanges => ShellDocumentClose.HasUnsavedChanges(Repository);

        /// <summary>
        /// Title falls back to "Scope Detail" when no scope is loaded, so this shows "Scope: Scope
        /// Detail" rather than "Scope".
        /// </summary>
        string IShellCloseable.DisplayName =>
            string.IsNullOrWhiteSpace(Title) ? "Scope" : "Scope: " + Title;

        Task<bool> IShellCloseable.SaveAsync() => ShellDocumentClose.SaveAsync(Repository, SaveAsync);

        /// <summary>
        /// Left empty on purpose: discarding only drops in-memory edits in this tab's repository.
        /// </summary>
        void IShellCloseable.DiscardChanges()
        {
            // Tab discard is inventory-safe: in-memory edit drop only — no scope
            // ValidateWithWorkorder / Change("scapping") on an abandoned editor copy.
        }

        private void Notify() => OnChange?.Invoke();

        public void Dispose()
        {
            _busy.OnChange -= Notify;
        }
    }
}

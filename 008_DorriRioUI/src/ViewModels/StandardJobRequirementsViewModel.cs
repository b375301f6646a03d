/*
 * Edits the one standard job requirements document and lets only administrators change it.
 * LoadAsync gets the document from the service. ApplyLoaded stores it in the repository and keeps
 * the stored instance. The view model then registers a "Jobs" sync group, and each DocumentUpdated
 * event for this document type reloads that document. Add, remove and move go through
 * StandardJobRequirementList helpers on the document's Items. Each one clears SaveError and raises
 * OnChange. Shell close commits any open edit first, then asks whether to save or discard. Dispose
 * sets a flag that EnsureSyncAsync checks after each await.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Shell;
using Dorririo.ViewModels;
using System.Text.Json;
using System.Linq;
using System.ComponentModel;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>Standard job requirements document editor for the web shell.</summary>
public class StandardJobRequirementsViewModel : IDisposable, IShellCloseable
{
    private readonly StandardJobRequirementsService _service;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private readonly ISyncService _sync;
    /// <summary>
    /// Holds the instance returned by the repository's StoreItem. Owns compares by reference
    /// against it, so it is set only in ApplyLoaded and cleared only in DiscardChanges.
    /// </summary>
    private StandardJobRequirements? _document;
    private GroupSync? _jobsSync;
    private bool _syncHooked;
    /// <summary>
    /// True when the loaded document had no items. HasChanges then treats a list that is still
    /// empty as unchanged, even if the repository counts it as new. SaveAsync resets it after a
    /// successful save.
    /// </summary>
    private bool _loadedEmpty;
    /// <summary>
    /// Stored as an int so Volatile.Read and Volatile.Write can be used on it. Any nonzero value
    /// means Dispose has run.
    /// </summary>
    private int _disposed;

    public event Action? OnChange;

    public StandardJobRequirementsViewModel(
        StandardJobRequirementsService service,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator,
        ISyncService sync)
    {
        _service = service;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _sync = sync;
        // Busy state changes raise OnChange again, so buttons that depend on IsBusy re-render.
        // Dispose removes this handler.
        _busy.OnChange += Notify;
    }

    public bool IsBusy => _busy.IsBusy;

    public string Title => "Standard Job Requirements";

    public bool CanEdit
    {
        get
        {
            var user = _locator.Current.CurrentUser();
            return user is not null && user.IsAdministrator();
        }
    }

    /// <summary>
    /// Before a load, or after a discard, this returns a new empty collection on each read, so
    /// IsEmpty is true.
    /// </summary>
    public IEnumerable<StandardJobRequirement> Requirements =>
        _document?.Items ?? new ObservableDocumentCollection<StandardJobRequirement>();

    public StandardJobRequirement? SelectedRequirement { get; set; }

    public bool CanMoveUp => !IsBusy && CanMove(-1);

    public bool CanMoveDown => !IsBusy && CanMove(1);

    public bool CanAdd => !IsBusy && CanEdit && _document is not null;

    public bool CanRemove => !IsBusy && CanEdit && SelectedRequirement is not null;

    public bool IsEmpty => !Requirements.Any();

    public string? SaveError { get; private set; }

    private bool Owns(StandardJobRequirements doc) => ReferenceEquals(doc, _document);

    public bool HasChanges
    {
        get
        {
            if (_document is null)
                return false;

            var repo = _locator.Repository();
            if (repo is null)
                return false;

            // Example: a document loads with zero items, the user adds one and then removes it.
            // Count is 0 again, so no change is reported.
            if (_loadedEmpty &&
                _document.Items.Count == 0)
                return false;

            // A document the repository still holds as new counts as unsaved even if nothing in it
            // was edited.
            if (repo.NewItems<StandardJobRequirements>().Any(Owns))
                return true;

            return ShellDocumentClose.HasUnsavedChanges<StandardJobRequirements>(repo, Owns);
        }
    }

    public bool CanSave => !IsBusy && CanEdit && HasChanges;

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                // A failed sync setup only shows a warning. The document that loaded stays in use.
                ApplyLoaded(await _service.Load());
                try
                {
                    await EnsureSyncAsync();
                }
                catch (Exception syncEx)
                {
                    _snackbar.Add($"Live sync unavailable: {syncEx.Message}", Severity.Warning);
                }
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading standard job requirements: {ex.Message}", Severity.Error);
            }
        });

        // Runs after the busy wrapper returns, so the final render sees the finished load.
        Notify();
    }

    public void UseDocument(StandardJobRequirements doc)
    {
        ApplyLoaded(doc);
        Notify();
    }

    public void AddRequirement()
    {
        if (_document is null || !CanEdit)
            return;

        SelectedRequirement = StandardJobRequirementList.AddBlank(_document.Items);
        SaveError = null;
        Notify();
    }

    public void RemoveRequirement()
    {
        if (_document is null || !CanEdit || SelectedRequirement is null)
            return;

        // If the helper removes nothing, the selection and SaveError stay as they are.
        if (!StandardJobRequirementList.Remove(_document.Items, SelectedRequirement))
            return;

        SelectedRequirement = null;
        SaveError = null;
        Notify();
    }

    public void MoveUp() => Move(-1);

    public void MoveDown() => Move(1);

    public async Task SaveAsync()
    {
        // Checked before CanSave, which also requires CanEdit. A user who is not authorized gets a
        // message instead of a silent return.
        if (!CanEdit)
        {
            _snackbar.Add("You are not authorized to change standard job requirements.", Severity.Warning);
            return;
        }

        if (!CanSave)
            return;

        // Duplicates block the save before the busy wrapper starts. The error is shown through
        // SaveError, not through the snackbar.
        if (_document is not null && StandardJobRequirementList.HasDuplicates(_document.Items))
        {
            SaveError = "This list has duplicate requirements. Remove the duplicate type and description before saving.";
            Notify();
            return;
        }

        SaveError = null;

        await _busy.While(async () =>
        {
            try
            {
                // Saves every pending item in the repository, not only this document.
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());

                // If the owned document is still pending after the save, the save counts as failed
                // even though nothing threw.
                if (HasChanges)
                {
                    SaveError = "Save failed.";
                    return;
                }

                // After a successful save, an empty list is no longer treated as unchanged.
                _loadedEmpty = false;
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                SaveError = $"Save failed: {ex.Message}";
            }
        });

        Notify();
    }

    private void Move(int delta)
    {
        if (_document is null || !CanEdit || SelectedRequirement is null)
            return;

        if (!StandardJobRequirementList.Move(_document.Items, SelectedRequirement, delta))
            return;

        SaveError = null;
        Notify();
    }

    /// <summary>
    /// Example: with 3 items, the selection at index 2 and a delta of 1, the target index is 3,
    /// which is not below 3, so the result is false. A selection that is not in Items gives index
    /// -1, which is also false.
    /// </summary>
    private bool CanMove(int delta)
    {
        if (_document is null || !CanEdit || SelectedRequirement is null)
            return false;

        var idx = _document.Items.IndexOf(SelectedRequirement);
        var other = idx + delta;
        return idx >= 0 && other >= 0 && other < _document.Items.Count;
    }

    private void ApplyLoaded(StandardJobRequirements doc)
    {
        // The company id is set and Items is filled in before storing. StoreItem's return value,
        // not doc, becomes the owned document.
        doc.UseCompanyId(_locator.GetCompanyId());
        doc.EnsureItems();
        _document = _locator.Repository().StoreItem(doc);
        _loadedEmpty = _document.Items.Count == 0;
        // The selection is cleared on every load, including reloads started by sync.
        SelectedRequirement = null;
    }

    private async Task EnsureSyncAsync()
    {
        // Runs at most once after _jobsSync is set. The disposed flag is checked again after each
        // await, because Dispose can run while this method is waiting.
        if (_jobsSync is not null || Volatile.Read(ref _disposed) != 0)
            return;

        await _sync.Initializing;
        if (Volatile.Read(ref _disposed) != 0)
            return;

        var group = new GroupSync { GroupName = "Jobs", IncludeCompanyId = true };
        await _sync.RegisterUpdatesFor(group);
        // Dispose ran during registration while _jobsSync was still null, so Dispose could not
        // remove the group. It is removed here instead.
        if (Volatile.Read(ref _disposed) != 0)
        {
            _sync.RemoveGroupRegistration(group);
            return;
        }

        _jobsSync = group;
        // _syncHooked makes sure the handler is attached only once.
        if (!_syncHooked)
        {
            _sync.DocumentUpdated += OnDocumentUpdated;
            _syncHooked = true;
        }
    }

    private void OnDocumentUpdated(JsonDocument? doc)
    {
        // Updates to any other document type are ignored.
        if (doc is null || GenericsService.DocumentType(doc) != typeof(StandardJobRequirements))
            return;

        // Not awaited. ReloadFromSyncAsync catches its own exceptions and reports them as a
        // warning.
        _ = ReloadFromSyncAsync();
    }

    private async Task ReloadFromSyncAsync()
    {
        try
        {
            ApplyLoaded(await _service.Load());
            Notify();
        }
        catch (Exception ex)
        {
            _snackbar.Add($"Live sync refresh failed: {ex.Message}", Severity.Warning);
        }
    }

    public void NotifyEdited()
    {
        SaveError = null;
        Notify();
    }

    /// <summary>
    /// Set by the editor that holds an open cell edit. When it is null, CommitOpenEditAsync reports
    /// Committed.
    /// </summary>
    private Func<Task<FocusedCommitOutcome>>? _commitEdit;

    public void AttachEditCommit(Func<Task<FocusedCommitOutcome>>? commit) =>
        _commitEdit = commit;

    public Task<FocusedCommitOutcome> CommitOpenEditAsync() =>
        _commitEdit?.Invoke() ?? Task.FromResult(FocusedCommitOutcome.Committed);

    bool IShellCloseable.HasUnsavedChanges => HasChanges;

    string IShellCloseable.DisplayName => Title;

    async Task<bool> IShellCloseable.SaveAsync()
    {
        // If the open edit cannot be committed, the save is abandoned and false is returned.
        if (await CommitOpenEditAsync() == FocusedCommitOutcome.Failed)
            return false;

        return await ShellDocumentClose.SaveAsync(() => HasChanges, SaveAsync);
    }

    Task<FocusedCommitOutcome> IShellCloseable.CommitOpenEditAsync() => CommitOpenEditAsync();

    public async Task<bool> ConfirmCloseAsync(Func<Task<bool?>> prompt)
    {
        if (await CommitOpenEditAsync() == FocusedCommitOutcome.Failed)
            return false;

        if (!HasChanges)
            return true;

        // The prompt returns true to save, false to discard and close, or null to cancel the
        // close.
        switch (await prompt())
        {
            case true:
                return await ShellDocumentClose.SaveAsync(() => HasChanges, SaveAsync);
            case false:
                DiscardChanges();
                return true;
            default:
                return false;
        }
    }

    public void DiscardChanges()
    {
        if (_document is null)
            return;

        // Pending repository changes for the owned document are dropped, along with the document
        // itself. Requirements is empty until the next load.
        ShellDocumentClose.DiscardPending<StandardJobRequirements>(_locator, _locator.Repository(), Owns);
        _document = null;
        SelectedRequirement = null;
        SaveError = null;
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        // The flag is set first, so an EnsureSyncAsync call that is still awaiting sees it and
        // undoes its own registration.
        Volatile.Write(ref _disposed, 1);
        _busy.OnChange -= Notify;
        if (_syncHooked)
            _sync.DocumentUpdated -= OnDocumentUpdated;

        if (_jobsSync is not null)
            _sync.RemoveGroupRegistration(_jobsSync);
    }
}

/*
 * Edits the current company's job folder template as a tree and saves it through the shared
 * repository. LoadAsync must run first: it fetches the company, ensures the template exists, and
 * keeps the repository's stored copy as CurrentCompany. The tree-changing methods act on
 * CurrentCompany.JobFolderTemplate through JobFolderTree and track SelectedFolder. They do nothing
 * when no company is loaded or CanEdit is false. LoadFromTemplateAsync can replace the tree with
 * folders read from a year's Teams template. Busy and tree changes reach the view through
 * OnChange.
 */
using Cards.Documents;
using Cards.Graph;
using Calteto.Blazor;
using Calteto.Repository;
using Dorririo.ViewModels;
using MudBlazor;

namespace Dorririo.UI.ViewModels;

public class JobFolderTemplateViewModel : IDisposable
{
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;
    private readonly TeamsGraphService _teamsGraph;

    public JobFolderTemplateViewModel(BusyService busy, ISnackbar snackbar, ILocator locator,
        TeamsGraphService teamsGraph)
    {
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        _teamsGraph = teamsGraph;
        _busy.OnChange += Notify;
    }

    public event Action? OnChange;

    public string Title => "Job Folders";
    public bool IsBusy => _busy.IsBusy;
    /// <summary>
    /// Re-evaluated on every read, so each edit checks the current permission rather than the one
    /// in force at load time.
    /// </summary>
    public bool CanEdit => ManagerSaveLogic.CanEditCompany(_locator);

    public Company? CurrentCompany { get; private set; }
    public JobFolderNode? SelectedFolder { get; private set; }
    /// <summary>
    /// Rises only when a rename is rejected, so a binding that watches it sees a change even though
    /// the folder name stayed the same.
    /// </summary>
    public int NameRevision { get; private set; }
    /// <summary>
    /// Yields an empty list before a company is loaded, letting the view bind without null checks.
    /// </summary>
    public IEnumerable<JobFolderNode> Folders => CurrentCompany?.JobFolderTemplate ?? new();

    public async Task LoadAsync()
    {
        await _busy.While(async () =>
        {
            try
            {
                var company = await _locator.GetCompany();
                // Runs before StoreItem, so the stored company already has a template for the
                // editing methods to change.
                company.EnsureJobFolderTemplate();
                // Keeps the instance StoreItem returns, so tree edits land on the copy the
                // repository tracks and later saves.
                CurrentCompany = _locator.Repository().StoreItem(company);
                // Clears the selection because any node held from an earlier load belongs to a
                // different tree.
                SelectedFolder = null;
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Error loading job folders: {ex.Message}", Severity.Error);
            }
        });
        // Runs even after a failed load, so the view leaves its busy state.
        Notify();
    }

    public void Select(JobFolderNode? node)
    {
        SelectedFolder = node;
        Notify();
    }

    public void AddFolder()
    {
        if (CurrentCompany is null || !CanEdit) return;
        // The node JobFolderTree creates becomes the selection. SelectedFolder is passed through
        // as given and may be null.
        SelectedFolder = JobFolderTree.AddFolder(CurrentCompany.JobFolderTemplate, SelectedFolder);
        Notify();
    }

    public void AddSubfolder()
    {
        if (CurrentCompany is null || !CanEdit || SelectedFolder is null) return;
        SelectedFolder = JobFolderTree.AddSubfolder(SelectedFolder);
        Notify();
    }

    public void RemoveFolder()
    {
        if (CurrentCompany is null || !CanEdit || SelectedFolder is null) return;
        // When the delete is refused, the selection stays and no notification is raised.
        if (!JobFolderTree.Delete(CurrentCompany.JobFolderTemplate, SelectedFolder)) return;
        SelectedFolder = null;
        Notify();
    }

    /// <summary>
    /// Shifts the selected folder by one position: -1 moves it up, and +1 moves it down.
    /// </summary>
    public void MoveUp() => Move(-1);
    public void MoveDown() => Move(1);

    public void ApplyDrop(JobFolderNode source, JobFolderNode target, FolderDropZone zone)
    {
        if (CurrentCompany is null || !CanEdit) return;
        if (!JobFolderTree.ApplyDrop(CurrentCompany.JobFolderTemplate, source, target, zone))
        {
            _snackbar.Add("That folder can't be moved there.", Severity.Info);
            return;
        }
        // After a successful drop, the dragged folder becomes the selection.
        SelectedFolder = source;
        Notify();
    }

    /// <summary>
    /// Applies the tree editor's name as the selected folder types it. Accepted folders with
    /// sanitized names warn; rejected ones snap back visibly.
    /// </summary>
    public void RenameSelected(string? name)
    {
        if (SelectedFolder is null || !CanEdit) return;
        var outcome = JobFolderTree.Rename(SelectedFolder, name);
        if (!outcome.Accepted)
        {
            NameRevision++;
            // Falls back to a generic list of disallowed characters when the outcome carries no
            // error text.
            _snackbar.Add(outcome.Error ?? "Folder names can't contain \" * : < > ? / \\ |.", Severity.Error);
        }
        else if (outcome.Warning is not null) _snackbar.Add(outcome.Warning, Severity.Warning);
        Notify();
    }

    public async Task LoadFromTemplateAsync()
    {
        if (CurrentCompany is null || !CanEdit) return;
        await _busy.While(async () =>
        {
            // The year comes from the local clock and picks both the team to look up and the
            // template year applied below.
            var year = DateTime.Now.Year;
            IReadOnlyList<JobFolderNode>? read = null;
            try
            {
                var team = await _teamsGraph.FindJobTeamAsync(year);
                // The template is read only when a team is found with a non-blank Id; otherwise
                // read stays null.
                if (!string.IsNullOrWhiteSpace(team?.Id))
                    (read, _) = await _teamsGraph.ReadJobFolderTemplate(team.Id, year);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Could not read the template folder: {ex.Message}", Severity.Warning);
                // A read failure is downgraded to a warning, and the code still goes on to apply
                // the template with no folders read.
                read = null;
            }
            // Runs even when read is null; the result then decides the message and whether it
            // shows as success or warning.
            var result = JobFolderTree.ApplyTemplateRead(CurrentCompany.JobFolderTemplate, read, year);
            SelectedFolder = null;
            _snackbar.Add(result.Message,
                result.LoadedFromTemplate ? Severity.Success : Severity.Warning);
        });
        Notify();
    }

    public async Task SaveAsync()
    {
        // Permission is checked before entering the busy scope, so an unauthorized save never
        // shows as busy.
        if (!CanEdit)
        {
            _snackbar.Add("You are not authorized to save company settings.", Severity.Warning);
            return;
        }
        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
                _snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                _snackbar.Add($"Save failed: {ex.Message}", Severity.Error);
            }
        });
        Notify();
    }

    private void Move(int delta)
    {
        if (CurrentCompany is null || !CanEdit || SelectedFolder is null) return;
        // A refused move, such as one past the end of its list, returns early without notifying.
        if (!JobFolderTree.Move(CurrentCompany.JobFolderTemplate, SelectedFolder, delta)) return;
        Notify();
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose() => _busy.OnChange -= Notify;
}

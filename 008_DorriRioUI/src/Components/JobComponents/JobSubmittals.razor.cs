using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Jobs;
using Dorririo.UI.ViewModels;
using Calteto.Repository;

namespace Dorririo.UI.Components.JobComponents;

public partial class JobSubmittals : IDisposable
{
    private const string AddIcon =
        "<g>\r\n  <path id=\"path1\" transform=\"rotate(0,12,12) translate(1.6,1.60032482147217) scale(0.65,0.65)  \" fill=\"#2735F5\" d=\"M12.126984,0L19.872009,0 19.872009,12.128 32,12.128 32,19.872999 19.872009,19.872999 19.872009,31.999 12.126984,31.999 12.126984,19.872999 0,19.872999 0,12.128 12.126984,12.128z\" />\r\n</g>";

    private const string DeleteIcon =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M2.0050016,10.291992L6.2790426,10.291992 6.2790426,28.350006 9.5599821,28.350006 9.5599821,10.291992 14.490027,10.291992 14.490027,28.350006 17.772981,28.350006 17.772981,10.291992 22.04696,10.291992 22.04696,32 2.0050016,32z M0,3.5249939L24.053,3.5249939 24.053,6.6329956 0,6.6329956z M6.5170182,0L17.535981,0 17.535981,2.8399963 6.5170182,2.8399963z\" /></svg>";

    private const string RefreshIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    /// <summary>Legacy screen-shaped entry; the workspace host uses the cascade.</summary>
    [Parameter] public IJobSubmittalsScreen Screen { get; set; }

    /// <summary>The workspace's cascading job view model.</summary>
    [CascadingParameter] public JobInfoViewModel WebVM { get; set; }

    /// <summary>
    /// Screen wins over the cascade; with neither one set, any member that reads VM throws.
    /// </summary>
    private IJobSubmittalsScreen VM => Screen ?? WebVM ??
        throw new InvalidOperationException("JobSubmittals needs a Screen or a cascading JobInfoViewModel.");

    /// <summary>The submittals in the active area filter — the tab badge counts
    /// and the data grid both show these.</summary>
    private IEnumerable<jobSubmittal> AreaScoped =>
        VM.Submittals?.Where(s => string.IsNullOrEmpty(VM.TabState.SubmittalArea) ||
                                  string.Equals(s.area?.Trim(), VM.TabState.SubmittalArea,
                                      StringComparison.OrdinalIgnoreCase)) ?? [];

    private List<jobSubmittal> Visible =>
        AreaScoped.Where(s => SubmittalFilters.Matches(s, VM.TabState.SubmittalFilter)).ToList();

    /// <summary>
    /// Counts use the area-scoped set, so each badge matches what its tab would show under the
    /// current area.
    /// </summary>
    private int Count(SubmittalFilter tab) => AreaScoped.Count(s => SubmittalFilters.Matches(s, tab));

    /// <summary>Every distinct area present on submittals, sorted — the area
    /// filter's value set (rendered only when non-empty).</summary>
    private List<string> Areas =>
        ((IEnumerable<jobSubmittal>?)VM.Submittals ?? [])
            .Select(s => s.area?.Trim() ?? string.Empty)
            .Where(a => a.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(a => a, StringComparer.OrdinalIgnoreCase)
            .ToList();

    private jobSubmittal _current;

    /// <summary>One open on screen at a time.</summary>
    private bool _opening;

    /// <summary>The shared multi-select model: MudDataGrid's multi-select state for
    /// rendering, mirrored to the VM so bulk actions and the cross-tab lens work.</summary>
    private HashSet<jobSubmittal> _selected = [];

    private void SetFilter(SubmittalFilter tab)
    {
        VM.TabState.SubmittalFilter = tab;
        // A new stage filter can hide selected rows, so the selection is dropped to keep bulk
        // delete from reaching rows that are no longer visible.
        _selected = [];
        VM.TabState.SelectedSubmittalIds.Clear();
    }

    private void OnAreaChanged(ChangeEventArgs e)
    {
        // A null value, or the "All areas" option with its empty value, clears the area filter.
        VM.TabState.SubmittalArea = e.Value?.ToString() ?? string.Empty;
        _selected = [];
        VM.TabState.SelectedSubmittalIds.Clear();
    }

    private static readonly SubmittalFilter[] Tabs =
    [
        SubmittalFilter.Active, SubmittalFilter.All, SubmittalFilter.InReview,
        SubmittalFilter.NeedsRev, SubmittalFilter.AtReviewer, SubmittalFilter.OnHold,
        SubmittalFilter.Approved, SubmittalFilter.Void,
    ];

    protected override void OnInitialized() => VM.OnChange += OnVMChanged;

    protected override void OnParametersSet()
    {
        // Rehydrate the grid selection after an auto-refresh reloads the VM's
        // submittal set (the persisted ids survive, the component instances don't).
        if (VM.Submittals == null) return;
        // Rebuild the selection from the persisted ids against the current instances; a set kept
        // from before a reload would hold stale objects that the grid no longer matches by
        // reference.
        _selected = VM.Submittals
            .Where(s => VM.TabState.SelectedSubmittalIds.Contains(s.Id))
            .ToHashSet();
    }

    /// <summary>Opens the submittal queued in PendingSubmittalId once the set is loaded.</summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The _opening check defers the queued id while a dialog is up; the id stays queued and is
        // picked up on a later render once the dialog closes.
        if (VM.PendingSubmittalId is { } id && VM.Submittals is { } all && !_opening)
        {
            var pending = all.FirstOrDefault(s => s.Id == id);
            // Cleared before awaiting, so a render during the dialog cannot open the same
            // submittal a second time. An id with no match is dropped silently.
            VM.PendingSubmittalId = null;
            if (pending != null) await OpenAsync(pending);
        }
    }

    /// <summary>Grid selection changed — mirror it into the VM (bulk scope + cross-tab).</summary>
    private void OnSelectedChanged(HashSet<jobSubmittal> set)
    {
        _selected = set;
        VM.TabState.SelectedSubmittalIds.Clear();
        foreach (var s in set) VM.TabState.SelectedSubmittalIds.Add(s.Id);
    }

    /// <summary>Click-to-edit: open on a row click but not a modifier-click.</summary>
    private Task OnRowClick(DataGridRowClickEventArgs<jobSubmittal> args)
    {
        var e = args.MouseEventArgs;
        // A modifier-click is left to the grid's multi-select; opening the dialog here would fight
        // the selection gesture.
        if (e.CtrlKey || e.MetaKey || e.ShiftKey) return Task.CompletedTask;
        return OpenAsync(args.Item);
    }

    /// <summary>Enter opens the focused submittal's dialog.</summary>
    private Task OnGridKeyDown(KeyboardEventArgs e) =>
        e.Key == "Enter" && _current != null ? OpenAsync(_current) : Task.CompletedTask;

    private Task AddAsync() => OpenAsync(null);

    /// <summary>Opens the submittal dialog and acts on the result: when the dialog
    /// hands back a submittal (a new revision), that one opens next.</summary>
    private async Task OpenAsync(jobSubmittal existing)
    {
        // A second open while a dialog is up is ignored, which keeps one dialog on screen.
        if (_opening) return;
        var model = VM.CreateSubmittalDialog(existing);
        // A null model means the VM declined to open this submittal, so nothing is shown and the
        // selection is left as it is.
        if (model == null) return;
        jobSubmittal opened = null;
        _opening = true;
        try
        {
            var options = JobSubmittalDialog.Options();
            var dialog = await DialogService.ShowAsync<JobSubmittalDialog>(model.Heading,
                new DialogParameters<JobSubmittalDialog> { { d => d.Model, model } }, options);
            var result = await dialog.Result;
            opened = result?.Data as jobSubmittal;
        }
        finally { _opening = false; }

        // Selection ids are cleared after any dialog, but _selected is rebuilt only in
        // OnParametersSet, so the grid can still show rows as checked until that runs.
        VM.TabState.SelectedSubmittalIds.Clear();
        StateHasChanged();
        // Each returned revision opens the next dialog, so the chain runs until a dialog closes
        // without handing back a submittal.
        if (opened != null) await OpenAsync(opened); // + Revision: jump to the successor
    }

    /// <summary>Deletes the marked submittals — the toolbar's Delete, for mouse-first
    /// users. Per the MVVM paved path the destructive logic lives in the VM
    /// (DeleteSubmittals); the component only marks the rows and refreshes its view.</summary>
    private void DeleteSelected()
    {
        // Victims are resolved against VM.Submittals, so a selected row that is no longer in the
        // set is not passed to the VM.
        var victims = MudDataGridSelection.ForDelete(_selected, null, VM.Submittals).ToList();
        if (victims.Count == 0) return;
        VM.DeleteSubmittals(victims);
        // The VM removed what it deleted (one message); keep the unremoved selection.
        _selected = MudDataGridSelection.KeepRemaining(victims, VM.Submittals, null);
        VM.TabState.SelectedSubmittalIds.Clear();
        foreach (var s in _selected) VM.TabState.SelectedSubmittalIds.Add(s.Id);
    }

    /// <summary>The screen VM notifies on async loads — re-render to pick up the data.</summary>
    private void OnVMChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Unsubscribing keeps the VM from calling back into a disposed component.
    /// </summary>
    public void Dispose() => VM.OnChange -= OnVMChanged;
}

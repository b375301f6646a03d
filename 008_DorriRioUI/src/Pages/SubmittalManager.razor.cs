/*
 * A Blazor page that hands searching, creating, saving, deleting, attaching and downloading to its
 * view model, keeping only the grid's checked rows and the filter popover flag itself. The current
 * row lives on the view model through Selected, while _selected holds the grid's multi-selection.
 * Each search path clears both before querying, so no rows from an earlier result stay selected.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;
using Calteto.Tools;

namespace Dorririo.UI.Pages;

/// <summary>
/// Manage submittals for jobs. Supports searching by job number, sent-by name, description,
/// notes, status and date range, and attaching files to each submittal.
/// </summary>
[Authorize]
[Route("/jobs/submittals")]
public partial class SubmittalManager : InjectedViewModelComponentBase<SubmittalManagerViewModel>
{
    [Inject] public required ISnackbar Snackbar { get; set; }
    [Inject] public required IDialogService DialogService { get; set; }

    /// <summary>
    /// Replaced whole by OnSubmittalsSelected rather than changed in place.
    /// </summary>
    private HashSet<jobSubmittal> _selected = new();

    private jobSubmittal? Selected { get => VM.Selected; set => VM.Selected = value; }

    private void OnSubmittalsSelected(HashSet<jobSubmittal> items) => _selected = items;

    // Largest file accepted per attachment.
    private const long MaxFileBytes = 25L * 1024 * 1024;

    /// <summary>
    /// ApplyFiltersAndClose hides the popover only after its search completes.
    /// </summary>
    private bool showFilterPopover;

    private string SearchText { get => VM.SearchText; set => VM.SearchText = value; }

    protected override async Task OnInitializedAsync() => await VM.LoadAsync();

    private Task SearchSubmittals()
    {
        ClearSelection();
        return VM.SearchAsync();
    }

    private void ClearSelection()
    {
        _selected = new HashSet<jobSubmittal>();
        Selected = null;
    }

    private Task SaveSubmittals() => VM.SaveAsync();

    private async Task ApplyFiltersAndClose()
    {
        ClearSelection();
        await VM.SearchAsync();
        showFilterPopover = false;
    }

    private async Task ClearFilters()
    {
        ClearSelection();
        // Filters go back to their defaults before the search, so the query runs on the default
        // values.
        VM.ResetFiltersToDefault();
        await VM.SearchAsync();
    }

    private Task ClearAllFilters() => ClearFilters();

    private async Task OnSearchKeyUp(KeyboardEventArgs e)
    {
        if (e.Key == "Enter")
        {
            ClearSelection();
            await VM.SearchAsync();
        }
    }

    private async Task NewSubmittal()
    {
        var created = await VM.CreateAsync();
        // A null result from CreateAsync leaves the current selection as it was.
        if (created is not null)
            Selected = created;
    }

    private async Task DeleteSelected()
    {
        var targets = MudDataGridSelection.ForDelete(_selected, Selected, VM.Submittals);
        // With no targets there is nothing to delete, so no dialog is shown.
        if (targets.Count == 0) return;

        var confirmed = await DialogService.ShowMessageBoxAsync(
            "Delete Submittal",
            targets.Count == 1
                ? "Are you sure you want to delete the selected submittal?"
                : $"Are you sure you want to delete {targets.Count} selected submittals?",
            yesText: "Delete",
            cancelText: "Cancel");
        // Closing the box without choosing gives null, which is treated like Cancel.
        if (confirmed != true) return;

        // Each delete is awaited before the next starts.
        foreach (var doc in targets)
            await VM.DeleteAsync(doc);

        var remaining = MudDataGridSelection.KeepRemaining(targets, VM.Submittals);
        _selected = remaining;
        // Becomes null when no submittals remain.
        Selected = remaining.FirstOrDefault();
    }

    private async Task AttachFiles(jobSubmittal doc, InputFileChangeEventArgs e)
    {
        // Passing FileCount keeps GetMultipleFiles from throwing on a large pick, and Take(10)
        // then caps it: picking 12 files attaches the first 10 and drops the last 2 without
        // notice.
        foreach (var file in e.GetMultipleFiles(e.FileCount).Take(10))
        {
            try
            {
                // A file over 25 MiB (26,214,400 bytes) makes the stream throw IOException, which
                // is caught below so the other files are still attached.
                await using var stream = file.OpenReadStream(maxAllowedSize: MaxFileBytes);
                await VM.AttachAsync(doc, file.Name, stream);
            }
            catch (IOException ex)
            {
                Snackbar.Add($"Error attaching file: {ex.Message}", Severity.Error);
            }
        }
    }

    private Task Download(Attachment file) => VM.DownloadAsync(file);
}

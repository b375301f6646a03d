using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Tasks;
using Calteto.Repository;

namespace DorriRio.Blazor;

public partial class TaskKanban : ViewModelComponentBase<ITaskWorkbench>
{
    private MudDropContainer<ITaskRow>? _board;

    private IDocument? ParentDocument => VM?.ParentDocument;
    private bool Editable => VM?.IsEditable ?? false;

    // Changes whenever a task's column (bucket) changes, so the drop zones
    // re-place their cards into the correct columns after a recategorisation.
    private static string BoardKey(IEnumerable<ITaskRow> tasks) =>
        string.Join("|", tasks.Select(task => TaskBuckets.ZoneKey(task.Bucket)));

    private bool InZone(ITaskRow item, string zone) => TaskBuckets.InZone(item.Bucket, zone);

    /// <summary>
    /// Leading spaces keep the optional classes separated, e.g. a selected completed card gives
    /// "tasks-kanban-card tasks-kanban-selected tasks-completed".
    /// </summary>
    private string CardClass(ITaskRow item)
    {
        // Reference equality with the selected task, so only the exact row instance set in Open is
        // highlighted, not an equal copy.
        var selected = VM?.SelectedTask == item ? " tasks-kanban-selected" : string.Empty;
        var completed = item.Completed ? " tasks-completed" : string.Empty;
        return "tasks-kanban-card" + selected + completed;
    }

    protected override void OnViewModelChanged()
    {
        // Re-render the board when the tasks are reloaded while the tab is visible.
        if (VM != null) Observe(VM.TaskSource, true);
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // Align the drag item-previews after every interactive render. A render is
        // what re-adds the cards Blazor put back into a column for a server update,
        // so by the next frame the previews are in place regardless of how the drop
        // layout was computed. No-op on the initial (server-prerendered) render.
        if (!firstRender) _board?.Refresh();
    }

    [Inject] private IDialogService DialogService { get; set; } = null!;

    private async Task Open(ITaskRow item)
    {
        if (VM == null) return;
        // Set before the dialog opens so the card is already highlighted while it is edited.
        VM.SelectedTask = item;
        var parameters = new DialogParameters<TaskEditDialog>
        {
            { dialog => dialog.Item, item },
            { dialog => dialog.Manager, VM },
            { dialog => dialog.ParentDocument, ParentDocument },
        };
        var options = TaskEditorDialog.Options();
        // Backdrop clicks, Escape and the close button are all turned off, so the dialog can only
        // be left through its own controls.
        var dialogOptions = new DialogOptions
        {
            BackdropClick = false,
            CloseOnEscapeKey = false,
            CloseButton = false,
            FullWidth = options.FullWidth,
            MaxWidth = options.MaxWidth,
        };
        await DialogService.ShowAsync<TaskEditDialog>(TaskDialogHeading.Title(item.Description), parameters, dialogOptions);
    }

    /// <summary>
    /// With no view model the drop is ignored and the card stays where the container renders it.
    /// </summary>
    private Task OnDropped(MudItemDropInfo<ITaskRow> info)
    {
        return VM == null
            ? Task.CompletedTask
            : TaskKanbanDrop.TryMoveAsync(VM, info.Item, info.DropzoneIdentifier);
    }

    /// <summary>
    /// Completion goes through the subtask rule; the callback receives the number of affected
    /// subtasks and asks the user before they change.
    /// </summary>
    private Task SetCompleted(ITaskRow row, bool completed)
    {
        return TaskSubtaskCompletion.ApplyCheckedAsync(
            row,
            completed,
            count => TaskSubtaskCompletion.ConfirmAsync(DialogService, count));
    }

}

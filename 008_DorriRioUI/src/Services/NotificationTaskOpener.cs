using Cards.Documents;

using Microsoft.Extensions.DependencyInjection;

using MudBlazor;

using DorriRio.Blazor;

using Dorririo.UI.Components;
using Dorririo.UI.Tasks;

namespace Dorririo.UI.Services;

// Opens a notification's task in the task edit dialog. The dialog cannot be
// closed by a backdrop click, the escape key or a header close button.
public sealed class NotificationTaskOpener : INotificationTaskOpener
{
    private readonly IServiceProvider _services;
    private readonly IDialogService   _dialogs;

    public NotificationTaskOpener(IServiceProvider services, IDialogService dialogs)
    {
        _services = services;
        _dialogs  = dialogs;
    }

    public async Task OpenAsync(TaskItem task)
    {
        // The workbench is disposed only after the dialog closes, because the dialog uses it while
        // it is open.
        using var manager = await WebTaskWorkbench.ForTaskAsync(_services, task);
        // Single throws unless the workbench for one task holds exactly one row.
        var row = manager.Rows.Single();

        // Every casual way of closing is turned off, so the dialog closes only through its own
        // actions.
        var options = TaskEditorDialog.Options() with
        {
            BackdropClick  = false,
            CloseOnEscapeKey = false,
            CloseButton    = false
        };

        var parameters = new DialogParameters<TaskEditDialog>
        {
            { dialog => dialog.Item,    row },
            { dialog => dialog.Manager, manager }
        };

        var title  = TaskDialogHeading.Title(row.Description);
        var dialog = await _dialogs.ShowAsync<TaskEditDialog>(title, parameters, options);
        // Waiting for the result keeps the manager alive until the user closes the dialog.
        await dialog.Result;
    }
}

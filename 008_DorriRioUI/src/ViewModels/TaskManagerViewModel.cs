/*
 * Task manager page view model: a WebTaskWorkbench built with WebTaskKind.All and three null
 * arguments, adding no behaviour of its own.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.UI.Tasks;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>Web task manager ViewModel listing all task kinds.</summary>
public class TaskManagerViewModel : WebTaskWorkbench
{
    public TaskManagerViewModel(
        TaskItemService taskService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
        : base(taskService, busy, snackbar, locator, WebTaskKind.All, null, null, null)
    {
    }
}

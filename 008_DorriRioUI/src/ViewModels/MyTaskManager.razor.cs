/*
 * Task workbench fixed to the signed-in user's own tasks by passing WebTaskKind.Mine to the base.
 */
using Cards.Services;
using MudBlazor;
using Dorririo.UI.Tasks;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>Signed-in user's tasks workbench (filter <c>mine</c>).</summary>
public class MyTaskManagerViewModel : WebTaskWorkbench
{
    public MyTaskManagerViewModel(
        TaskItemService taskService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
        : base(taskService, busy, snackbar, locator, WebTaskKind.Mine)
    {
    }
}

/*
 * Follow-up task page whose behaviour all comes from WebTaskWorkbench, configured here only by
 * passing WebTaskKind.FollowUp with the services.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.UI.Tasks;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class FollowupTasksViewModel : WebTaskWorkbench
{
	public FollowupTasksViewModel(TaskItemService taskService, BusyService busy, ISnackbar snackbar, ILocator locator)
		: base(taskService, busy, snackbar, locator, WebTaskKind.FollowUp)
	{
	}
}

/*
 * Task list view model, built on TaskManagerViewModelBase, whose tasks are fetched with
 * FindCreatedByNotAssignedToTasks for the current user's Id. A new task is stamped with its
 * creation time, a description and its creator, then stored, added and selected.
 */
using Cards.Authentication.Client;
using Cards.Documents;
using Cards.Services;

using Calteto.Repository;
using Calteto.Tools;
using System.Runtime.Versioning;

using Dorririo.UI.Tasks;

namespace DorriRio.Tasks
{
    public class FollowupTasksViewModel : TaskManagerViewModelBase
    {
        [SupportedOSPlatform("Windows")]
        public FollowupTasksViewModel(TaskItemService service, TMessenger msgr, IUserLinkService users, IAttachmentService aservice) : base(service, msgr, users, aservice)
        {
            ClearParameters();
        }

        public override void ClearParameters()
        {
            base.ClearParameters();
        }

        public override string DisplayName => "Follow up Tasks";

        public override async Task NewTaskAsync()
        {
            var ntask = TaskPriority.CreateNewTask();

            ntask.SetAsNew();
            ntask.DateCreated = System.DateTime.Now;
            ntask.Description = "New Task";
            ntask.CreatedBy = User();

            // Keeps the instance StoreNew returns, so the list holds the stored object rather than
            // the one built here.
            ntask = Repository.StoreNew(ntask);

            AddAndSelectNewTask(ntask);
        }

        protected override async Task FindTasksAsync(TaskQueryParameters p, bool refresh = false)
        {
            // With refresh set, the fetched tasks are appended to the list; otherwise they replace
            // it.
            var tasks = await _taskService.FindCreatedByNotAssignedToTasks(p, User().Id);
            
            if (refresh)
            {
                AddTasks(tasks);
            }
            else
            {
                SetTasks(tasks);
            }

        }
    }
}

/*
 * Shows a single task in the task manager view: ShowTask keeps its id and makes it the only,
 * selected row, and later searches reload that task by id.
 */
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;
using DevExpress.Mvvm;
using Calteto.Tools;

namespace DorriRio.Tasks
{
    public sealed class NotificationTaskViewModel : TaskManagerViewModelBase
    {
        private TaskItemService _taskItemService;
        private string? _taskId;
        private bool _disposed;

        public NotificationTaskViewModel(TaskItemService service, TMessenger msgr, IUserLinkService users,
                                         IAttachmentService aservice) : base(service, msgr, users, aservice)
        {
            _taskItemService = service;
        }

        public override string DisplayName => "Task";

        protected override Task InitActiveTasksAsync() => Task.CompletedTask;

        public void ShowTask(TaskItem task)
        {
            // Kept so FindTasksAsync reloads this task; before ShowTask runs, searches change
            // nothing.
            _taskId = task.Id;
            SetTasks(new[] { task });
            SelectedItem = Tasks.FirstOrDefault(row => row.Id == task.Id);
        }

        protected override async Task FindTasksAsync(TaskQueryParameters parameters, bool refresh = false)
        {
            if (_taskId is null) 
                return;

            var task = await _taskItemService.LoadAsync(_taskId, default);
            // If the task no longer loads, the list is emptied instead of keeping a stale row.
            SetTasks(task == null ? [] : [task]);
        }

        public override void Dispose()
        {
            // Makes repeated Dispose calls release resources and dispose the base only once.
            if (_disposed)
                return;
            _disposed = true;
            ReleaseOwnedResources();
            base.Dispose();
        }
    }
}

using Cards.Documents;
using Cards.Micro;
using Cards.Services;
using CommunityToolkit.Mvvm.Input;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Dorririo.UI.Tasks;
using System.Data;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Tasks;

/// <summary>
/// Lists only the sub-tasks of ParentTask. With no parent the list is an empty set.
/// </summary>
public class SubTaskManagerViewModel : TaskManagerViewModelBase {
    TaskItemVM? _parentTask;
    bool _disposed;

    [SupportedOSPlatform("Windows")]
    public SubTaskManagerViewModel(TaskItemService service, TMessenger msgr,
        IUserLinkService users,
        Cards.Services.IAttachmentService aservice) : base(service, msgr, users, aservice) {
    }

    public override void ClearParameters() {
        base.ClearParameters();
        // This runs after the base reset, so Active always ends up false here, whatever the base
        // sets.
        Parameters.Active = false;
    }

    public override void Dispose() {
        // Dispose can be called repeatedly. Owned resources are released once, before the base
        // disposes.
        if (_disposed) {
            return;
        }

        _disposed = true;
        ReleaseOwnedResources();
        base.Dispose();
    }

    public TaskItemVM? ParentTask {
        set {
            _parentTask = value;
            // Assigning a parent reloads the list at once. A null parent clears it.
            LoadSubTasks();
        }
        get => _parentTask;
    }

    async Task LoadSubTasks() {
        if (_parentTask == null) Tasks = Calteto.Repository.DocumentSet<TaskItemVM>.Empty();
        else await FindTasksAsync(Parameters);
    }

    protected override async Task InitActiveTasksAsync() {
        // The delay starts before the search, so this call takes at least 500 ms.
        var t1 = Task.Delay(500);
        Parameters = new TaskQueryParameters {
            Active = true,
            ActiveDays = 1,
        };
        FindTasks();
        await t1;
    }

    public override string DisplayName => "Sub Tasks";

    public override async Task NewTaskAsync() {
        if (ParentTask == null) return;
        var task = TaskPriority.CreateNewTask();
        task.SetAsNew();
        task.DateCreated = DateTime.Now;
        task.Description = "New Task";
        task.CreatedBy = (UserLink)User();
        task.parentId = ParentTask.Id;
        
        task = Repository.StoreNew(task);
        AddAndSelectNewTask(task);
    }

    protected override async Task FindTasksAsync(TaskQueryParameters p, bool refresh = false) {
        // Without a parent nothing is fetched and the current list stays as it is.
        if (_parentTask == null) return;
        var tasks = await _taskService.FindSubTasks(p, _parentTask.Id);
        if (refresh) AddTasks(tasks);
        else {
            // Unsaved local tasks for this parent (new or changed) win over fetched copies with
            // the same Id, so a reload keeps local edits. A refresh only adds the fetched tasks.
            var pending = Repository.NewItems<TaskItem>()
                .Concat(Repository.Items<TaskItem>().Where(task => task.HasChanges()))
                .Where(task => task.parentId == _parentTask.Id)
                .ToList();

            var pendingIds = pending.Select(task => task.Id)
                .ToHashSet();

            var merged = pending.Concat(tasks.Where(task => !pendingIds.Contains(task.Id)));
            SetTasks(merged);
        }
    }
}

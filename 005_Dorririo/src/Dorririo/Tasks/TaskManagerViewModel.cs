using Cards.Documents;
using Cards.Micro;
using Cards.Services;
using CommunityToolkit.Mvvm.Input;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Dorririo.UI.Tasks;
using System.Runtime.Versioning;
using System.Windows;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Tasks;

/// <summary>
/// Unlike the sub-task view, new tasks here need no parent and get a due date.
/// </summary>
public class TaskManagerViewModel : TaskManagerViewModelBase {

    public TaskManagerViewModel(TaskItemService service, TMessenger msgr,
        IUserLinkService users,
        Cards.Services.IAttachmentService aservice) :
        base(service, msgr, users, aservice) {
    }

    public override string DisplayName => "Task Manager";

    // New task
    public override async Task NewTaskAsync() {
        var task = TaskPriority.CreateNewTask();
        task.SetAsNew();
        task.DateCreated = DateTime.Now;
        // Due one day after creation, e.g. created Monday 14:30, due Tuesday 14:30.
        TaskDue.Write(task, DateTime.Now.AddDays(1), true);
        task.Description = "New Task";
        task.CreatedBy = (UserLink)User();
        // The instance returned by StoreNew replaces the local one before it is added and
        // selected.
        task = Repository.StoreNew(task);
        AddAndSelectNewTask(task);
    }
}

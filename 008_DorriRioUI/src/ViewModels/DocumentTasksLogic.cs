using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Tasks;
using Calteto.Repository;

namespace Dorririo.ViewModels.Tasks;

/// <summary>The tasks of one document: finding those glued to it and starting a new one there.</summary>
public class DocumentTasksLogic(TaskItemService tasks)
{
    /// <summary>The document's active tasks that are not private.</summary>
    public Task<IEnumerable<TaskItem>> FindTasksAsync(IDocument document) =>
        tasks.FindNonPrivateTasks(new TaskQueryParameters { GlueId = document.Id });

    /// <summary>
    /// A new task created by the current user with no due date, glued to the document (to its job
    /// when it is a job) and stored as new in the repository.
    /// </summary>
    public TaskItem CreateNewTask(IRepository repository, ILocator locator, IDocument document)
    {
        var task = TaskPriority.CreateNewTask();
        task.SetAsNew(locator);
        task.DateCreated = DateTime.Now;
        TaskDue.Clear(task);
        task.Description = "New Task";
        task.CreatedBy = locator.Current.CurrentUser();
        if (JobTaskGlue.IsJob(document))
            JobTaskGlue.GlueNewTask(task, document, locator);
        else
            task.GlueToDoc(document, locator);
        return repository.StoreNew(task);
    }
}

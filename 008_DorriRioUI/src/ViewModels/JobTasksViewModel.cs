/*
 * Holds the task list for one job document and the task the user has picked, and loads, adds and
 * deletes tasks through DocumentTasksLogic and a repository supplied by the caller. BindAsync must
 * run first. Until it sets the document and repository, loading yields an empty list and adding or
 * deleting does nothing. Every list or selection change, and every busy-state change relayed from
 * BusyService, raises OnChange so the view can re-render. Dispose removes the BusyService
 * subscription.
 */
using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Dorririo.ViewModels;
using Dorririo.ViewModels.Tasks;
using Calteto.Blazor;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

public class JobTasksViewModel : IDisposable
{
    private readonly DocumentTasksLogic _logic;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    private job? _document;
    private IRepository? _repository;
    private List<Cards.Documents.TaskItem> _tasks = new();
    private Cards.Documents.TaskItem? _selectedTask;

    public JobTasksViewModel(
        DocumentTasksLogic logic,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
    {
        _logic = logic;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        // Relays busy-state changes so IsBusy bindings refresh. Dispose undoes this, otherwise
        // BusyService keeps calling Notify on a discarded view model.
        _busy.OnChange += Notify;
    }

    public event Action? OnChange;

    public IReadOnlyList<Cards.Documents.TaskItem> Tasks => _tasks;

    public bool IsBusy => _busy.IsBusy;

    public Cards.Documents.TaskItem? SelectedTask
    {
        get => _selectedTask;
        set
        {
            // Reassigning the same instance skips the notification and avoids a redundant
            // re-render.
            if (ReferenceEquals(_selectedTask, value)) return;
            _selectedTask = value;
            Notify();
        }
    }

    public async Task BindAsync(job document, IRepository repository)
    {
        _document = document;
        _repository = repository;
        // Sets the field directly rather than through SelectedTask, so no extra notification fires
        // here; FindTasksAsync notifies once it finishes.
        _selectedTask = null;
        await FindTasksAsync();
    }

    public Task FindTasksAsync() => _busy.While(async () =>
    {
        // Without a bound document the list is emptied instead of being queried.
        if (_document == null)
        {
            _tasks = new();
            Notify();
            return;
        }
        try
        {
            var result = await _logic.FindTasksAsync(_document);
            _tasks = result.ToList();
            _repository?.StoreItems(_tasks);
        }
        catch (Exception ex)
        {
            // On failure the list is emptied rather than keeping the tasks of a previously bound
            // job.
            _snackbar.Add("Error loading tasks: " + ex.Message, Severity.Error);
            _tasks = new();
        }
        Notify();
    });

    public async Task NewTaskAsync()
    {
        if (_document == null || _repository == null) return;
        // No task is created when there is no current user.
        if (_locator.Current.CurrentUser() == null) return;

        var task = _logic.CreateNewTask(_repository, _locator, _document);
        // New tasks start at importance 2.
        task.Importance = 2;
        _tasks.Add(task);
        SelectedTask = task;
        Notify();

        // The new task stays in the local list and stays selected even when CanEditTasks refuses;
        // it is only saved immediately when editing is allowed.
        if (!ManagerSaveLogic.CanEditTasks(_locator)) return;
        try
        {
            await _repository.SaveChanges([task]);
        }
        catch (Exception ex)
        {
            _snackbar.Add("Could not save the task: " + ex.Message, Severity.Error);
        }
    }

    public void DeleteSelectedTask()
    {
        // Both the missing-repository case and the no-selection case return here; the error
        // message appears only when a task is selected but no repository is bound.
        if (_repository == null || SelectedTask == null)
        {
            if (SelectedTask != null)
                _snackbar.Add("Could not delete task " + SelectedTask.Description + ".", Severity.Error);
            return;
        }

        var task = SelectedTask;
        try
        {
            _repository.Delete(task);
            // The repository delete is issued before the list removal. If the task is not in the
            // list, an error shows and the selection is kept.
            if (!_tasks.Remove(task))
            {
                _snackbar.Add("Could not delete task " + task.Description + ".", Severity.Error);
                return;
            }
            SelectedTask = null;
            Notify();
        }
        catch (Exception ex)
        {
            _snackbar.Add("Could not delete task " + task.Description + ": " + ex.Message, Severity.Error);
        }
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}

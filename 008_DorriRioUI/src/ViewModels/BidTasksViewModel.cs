/*
 * Keeps the task list for one bound bid document, the selected task, and the creation and deletion
 * of tasks. It raises OnChange after each change so listeners can refresh. BindAsync must run
 * first: until a document is bound the list loads empty, and until a repository is bound creating
 * and deleting do nothing. Loading runs through the shared BusyService, and its change events are
 * forwarded through OnChange until Dispose detaches them.
 */
using MudBlazor;
using Cards.Documents;
using Cards.Services;
using Dorririo.UI.Tasks;
using Calteto.Blazor;
using Calteto.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Workbench on a single bid: list its tasks, select one, create a new one, delete.
/// </summary>
public class BidTasksViewModel : IDisposable
{
    private readonly TaskItemService _taskService;
    private readonly BusyService _busy;
    private readonly ISnackbar _snackbar;
    private readonly ILocator _locator;

    /// <summary>
    /// Both stay null until BindAsync runs, and NewTaskAsync and DeleteSelectedTask check them
    /// before touching anything.
    /// </summary>
    private bid? _document;
    private IRepository? _repository;
    private List<TaskItem> _tasks = new();
    private TaskItem? _selectedTask;

    public BidTasksViewModel(TaskItemService taskService, BusyService busy, ISnackbar snackbar, ILocator locator)
    {
        _taskService = taskService;
        _busy = busy;
        _snackbar = snackbar;
        _locator = locator;
        // Busy-state changes are forwarded as OnChange so IsBusy readers refresh. Dispose must
        // remove this handler, or the busy service keeps this instance reachable.
        _busy.OnChange += Notify;
    }

    public event Action? OnChange;

    public IReadOnlyList<TaskItem> Tasks => _tasks;

    public bool IsBusy => _busy.IsBusy;

    public TaskItem? SelectedTask
    {
        get => _selectedTask;
        set
        {
            if (ReferenceEquals(_selectedTask, value)) return;
            _selectedTask = value;
            Notify();
        }
    }

    public async Task BindAsync(bid document, IRepository repository)
    {
        _document = document;
        _repository = repository;
        // This sets the field, not the property, so clearing the selection raises no separate
        // OnChange before the reload notifies.
        _selectedTask = null;
        await FindTasksAsync();
    }

    public Task FindTasksAsync() => _busy.While(async () =>
    {
        if (_document is null)
        {
            _tasks = new List<TaskItem>();
            Notify();
            return;
        }

        try
        {
            var parameters = new TaskQueryParameters { GlueId = _document.Id };
            // Only tasks glued to this bid's Id are requested. A failure below shows a snackbar
            // and leaves an empty list rather than the old one.
            _tasks = (await _taskService.FindTasks(parameters)).ToList();
        }
        catch (Exception ex)
        {
            _snackbar.Add($"Error loading tasks: {ex.Message}", Severity.Error);
            _tasks = new List<TaskItem>();
        }
        Notify();
    });

    /// <summary>Create a new task, glue it to the bid, and select it.</summary>
    public async Task NewTaskAsync()
    {
        if (_document is null || _repository is null) return;
        var user = _locator.Current.CurrentUser();
        // Without a current user nothing is created, because the new task records its creator.
        if (user is null) return;

        var item = TaskPriority.CreateNewTask();
        item.SetAsNew();
        item.DateCreated = DateTime.Now;
        item.Description = "New Task";
        item.CreatedBy = user;
        item.GlueToDoc(_document, _locator);
        _repository.StoreNew(item);

        // The new task is added to the local list directly, without reloading from the service.
        _tasks.Add(item);
        SelectedTask = item;
        Notify();
    }

    /// <summary>Delete the selected task from the repository and the list.</summary>
    public void DeleteSelectedTask()
    {
        if (_repository is null || SelectedTask is null)
        {
            if (SelectedTask is not null)
                _snackbar.Add($"Could not delete task {SelectedTask.Description}.", Severity.Error);
            return;
        }

        var item = SelectedTask;
        try
        {
            _repository.Delete(item);
            // This runs after the repository delete. If the task is missing from the local list,
            // the error is shown and the selection stays set.
            if (!_tasks.Remove(item))
            {
                _snackbar.Add($"Could not delete task {item.Description}.", Severity.Error);
                return;
            }

            SelectedTask = null;
            Notify();
        }
        catch (Exception ex)
        {
            _snackbar.Add($"Could not delete task {item.Description}: {ex.Message}", Severity.Error);
        }
    }

    private void Notify() => OnChange?.Invoke();

    public void Dispose()
    {
        _busy.OnChange -= Notify;
    }
}

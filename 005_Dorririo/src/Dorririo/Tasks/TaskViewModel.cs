/*
 * Holds one task and its view model, taken either from a task passed in and stored in the
 * repository or from NewTask, which creates and stores a fresh task.
 */
using Cards.Documents;
using Cards.Services;
using Calteto.Repository;

namespace DorriRio.Tasks;

public class TaskViewModel : CardsViewModelBase, ICreateTasks
{
	TaskItem _task;
    TaskItemVM? _taskVM;

    public TaskViewModel(TaskItem task, ILocator loc) : base(loc)
	{
        _task = Repository.StoreItem(task);
        _taskVM = loc.ResolveVM<TaskItemVM>(_task);
	}

    /// <summary>
    /// With this constructor, _task and _taskVM stay unset until NewTask is called.
    /// </summary>
    public TaskViewModel(ILocator loc) : base(loc)
    {
    }

	public void NewTask()
	{
        var t = this.CreateTask(Locator);
		_task = Repository.StoreNew(t);
		_taskVM = Locator.ResolveVM<TaskItemVM>(_task);
        // All three properties are raised because each of them reads the replaced fields.
        RaisePropertyChanged(nameof(Task));
        RaisePropertyChanged(nameof(TaskVM));
        RaisePropertyChanged(nameof(Tasks));
    }

    /// <summary>
    /// Wraps the single view model in a one-element sequence, so it yields one null entry while no
    /// task is set.
    /// </summary>
    public IEnumerable<TaskItemVM?> Tasks => [_taskVM];

    public TaskItem Task => _task;
    public TaskItemVM? TaskVM => _taskVM;

    public override string DisplayName => "Task Edit";
}

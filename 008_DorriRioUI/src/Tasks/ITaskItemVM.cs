using Cards.Documents;

namespace Dorririo.UI.Tasks;

/// <summary>
/// A task as the task screens show it, whatever view model wraps the TaskItem: its text, people,
/// dates, completion and glue.
/// </summary>
public interface ITaskItemVM : IGlueableVM, IHaveAttachments, ITaskItem
{
}

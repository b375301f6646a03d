using Cards.Documents;

namespace Dorririo.UI.Tasks;

/// <summary>
/// A task as the task screens show it, whatever view model wraps the TaskItem: its text, people,
/// dates, completion and glue.
/// </summary>
public interface ITaskItemVM : IGlueableVM, IHaveAttachments, ITaskItem
{
    string Description { get; set; }
    UserLink CreatedBy { get; set; }
    UserLink AssignedTo { get; set; }
    DateTime DateCreated { get; set; }
    DateTime? DateDue { get; set; }
    bool DueTimeSet { get; set; }
    bool Completed { get; set; }
    DateTime? CompletedOn { get; set; }
    UserLink CompletedBy { get; set; }
    string Bucket { get; set; }
    string Notes { get; set; }
}

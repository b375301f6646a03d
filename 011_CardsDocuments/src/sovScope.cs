/*
 * A scope document tied to a job and an SOV item, with a name, a start date and a list of tasks.
 * Each scopeTask holds a description, an assignee name and id, and a completion flag.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Calteto.Documents;
using Calteto.Repository;

namespace Cards.Documents;

[SyncGroup("JobInfo", "jobId", true)]
public class sovScope : TCalcDocument
{
    private ObservableDocumentCollection<scopeTask> tasks;
    private string sovItemId1;
    private string jobId1;
    private string scopeName;
    private DateTime startDate;

    public string ScopeName { get => scopeName; set => Set(ref scopeName, value); }

    public string jobId { get => jobId1; set => Set(ref jobId1, value); }

    public string sovItemId { get => sovItemId1; set => Set(ref sovItemId1, value); }

    public DateTime StartDate { get => startDate; set => Set(ref startDate, value); }

    public ObservableDocumentCollection<scopeTask> Tasks
    {
        get => tasks;
        set => Set(ref tasks, value);
    }

}

public class scopeTask : SubDocument
{
    /// <summary>
    /// Description is a plain auto-property, so changing it raises no property change.
    /// </summary>
    public string Description { get; set; }
    private string _assignedto;
    private string _assignedtoId;
    private bool complete;

    public string AssignedTo { get => _assignedto; set => Set(ref _assignedto, value); }
    public string AssignedToId { get => _assignedtoId; set => Set(ref _assignedtoId, value); }
    public bool Complete { get => complete; set => Set(ref complete, value); }

    /// <summary>
    /// Not serialized because it is built from the two stored fields. The getter makes a new link
    /// on each call, and a null value clears both fields before each change is raised.
    /// </summary>
    [JsonIgnore]
    public UserLink AssignedToLink
    {
        get => new UserLink { Id = AssignedToId, DisplayName = AssignedTo };
        set
        {
            Set(ref _assignedto, value?.DisplayName, nameof(AssignedTo));
            Set(ref _assignedtoId, value?.Id, nameof(AssignedToId));
            RaisePropertyChanged(nameof(AssignedToLink));
        }
    }
}

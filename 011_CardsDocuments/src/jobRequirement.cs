/*
 * Document describing one requirement on a job: its type, status, date, amount, notes, sort order
 * and active flag. It syncs under Jobs and under JobInfo keyed by jobId, with CardsAuth set to
 * Jobs. Enum list types for the type and status follow, along with a seed record carrying type,
 * description and notes.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

[SyncGroup("Jobs", true)]
[SyncGroup("JobInfo", "jobId", true)]
[CardsAuth("Jobs")]
public class jobRequirement : TDocument
{
    /// <summary>
    /// jobId, Description and Notes start as empty strings, while jobNumber starts null.
    /// </summary>
    private string _jobId = string.Empty;
    private string _jobNumber;
    private string _description = string.Empty;
    private JobRequirementType _requirementType;
    private JobRequirementStatus _status;
    private DateTime? _date;
    private string _notes = string.Empty;
    /// <summary>
    /// New requirements start active.
    /// </summary>
    private bool _isActive = true;
    private decimal? _amount;
    private double _sortNumber;

    /// <summary>
    /// Falls back to the requirement type's Display text when Description is empty.
    /// </summary>
    [JsonIgnore] public override string DisplayDescription => Description.NotEmpty() ? Description : RequirementType.Display();

    public string jobId
    {
        get => _jobId;
        set => Set(ref _jobId, value);
    }

    public string jobNumber
    {
        get => _jobNumber;
        set => Set(ref _jobNumber, value);
    }

    public string Description
    {
        get => _description;
        set => Set(ref _description, value);
    }

    /// <summary>
    /// Under System.Text.Json the type is written and read as the enum member name, not its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<JobRequirementType>))]
    public JobRequirementType RequirementType
    {
        get => _requirementType;
        set => Set(ref _requirementType, value);
    }

    public DateTime? Date
    {
        get => _date;
        set => Set(ref _date, value);
    }

    public JobRequirementStatus Status
    {
        get => _status;
        set => Set(ref _status, value);
    }

    public bool IsActive
    {
        get => _isActive;
        set => Set(ref _isActive, value);
    }

    public string Notes
    {
        get => _notes;
        set => Set(ref _notes, value);
    }

    public decimal? Amount
    {
        get => _amount;
        set => Set(ref _amount, value);
    }

    public double sortNumber
    {
        get => _sortNumber;
        set => Set(ref _sortNumber, value);
    }

}

public class JobRequirementTypeList : AutoEnumList<JobRequirementType>
{
}

public class JobRequirementStatusList : AutoEnumList<JobRequirementStatus>
{
}

/// <summary>
/// Immutable value type, so two seeds with the same type, description and notes compare equal.
/// </summary>
public readonly record struct JobRequirementSeed(JobRequirementType Type, string Description, string Notes);

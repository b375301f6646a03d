/*
 * Holds one reusable requirement row as a sub-document that can be copied onto a new job. Every
 * setter goes through Set, so each edit follows the base class's change-tracking path.
 */
namespace Cards.Documents;

using System;
using System.Text.Json.Serialization;
using Calteto.Documents;

/// <summary>Reusable requirement template row for seeding <see cref="JobRequirement"/> rows on new jobs.</summary>
public class StandardJobRequirement : SubDocument
{
    string _description = string.Empty;
    string _notes = string.Empty;
    /// <summary>
    /// New rows start active. Status and RequirementType start at their enum's zero value until
    /// they are assigned.
    /// </summary>
    bool _isActive = true;
    JobRequirementType _requirementType;
    JobRequirementStatus _status;
    DateTime? _date;
    decimal? _amount;
    double _sortNumber;

    public string Description { get => _description; set => Set(ref _description, value); }

    /// <summary>
    /// The converter stores the enum member's name in JSON rather than its number, so renaming a
    /// member changes which stored values can be read back.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter<JobRequirementType>))]
    public JobRequirementType RequirementType { get => _requirementType; set => Set(ref _requirementType, value); }

    public DateTime? Date { get => _date; set => Set(ref _date, value); }

    public JobRequirementStatus Status { get => _status; set => Set(ref _status, value); }

    public bool IsActive { get => _isActive; set => Set(ref _isActive, value); }

    public string Notes { get => _notes; set => Set(ref _notes, value); }

    public decimal? Amount { get => _amount; set => Set(ref _amount, value); }

    public double sortNumber { get => _sortNumber; set => Set(ref _sortNumber, value); }
}

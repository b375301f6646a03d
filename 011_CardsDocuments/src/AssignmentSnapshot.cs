namespace Cards.Documents;

/// <summary>Which worklist the record arrived in.</summary>
public enum AssignmentKind
{
    /// <summary>
    /// Marks a notice that came from the task worklist.
    /// </summary>
    Task,

    /// <summary>
    /// Marks a notice that came from the bid worklist.
    /// </summary>
    Bid,
}

/// <summary>
/// One arrival. Equality is value-based so the whole notice (kind, id, title,
/// body, self-assigned flag) is compared.
/// </summary>
public sealed record AssignmentNotice(
    AssignmentKind Kind,
    string DocumentId,
    string Title,
    string Body,
    bool SelfAssigned = false);

/// <summary>
/// A point-in-time projection of the user's two assignment worklists.
/// </summary>
public sealed record AssignmentSnapshot(
    string UserId,
    IReadOnlyList<AssignmentNotice> Tasks,
    IReadOnlyList<AssignmentNotice> Bids);

/// <summary>
/// Watch state carried between scans.
/// </summary>
public sealed class AssignmentWatchState
{
    /// <summary>The user the worklist contents belong to.</summary>
    public string UserId { get; set; } = "";

    /// <summary>Whether the task worklist has been observed yet.</summary>
    public bool TasksSeeded { get; set; }

    /// <summary>Whether the bid worklist has been observed yet.</summary>
    public bool BidsSeeded { get; set; }

    /// <summary>Known task worklist Ids after the last scan.</summary>
    public List<string> TaskIds { get; set; } = [];

    /// <summary>Known bid worklist Ids after the last scan.</summary>
    public List<string> BidIds { get; set; } = [];
}

/// <summary>Result of one incremental scan: the carried state plus this scan's arrivals.</summary>
public sealed record AssignmentWatchResult(
    AssignmentWatchState Next,
    IReadOnlyList<AssignmentNotice> Notices);

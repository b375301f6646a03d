namespace Cards.Documents;

/// <summary>
/// What happened that may warrant a notification.
/// The first three are assignments; the rest are match changes or work reports.
/// </summary>
public enum DocumentNotificationTrigger
{
    /// <summary>
    /// Values are explicit and stable. Reassignment values are the assignment values plus 4.
    /// </summary>
    TaskAssigned = 0,
    BidAssigned = 1,
    ProjectManagerAssigned = 2,
    /// <summary>A work report posted against a context (e.g. a shop job clock-out).</summary>
    TaskCompleted = 3,
    /// <summary>A match changed resolution to a different user (not a first assignment).</summary>
    TaskReassigned = 4,
    BidReassigned = 5,
    ProjectManagerReassigned = 6
}

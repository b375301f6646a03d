namespace Cards.Documents;

public static class DocumentNotificationRules
{
    /// <summary>
    /// The user who assigned the task: the one who created it.
    /// </summary>
    public static UserLink? Assigner(TaskItem task) => task?.CreatedBy;
}

namespace Dorririo.UI.Tasks;

/// <summary>
/// Task priority, from <see cref="Low"/> (lowest) to <see cref="Urgent"/> (most).
/// </summary>
public enum TaskPriorityLevel
{
    /// <summary>
    /// Starts at 1, so a zero value matches no level.
    /// </summary>
    Low = 1,
    Medium = 2,
    Important = 3,
    Urgent = 4,
}

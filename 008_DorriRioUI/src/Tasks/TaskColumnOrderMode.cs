namespace Dorririo.UI.Tasks;

/// <summary>
/// Task grid column order: natural document order vs. planner follow-up order.
/// </summary>
public enum TaskColumnOrderMode
{
    /// <summary>Document order for every column (details look).</summary>
    Original,

    /// <summary>Importance + priority before subject (or equivalent planner layout).</summary>
    Planner,
}

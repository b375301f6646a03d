/*
 * Renders a task priority as a colored icon followed by the level's name. Switches on Priority
 * choose the icon markup and its color, and Medium gets a smaller icon than the other levels.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Dorririo.UI.Tasks;

namespace DorriRio.Blazor;

public class TaskPriorityBadge : ComponentBase
{
    /// <summary>
    /// Defaults to Low when the parent sets no value.
    /// </summary>
    [Parameter]
    public TaskPriorityLevel Priority { get; set; } = TaskPriorityLevel.Low;

    /// <summary>
    /// Urgent and Important use inline SVG markup, Low uses a Material downward arrow, and every
    /// other value, Medium included, uses a Material circle.
    /// </summary>
    private string Icon =>
        Priority switch
        {
            TaskPriorityLevel.Urgent => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M7.58 4.08L6.15 2.65C3.75 4.48 2.17 7.3 2.03 10.5h2c.15-2.65 1.51-4.97 3.55-6.42zm12.39 6.42h2c-.15-3.2-1.73-6.02-4.12-7.85l-1.42 1.43c2.02 1.45 3.39 3.77 3.54 6.42zM18 11c0-3.07-1.64-5.64-4.5-6.32V4c0-.83-.67-1.5-1.5-1.5s-1.5.67-1.5 1.5v.68C7.63 5.36 6 7.92 6 11v5l-2 2v1h16v-1l-2-2v-5zm-6 11c.14 0 .27-.01.4-.04.65-.14 1.18-.58 1.44-1.18.1-.24.15-.5.15-.78h-4c.01 1.1.9 2 2.01 2z\"/>",
            TaskPriorityLevel.Important => "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><circle cx=\"12\" cy=\"19\" r=\"2\"/><path d=\"M10 3h4v12h-4z\"/>",
            TaskPriorityLevel.Low => Icons.Material.Filled.ArrowDownward,
            _ => Icons.Material.Filled.Circle,
        };

    /// <summary>
    /// Important and Urgent share one color and Low has its own. Any other value, Medium included,
    /// falls to the third.
    /// </summary>
    private string IconColor =>
        Priority switch
        {
            TaskPriorityLevel.Low => "#1565c0",
            TaskPriorityLevel.Important or TaskPriorityLevel.Urgent => "#c62828",
            _ => "#2e7d32",
        };

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "tasks-priority-badge");
        __builder.AddAttribute(2, "b-97bxqxpy42");
        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "tasks-priority-icon");
        // The color is set on the wrapper span, and the icon picks it up through Color.Inherit.
        __builder.AddAttribute(5, "style", "color:" + IconColor);
        __builder.AddAttribute(6, "aria-hidden", "true");
        __builder.AddAttribute(7, "b-97bxqxpy42");
        __builder.OpenComponent<MudIcon>(8);
        __builder.AddComponentParameter(9, "Icon", Icon);
        __builder.AddComponentParameter(10, "Color", Color.Inherit);
        __builder.AddComponentParameter(11, "Size", Size.Small);
        // The Medium circle shrinks to .4rem square so it reads as a dot; other icons are 1rem.
        __builder.AddComponentParameter(12, "Style", Priority == TaskPriorityLevel.Medium ? "width:.4rem;height:.4rem" : "width:1rem;height:1rem");
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n    ");
        __builder.OpenElement(14, "span");
        __builder.AddAttribute(15, "class", "tasks-priority-label");
        __builder.AddAttribute(16, "b-97bxqxpy42");
        // The enum value renders as its name, so the label matches the TaskPriorityLevel member.
        __builder.AddContent(17, Priority);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}

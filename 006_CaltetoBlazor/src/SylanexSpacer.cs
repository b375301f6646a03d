/*
 * Renders an empty, aria-hidden div whose class is flex-grow-{Size}; a null Size gives the class
 * "flex-grow-" with no number.
 */
using Microsoft.AspNetCore.Components;

namespace Calteto.Blazor;

public class SylanexSpacer : ComponentBase
{
    [Parameter] public int? Size { get; set; } = 1;

    private string GetSizeClass() => $"flex-grow-{Size}";

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "aria-hidden", "true");
        builder.AddAttribute(2, "class", GetSizeClass());
        builder.CloseElement();
    }
}

/*
 * Wraps any child content in a flat MudPaper that centres it both ways with flex classes and has
 * no background, so only the optional outline and the caller's sizes show. Width and Height pass
 * straight through as CSS length text; null leaves the paper's own sizing.
 */
using Microsoft.AspNetCore.Components;
namespace Dorririo.UI.Components
{
    public class MudBox : ComponentBase
    {
        [Parameter] public RenderFragment? ChildContent { get; set; }
        [Parameter] public string? Width  { get; set; }
        [Parameter] public string? Height { get; set; }
        [Parameter] public bool    Outlined { get; set; }
        protected override void BuildRenderTree(
            Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder
        )
        {
            __builder.OpenComponent<MudBlazor.MudPaper>(0);
            __builder.AddComponentParameter(1, "Elevation", 0);
            __builder.AddComponentParameter(2, "Outlined", Outlined);
            __builder.AddComponentParameter(3, "Width", Width);
            __builder.AddComponentParameter(4, "Height", Height);
            __builder.AddComponentParameter(5, "Class", "d-flex align-center justify-center");
            __builder.AddComponentParameter(6, "Style", "background: transparent;");
            // A null ChildContent adds nothing, leaving an empty centred box.
            __builder.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(8, ChildContent);
            }
            ));
            __builder.CloseComponent();
        }
    }
}

/*
 * Wraps a field of a poitem so that, once Reveal is set, its message from PoLineValidation appears
 * both as a MudTooltip and as a native title on a host div. With Reveal false or no message, the
 * tooltip is disabled and the child content renders unchanged inside the div.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
namespace Dorririo.UI.Components
{
    public class PoLineMark : ComponentBase
    {
        [Parameter] public poitem? Item         { get; set; }
        [Parameter] public string? Property     { get; set; }
        [Parameter] public bool    Reveal       { get; set; }
        [Parameter] public RenderFragment? ChildContent { get; set; }
        /// <summary>
        /// Recomputed on every read, three times per render. When Reveal is false it returns null
        /// without consulting Item or Property, so messages stay hidden until the caller reveals
        /// them.
        /// </summary>
        private string? _message
        {
            get
            {
                if (Reveal==false)
                {
                    return null;
                }
                return PoLineValidation.Message(Item, Property);
            }
        }
        protected override void BuildRenderTree(
            Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder
        )
        {
            __builder.OpenComponent<MudBlazor.MudTooltip>(0);
            __builder.AddComponentParameter(1, "Text", _message ?? "");
            __builder.AddComponentParameter(2, "Disabled", _message == null);
            __builder.AddComponentParameter(3, "Delay", 200d);
            __builder.AddComponentParameter(4, "Placement", Placement.Start);
            __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(6, "div");
                __builder2.AddAttribute(7, "class", "po-line-error-host");
                // A null message leaves the title attribute out of the div, because Blazor omits
                // attributes whose value is null.
                __builder2.AddAttribute(8, "title", _message);
                __builder2.AddContent(9, ChildContent);
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
    }
}

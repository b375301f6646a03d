using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Threading.Tasks;

namespace Calteto.Blazor
{
    /// <summary>
    /// Hides render content on first pass, and re-renders it again visible on the second pass.  This is to 
    /// prevent unattractive flashing during initialization.  This panel hides first time display until after 
    /// the second refresh.
    /// </summary>
    public class HidePanel : ComponentBase
    {
        /// <summary>
        /// "transparent" marks the hidden state, and OnAfterRenderAsync tests this exact string.
        /// </summary>
        private string foreground = "transparent";

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        /// <summary>
        /// After each hidden render it waits 50 ms, then renders again in black; a visible render
        /// does not loop.
        /// </summary>
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (foreground == "transparent")
            {
                await Task.Delay(50);
                foreground = "black";
                StateHasChanged();
            }
        }
        /// <summary>
        /// Forces a re-render so we have a hide/reveal sequence
        /// </summary>
        public async Task Refresh()
        {
            // Hides the content again; the render that follows starts the delayed reveal once
            // more.
            foreground = "transparent";
            // InvokeAsync lets Refresh be called from outside the renderer's sync context.
            await InvokeAsync(this.StateHasChanged);
        }
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "color: " + foreground + ";");
            __builder.AddContent(2, ChildContent);
            __builder.CloseElement();
        }
    }
}
#pragma warning restore 1591

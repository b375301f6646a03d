/*
 * Renders a slide-in drawer whose open or closed look comes from the view model's IsOpen. The
 * outer div holds a scrim that closes the view model on click and an aside sheet that hosts the
 * notifications panel. The panel is only added once the drawer has been seen open. `_mounted`
 * latches true and nothing here clears it, so after closing, the panel stays in the tree and is
 * hidden rather than rebuilt. Both hooks update the latch, and BuildRenderTree reads it.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.Notifications
{
    /// <summary>Slide-in drawer hosting the notification management panel. VM must be registered in DI.</summary>
    public class NotificationsDrawer : InjectedViewModelComponentBase<Dorririo.UI.ViewModels.NotificationsViewModel>
    {
        /// <summary>
        /// False until IsOpen is first seen true, then stays true; it decides whether
        /// NotificationsPanel exists at all.
        /// </summary>
        private bool _mounted;
        protected override void OnParametersSet()
{
base.OnParametersSet();
// A null VM counts as closed and never sets the latch.
_mounted |= VM?.IsOpen ?? false;
}    protected override void OnPreparingRender()
{
_mounted |= VM?.IsOpen ?? false;
}

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sc-notify-drawer " + (VM.IsOpen ? "is-open" : "is-closed"));
            builder.AddAttribute(2, "data-state", VM.IsOpen ? "open" : "closed");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "sc-notify-scrim");
            builder.AddAttribute(5, "aria-hidden", "true");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(VM.Close)));
            builder.CloseElement();

            builder.OpenElement(8, "aside");
            builder.AddAttribute(9, "class", "sc-notify-sheet");
            builder.AddAttribute(10, "aria-hidden", VM.IsOpen ? "false" : "true");
            // While closed, `inert` keeps the still-mounted panel out of focus and pointer
            // interaction, alongside aria-hidden for assistive tech.
            builder.AddAttribute(11, "inert", !VM.IsOpen);
            if (_mounted)
            {
                builder.OpenComponent<NotificationsPanel>(12);
                builder.AddComponentParameter(13, "VM", VM);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}

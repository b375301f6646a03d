/*
 * Renders the shell's profile menu in code: a Profile MudMenu whose open state is bound two-way
 * through Open and OpenChanged, a nested My Time submenu opened by left click, and inside it one
 * item that hands the remote time route to the parent through OnOpenRoute. Each level appears only
 * when its ShellUserContext flag is set, so with ShowProfile false nothing renders at all.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Dorririo.UI.Shell;

public class ShellProfileMenu : ComponentBase
{
    public const string RemoteTimeRoute = "/profile/my-time";

    /// <summary>
    /// Read on every render without a null check, so it must be set before the first render.
    /// </summary>
    [Parameter, EditorRequired] public ShellUserContext Menu { get; set; }
    [Parameter] public bool Open { get; set; }
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }
    [Parameter] public EventCallback<string> OnOpenRoute { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Menu.ShowProfile)
        {
            // The sequence numbers are fixed literals so Blazor's diffing can match frames across
            // renders; they must stay unique and in source order when items are added.
            __builder.OpenComponent<MudMenu>(0);
            __builder.AddComponentParameter(1, "Label", "Profile");
            __builder.AddComponentParameter(2, "Color", Color.Inherit);
            __builder.AddComponentParameter(3, "Open", Open);
            // Wraps the parent's callback so the menu reports opening and closing back, keeping
            // the parent's Open value in step.
            __builder.AddComponentParameter(4, "OpenChanged", EventCallback.Factory.Create<bool>(this, OpenChanged));
            __builder.AddAttribute(5, "ChildContent", (RenderFragment)(__builder2 =>
            {
                if (Menu.ShowMyTime)
                {
                    __builder2.OpenComponent<MudMenu>(6);
                    __builder2.AddComponentParameter(7, "Label", "My Time");
                    __builder2.AddComponentParameter(8, "ActivationEvent", MouseEvent.LeftClick);
                    __builder2.AddAttribute(9, "ChildContent", (RenderFragment)(__builder3 =>
                    {
                        if (Menu.ShowRemoteTimeTicket)
                        {
                            __builder3.OpenComponent<MudMenuItem>(10);
                            // The item only passes the route constant to the parent; navigation
                            // itself is left to that handler.
                            __builder3.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenRoute.InvokeAsync(RemoteTimeRoute)));
                            __builder3.AddAttribute(12, "ChildContent", (RenderFragment)(__builder4 =>
                            {
                                __builder4.AddContent(13, "Remote Time Ticket");
                            }));
                            __builder3.CloseComponent();
                        }
                    }));
                    __builder2.CloseComponent();
                }
            }));
            __builder.CloseComponent();
        }
    }
}

/*
 * Renders the authorized /bids page: it sets the browser title, then passes the injected
 * BidManagerViewModel down to a BidManagerWorkspace as a fixed cascading value, so the workspace
 * and its descendants all share this one view-model instance.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

[Authorize]
[Route("/bids")]
public class BidManager : InjectedViewModelComponentBase<BidManagerViewModel>
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Bid Manager")));
        builder.CloseComponent();

        builder.OpenComponent<CascadingValue<BidManagerViewModel>>(3);
        builder.AddComponentParameter(4, "Value", VM);
        // IsFixed tells Blazor the cascaded value will not be swapped, so descendants are not
        // tracked as subscribers and are not re-rendered through the cascade when this page
        // re-renders.
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<BidManagerWorkspace>(7);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}

/*
 * Renders the signed-in My Bids page at /bids/my. It cascades the injected MyBidManagerViewModel
 * under its BidManagerViewModel type to a BidManagerWorkspace, which receives no parameters from
 * this page. The page itself loads nothing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dorririo.UI.ViewModels;
using Dorririo.UI.Components;
namespace Dorririo.UI.Pages
{
    [Authorize]
    [Route("/bids/my")]
    public class MyBidsPage : InjectedViewModelComponentBase<MyBidManagerViewModel>
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "My Bids")));
            builder.CloseComponent();

            // VM is assigned to a BidManagerViewModel variable so that the CascadingValue type
            // argument and the value agree. Descendants asking for BidManagerViewModel then
            // receive this instance.
            BidManagerViewModel manager = VM;
            builder.OpenComponent<CascadingValue<BidManagerViewModel>>(2);
            builder.AddComponentParameter(3, "Value", manager);
            builder.AddComponentParameter(4, "IsFixed", true);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<BidManagerWorkspace>(0);
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}

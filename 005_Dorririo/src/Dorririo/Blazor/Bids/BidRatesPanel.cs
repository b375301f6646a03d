using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorririo.UI.Components.JobComponents;
using DorriRio.Bids;

namespace DorriRio.Blazor.Bids;

/// <summary>
/// Rates tab of the bid page: the rates being edited (a price's own, else the bid's), read-only
/// without save rights; edits recalculate the bid.
/// </summary>
public class BidRatesPanel : ComponentBase
{
    [CascadingParameter]
    public required BidsViewModel VM { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bh-scroll bh-page-pad");
        builder.OpenComponent<RatesView>(2);
        builder.AddComponentParameter(3, "Rates", VM.GetBidRates()?.Rates);
        builder.AddComponentParameter(4, "ReadOnly", !VM.MaySave);
        builder.AddComponentParameter(5, "OnRecalc", EventCallback.Factory.Create(this, () => VM.RecalcCurrentBidAsync()));
        builder.AddComponentParameter(6, "OnGetTaxRate", EventCallback.Factory.Create(this, VM.GetTaxRate));
        builder.CloseComponent();
        builder.CloseElement();
    }
}

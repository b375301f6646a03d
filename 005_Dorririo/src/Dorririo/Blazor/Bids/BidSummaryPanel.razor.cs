using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorririo.UI.Components.JobComponents;
using DorriRio.Bids;

namespace DorriRio.Blazor.Bids;

/// <summary>
/// Usage Summary tab for BidsView: a <see cref="SummaryView"/> wired
/// to the current bid, with its rate bar gated read-only by the view
/// model and a recalculation of the current bid on request.
/// </summary>
public class BidSummaryPanel : ComponentBase
{
    [CascadingParameter]
    public required BidsViewModel VM { get; set; }

    /// <summary>
    /// Null when the current item is not an ICalculation; SummaryView then receives null.
    /// </summary>
    private ICalculation? CurrentCalculation => VM.CurrentItem as ICalculation;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers must stay constant literals so Blazor's diff can match frames across
        // renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bh-scroll bh-page-pad");
        builder.AddAttribute(2, "style", "background: #fff;");

        builder.OpenComponent<SummaryView>(3);
        builder.AddComponentParameter(4, "CurrentItem", CurrentCalculation);
        builder.AddComponentParameter(5, "RatesReadOnly", VM.RatesReadOnly);
        // The callback targets this component, so Blazor re-renders it once the recalculation task
        // completes, picking up the recalculated bid.
        builder.AddComponentParameter(6, "OnRecalc",
            EventCallback.Factory.Create(this, () => VM.RecalcCurrentBidAsync()));
        builder.CloseComponent();

        builder.CloseElement();
    }
}

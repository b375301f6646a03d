/*
 * Lets a parent edit a BidRates object it passes in: edits change that shared instance in place,
 * then raise OnRecalc so the parent can recompute. Fetching the tax rate is left to the parent
 * through OnGetTaxRate.
 */
using System;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Components;

namespace Dorririo.UI.Components.JobComponents
{
    public partial class RatesView : ComponentBase
    {
        [Parameter] public BidRates? Rates { get; set; }

        [Parameter] public string Title { get; set; } = "Current Price Rates";

        [Parameter] public bool ReadOnly { get; set; }

        [Parameter] public EventCallback OnRecalc { get; set; }

        [Parameter] public EventCallback OnGetTaxRate { get; set; }

        [Parameter] public RenderFragment? HeaderContent { get; set; }

        /// <summary>
        /// Fields stay locked unless the view is editable, rates exist and useDifferentRates is
        /// true.
        /// </summary>
        private bool DisabledForEditing => ReadOnly || Rates is null || !Rates.useDifferentRates;

        private async Task SetRate(decimal value, Action<BidRates> apply)
        {
            // Without rates nothing changes and no recalculation is raised.
            if (Rates is null) return;
            apply(Rates);
            await RaiseRecalc();
        }

        private Task RaiseRecalc()
        {
            // With no parent handler this completes at once.
            return OnRecalc.HasDelegate ? OnRecalc.InvokeAsync() : Task.CompletedTask;
        }

        private async Task OnGetTaxRateClicked()
        {
            if (OnGetTaxRate.HasDelegate) await OnGetTaxRate.InvokeAsync();
        }
    }
}

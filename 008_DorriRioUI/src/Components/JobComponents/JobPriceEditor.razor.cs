/*
 * Code-behind for a job extra's price editor. On initialization it has the view model load bid
 * prices for the extra. A type change on a price line is stored and then recalculated through the
 * view model. Every handler does nothing when VM is null.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.Components.JobComponents
{
    public partial class JobPriceEditor
    {
        /// <summary>
        /// The null entry stands for no price type and is listed ahead of the three enum values.
        /// </summary>
        private static readonly ExtraPriceType?[] PriceTypes =
        {
            null,
            ExtraPriceType.ACCEPTED,
            ExtraPriceType.NOTACCEPTED,
            ExtraPriceType.CREDIT
        };

        [Parameter]
        public JobInfoViewModel? VM
        {
            get; set;
        }

        [Parameter]
        public required jobExtra Price
        {
            get; set;
        }

        [Inject]
        public required ISnackbar Snackbar { get; set; }

        [Parameter]
        public required IRepository Repository { get; set; }

        protected override async Task OnInitializedAsync()
        {
            if (VM != null && Price is not null)
            {
                await VM.LoadBidPricesAsync(Price);
            }
        }

        private Task RecalculatePrice(jobExtraPrice jeprice)
        {
            if (VM != null)
            {
                VM.RecalcJobExtra(Price, jeprice);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The item argument is ignored, so the SOV refresh is the same whichever item triggered
        /// it.
        /// </summary>
        private async Task ReloadSOV(object item)
        {
            if (VM != null)
            {
                await VM.RefreshSOV();
            }
        }

        private Task OnPriceTypeChanged(jobExtraPrice jeprice, ExtraPriceType? value)
        {
            // Re-selecting the current type, such as ACCEPTED when it is already ACCEPTED, returns
            // early and skips the recalculation.
            if (jeprice.PriceType == value) return Task.CompletedTask;
            jeprice.PriceType = value;
            return RecalculatePrice(jeprice);
        }
    }
}

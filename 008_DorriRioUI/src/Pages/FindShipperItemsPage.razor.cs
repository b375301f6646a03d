/*
 * Blazor page code that loads its view model on start, passes search and clear actions to it, and
 * opens a shipper's page when a grid row is double-clicked.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages
{
    public partial class FindShipperItemsPage : InjectedViewModelComponentBase<FindShipperItemsViewModel>
    {
        [Inject]
        public required NavigationManager Navigation { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await VM.LoadAsync();
        }

        private Task FindItems()
        {
            return VM.FindShipperItemsAsync();
        }

        private void ClearSearch()
        {
            VM.ClearSearchParameters();
        }

        private void OnRowClick(DataGridRowClickEventArgs<shipperitem> args)
        {
            // Detail is the browser's click count, so only a second or later click navigates;
            // clicks with Ctrl or Meta held do nothing here.
            if (!args.MouseEventArgs.CtrlKey && !args.MouseEventArgs.MetaKey && args.MouseEventArgs.Detail >= 2)
            {
                Navigation.NavigateTo($"/shipper/{args.Item.number}");
            }
        }
    }
}

/*
 * Bid manager whose title and default filters are narrowed to the signed-in user's own recent
 * bids. Each load first resets the filters and then searches with them.
 */
using Cards.Services;
using MudBlazor;
using System.Threading.Tasks;
using Calteto.Blazor;
using Dorririo.ViewModels;
using Calteto.Repository;

namespace Dorririo.UI.ViewModels;

/// <summary>Bid list filtered to the current user's estimator.</summary>
public class MyBidManagerViewModel : BidManagerViewModel
{
    public MyBidManagerViewModel(
        BidFunctionService bidService,
        BusinessFunctionService customerService,
        JobFunctionService jobService,
        BusyService busy,
        ISnackbar snackbar,
        ILocator locator)
        : base(bidService, customerService, jobService, busy, snackbar, locator)
    {
    }

    public override string Title => "My Bids";

    public override void ResetFiltersToDefault()
    {
        // The base reset runs first so the two assignments below replace whatever defaults it set.
        base.ResetFiltersToDefault();
        ActiveDaysFilter = "21";
        // With no signed-in user this becomes an empty string.
        EstimatorFilter = Locator.Current.CurrentUser()?.DisplayName ?? string.Empty;
    }

    public override async Task LoadAsync()
    {
        // Filters are reset on every load, so filter values the user changed are replaced before
        // searching.
        ResetFiltersToDefault();
        await SearchAsync();
    }
}

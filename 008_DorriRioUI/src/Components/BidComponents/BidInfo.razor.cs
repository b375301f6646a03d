/*
 * Code-behind for a bid form that edits the view model's current bid. The bid holds one date
 * value, which is shown as separate date and time values. The getters split it, and the change
 * handlers rebuild it while keeping the other half. The round-price toggle and the blur handlers
 * pass work to view model methods.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Components.BidComponents;

public partial class BidInfo : ComponentBase
{
    private bool _historyOpen;

    [CascadingParameter]
    public required BidsViewModel VM { get; set; }

    [CascadingParameter]
    public bid? Bid { get; set; }

    private DateTime? BidDate
    {
        get
        {
            // An unset date, DateTime's default of year 1, yields null so the input shows empty
            // instead.
            if (VM.CurrentBid?.date is { } bidDate && bidDate != default)
            {
                return bidDate.Date;
            }

            return null;
        }
    }

    private TimeSpan? BidTime
    {
        get
        {
            if (VM.CurrentBid?.date is { } bidDate && bidDate != default)
            {
                return bidDate.TimeOfDay;
            }

            return null;
        }
    }

    private void OnBidDateChanged(DateTime? value)
    {
        if (VM.CurrentBid is { } && value.HasValue)
        {
            // Keeps the stored time of day when a new date is picked; with no stored date, the
            // time starts at midnight.
            var currentTime = VM.CurrentBid.date != default
                ? VM.CurrentBid.date.TimeOfDay
                : TimeSpan.Zero;
            VM.CurrentBid.date = value.Value.Date + currentTime;
        }
    }

    private void OnBidTimeChanged(TimeSpan? value)
    {
        if (VM.CurrentBid is { } && value.HasValue)
        {
            // With no stored date, the chosen time is attached to today's date.
            var currentDate = VM.CurrentBid.date != default
                ? VM.CurrentBid.date.Date
                : DateTime.Today;
            VM.CurrentBid.date = currentDate + value.Value;
        }
    }

    private void OnRoundPriceChanged(bool value)
    {
        if (VM.CurrentBid != null)
            VM.CurrentBid.RoundPrice = value;
        // This runs even when there is no current bid to update.
        VM.RoundPriceChanged();
    }

    private async Task OnJobNumberBlur()
    {
        await VM.UpdateJobIdAsync();
    }

    private async Task OnMainBidBlur()
    {
        await VM.UpdateMainBidIdAsync();
    }
}

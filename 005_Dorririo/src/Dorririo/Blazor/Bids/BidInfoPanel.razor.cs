/*
 * Binds a Blazor panel to the view model's current bid, splitting its single date field into
 * separate date and time values for pickers and recombining them when either changes. Customer and
 * contact selections are written back to the bid, while round-price, job number and main bid edits
 * are forwarded to view-model methods. Handlers that touch the bid do nothing when there is no
 * current bid.
 */
using Cards.Documents;
using Cards.Services.Files;

using Microsoft.AspNetCore.Components;

using DorriRio.Jobs;

using System;
using System.Threading.Tasks;

namespace DorriRio.Blazor.Bids {
	public partial class BidInfoPanel : ComponentBase {
		[CascadingParameter]
		public required DorriRio.Bids.BidsViewModel VM { get; set; }

		private bool _historyOpen;

		/// <summary>
		/// A default date counts as unset and yields null, so the picker shows empty.
		/// </summary>
		private DateTime? BidDate {
			get {
				var date = VM.CurrentBid?.date ?? default;
				return date == default ? null : date.Date;
			}
		}

		private TimeSpan? BidTime {
			get {
				var date = VM.CurrentBid?.date ?? default;
				return date == default ? null : date.TimeOfDay;
			}
		}

		private void OnCustomerChanged(businessRecord? value) {
			if(VM.CurrentBid is null || value is null) return;
			VM.CurrentBid.customer = value;
		}

		private void OnContactChanged(contactRecord? value) {
			if(VM.CurrentBid is null) return;
			// A cleared contact becomes contactRecord.Empty() instead of null, unlike a cleared
			// customer, which is ignored.
			VM.CurrentBid.Contact = value ?? contactRecord.Empty();
		}

		private void OnBidDateChanged(DateTime? value) {
			if(VM.CurrentBid is null || value is null) return;
			// Keeps the existing time of day, so picking a new day on a bid at 14:30 gives that
			// day at 14:30; an unset date starts at midnight.
			var time = VM.CurrentBid.date == default ? TimeSpan.Zero : VM.CurrentBid.date.TimeOfDay;
			VM.CurrentBid.date = value.Value.Date + time;
		}

		private void OnBidTimeChanged(TimeSpan? value) {
			if(VM.CurrentBid is null || value is null) return;
			// An unset date falls back to today before the chosen time is added.
			var date = VM.CurrentBid.date == default ? DateTime.Today : VM.CurrentBid.date.Date;
			VM.CurrentBid.date = date + value.Value;
		}

		private void OnRoundPriceChanged(bool value) {
			if(VM.CurrentBid is not null) VM.CurrentBid.RoundPrice = value;
			// Runs even when there is no current bid.
			VM.RoundPriceChanged();
		}

		private Task OnJobNumberBlur() {
			return VM.UpdateJobId();
		}

		private Task OnMainBidBlur() {
			return VM.UpdateMainBidId();
		}

		private async Task OpenJobFolder(BidJobGlue link) {
			// Blank job numbers are skipped without opening anything.
			if(string.IsNullOrWhiteSpace(link.jobNumber)) return;
			await FileOpenFeedback.ShowIfNotOpened(VM.Locator.OpenJobFolderByNumberAsync(link.jobNumber), VM.Locator);
		}
	}
}

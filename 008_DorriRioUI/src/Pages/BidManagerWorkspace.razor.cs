/*
 * Code-behind for a bid list page that takes its view model from a cascading parameter. It passes
 * search, filter, save, create, delete, pin and job actions to that view model and opens single
 * bids in new tabs. OnParametersSet subscribes to the view model's OnChange and hands it a
 * callback that commits the open cell edit; Dispose and view-model replacement undo both. The page
 * keeps a set of checked bids beside the view model's single SelectedBid, and searching, clearing,
 * deleting and SelectBid reset or rebuild both. SaveBids commits open edits before saving and
 * stops if that commit fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Cards.Documents;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;
using Dorririo.ViewModels.Abstractions;

namespace Dorririo.UI.Pages
{
    public partial class BidManagerWorkspace : ComponentBase, System.IDisposable
    {
        /// <summary>
        /// Checked grid rows; this is separate from VM.SelectedBid, which holds the single current
        /// bid.
        /// </summary>
        private HashSet<bid> _selectedBids = new();
        private bool _searchOpen = true;
        /// <summary>
        /// The view model that currently holds our handler and commit callback; it is compared with
        /// VM to detect a replaced instance.
        /// </summary>
        private BidManagerViewModel _subscribed;
        private bool _disposed;
        private readonly SylanexOpenEdits _openEdits = new SylanexOpenEdits();

        [CascadingParameter]
        public BidManagerViewModel VM { get; set; }

        private bid SelectedBid
        {
            get => VM?.SelectedBid;
            set
            {
                if (VM != null) VM.SelectedBid = value;
            }
        }

        private string SearchText
        {
            // Falls back to an empty string so the bound search box never receives null.
            get => VM?.SearchText ?? string.Empty;
            set
            {
                if (VM == null) return;
                VM.SearchText = value;
                // The selection is cleared before ApplyFilter runs, so rows checked under the old
                // text do not stay selected after the list changes.
                ClearSelection();
                VM.ApplyFilter();
            }
        }

        protected override void OnParametersSet()
        {
            // Parameters are set again on every parent render, so this check stops the same
            // instance from getting a second OnChange handler.
            if (ReferenceEquals(_subscribed, VM)) return;

            if (_subscribed != null)
            {
                _subscribed.OnChange -= OnVmChanged;
                // Passing null detaches our callback, so the old view model no longer calls into
                // this page.
                _subscribed.AttachEditCommit(null);
            }

            _subscribed = VM;
            if (_subscribed != null)
            {
                _subscribed.OnChange += OnVmChanged;
                _subscribed.AttachEditCommit(CommitOpenCellAsync);
            }
        }

        private async System.Threading.Tasks.Task<FocusedCommitOutcome> CommitOpenCellAsync()
        {
            // After disposal the open edits are left untouched, and Committed is reported so the
            // caller is not held up.
            var outcome = FocusedCommitOutcome.Committed;
            if (!_disposed)
            {
                // InvokeAsync runs the commit on the component's dispatcher even when the view
                // model calls it outside a UI event.
                await InvokeAsync(async () => outcome = await _openEdits.CommitAsync());
            }
            return outcome;
        }

        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            if (VM != null) await VM.LoadAsync();
        }

        /// <summary>
        /// OnChange may be raised off the dispatcher, so the re-render is marshalled through
        /// InvokeAsync and the returned task is not awaited.
        /// </summary>
        private void OnVmChanged() => InvokeAsync(StateHasChanged);

        public void Dispose()
        {
            // The flag is set first so that a commit request arriving during teardown takes the
            // early Committed path.
            _disposed = true;
            if (_subscribed != null)
            {
                _subscribed.OnChange -= OnVmChanged;
                _subscribed.AttachEditCommit(null);
            }
            _subscribed = null;
        }

        private void OnBidsSelected(HashSet<bid> items) => _selectedBids = items;

        private void OnSearchKeyDown(KeyboardEventArgs e)
        {
            if (e.Key is "Enter" or "NumpadEnter") Find();
        }

        /// <summary>
        /// With no view model, a completed task is returned so that callers can still await it.
        /// </summary>
        private Task Find() => VM?.SearchAsync() ?? Task.CompletedTask;

        private Task ClearParameters()
        {
            if (VM == null) return Task.CompletedTask;
            ClearSelection();
            VM.ResetFiltersToDefault();
            // SearchText is written on VM directly rather than through the page property, so
            // ApplyFilter is skipped and only SearchAsync refreshes the list.
            VM.SearchText = string.Empty;
            return VM.SearchAsync();
        }

        private void ClearSelection()
        {
            _selectedBids = new HashSet<bid>();
            SelectedBid = null;
        }

        private async Task SaveBids()
        {
            // Only a Failed commit blocks the save; any other outcome goes on to SaveAsync.
            if (VM == null ||
                await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed) return;
            await VM.SaveAsync();
        }

        private async Task NewBid()
        {
            if (VM == null) return;
            var created = await VM.CreateBidAsync();
            // A null result from CreateBidAsync leaves the selection alone and opens no tab.
            if (created != null)
            {
                VM.SelectedBid = created;
                await OpenBid(created);
            }
        }

        private async Task CreateJobFromSelected()
        {
            if (VM == null || SelectedBid == null)
            {
                Snackbar.Add("Select a bid first.", Severity.Warning);
                return;
            }
            var job = await VM.CreateJobFromBidAsync(SelectedBid);
            if (job != null)
                Nav.OpenInNewTab("/job/" + System.Uri.EscapeDataString(job.number));
        }

        /// <summary>
        /// Deletes the checked bids after the user confirms, then keeps the
        /// selection on the bids that remain.
        /// </summary>
        private async Task DeleteSelected()
        {
            if (VM == null) return;
            var toDelete = MudDataGridSelection.ForDelete(_selectedBids, SelectedBid, VM.Bids);
            if (toDelete.Count == 0) return;

            var confirmed = await DialogService.ShowMessageBoxAsync(
                "Delete Bid",
                toDelete.Count == 1
                    ? "Are you sure you want to delete the selected bid and its parts?"
                    : $"Are you sure you want to delete {toDelete.Count} selected bids and their parts?",
                yesText: "Delete", cancelText: "Cancel");
            // The message box result can be null when it is dismissed, so only an explicit true
            // deletes.
            if (confirmed != true) return;

            await VM.DeleteSelectedBidsAsync(toDelete);
            var remaining = MudDataGridSelection.KeepRemaining(toDelete, VM.Bids);
            _selectedBids = remaining;
            // SelectedBid becomes one of the remaining checked bids, or null when none remain.
            SelectedBid = remaining.FirstOrDefault();
        }

        private Task EditSelected() =>
            SelectedBid == null ? Task.CompletedTask : OpenBid(SelectedBid);

        private Task OpenMapDistance() =>
            VM?.OpenMapDistanceAsync(SelectedBid) ?? Task.CompletedTask;

        private Task OpenBid(bid b)
        {
            // The bid page edits one bid, so it belongs in its own tab beside the list.
            Nav.OpenInNewTab("/bid/" + System.Uri.EscapeDataString(b.number));
            return Task.CompletedTask;
        }

        private Task OnRowClick(DataGridRowClickEventArgs<bid> args)
        {
            // A double-click without Ctrl or Meta opens the bid.
            if (!args.MouseEventArgs.CtrlKey && !args.MouseEventArgs.MetaKey
                && args.MouseEventArgs.Detail >= 2)
                return OpenBid(args.Item);
            return Task.CompletedTask;
        }

        private void SelectBid(bid bid)
        {
            SelectedBid = bid;
            // The checked set is replaced with just this bid, so the checked rows and SelectedBid
            // agree.
            _selectedBids = new HashSet<bid> { bid };
        }

        private static void SetCustomer(bid row, businessRecord customer)
        {
            // A null pick keeps the row's existing customer.
            if (customer != null) row.customer = customer;
        }

        private void TogglePin(bid bid)
        {
            if (VM == null) return;
            try
            {
                // Any exception from toggling is swallowed and shown to the user as a warning,
                // leaving the page usable.
                bidPinEX.TogglePin(bid, VM.Locator);
            }
            catch (System.Exception)
            {
                Snackbar.Add("Couldn't change the pin.", Severity.Warning);
            }
        }

        [Inject]
        private IDialogService DialogService { get; set; } = default!;

        [Inject]
        private MudBlazor.ISnackbar Snackbar { get; set; } = default!;

        [Inject]
        private INavigationService Nav { get; set; } = default!;
    }
}

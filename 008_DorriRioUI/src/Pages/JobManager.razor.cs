/*
 * Code-behind for an authorized jobs page that exposes view-model state through properties and
 * forwards user actions to the view model (VM). Loading, searching and filtering actions also
 * reset the grid selection, so checked rows never point at jobs that a new result set has hidden.
 * Text and customer filtering run synchronously through ApplyFilter, while the filter popover
 * actions await SearchAsync. Creating and deleting jobs go through dialogs, and job detail pages
 * are reached by URL-escaped job number.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.ViewModels.Abstractions;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Dorririo.UI.ViewModels;
using Calteto.Blazor;

namespace Dorririo.UI.Pages
{
    [Authorize]
    [Route("/jobs")]
    public partial class JobManager : InjectedViewModelComponentBase<JobManagerViewModel>
    {

        #region Dependencies

        [Inject] public required INavigationService Nav { get; set; }
        [Inject] public required IJSRuntime JS { get; set; }
        [Inject] public required ISnackbar _snackbar { get; set; }
        [Inject] public required IDialogService DialogService { get; set; }
        #endregion

        #region State

        /// <summary>
        /// Rows checked in the grid. OnJobsSelected replaces the set wholesale, and ClearSelection
        /// swaps in a fresh empty set rather than clearing the old one.
        /// </summary>
        private HashSet<job> _selectedJobs = new();
        private string CustomerFilter { get; set; } = string.Empty;

        /// <summary>
        /// Stored on the VM rather than the page, so the VM's team-channel methods act on the same
        /// job the grid highlights.
        /// </summary>
        private job? SelectedJob
        {
            get => VM.SelectedJob;
            set => VM.SelectedJob = value;
        }

        private void OnJobsSelected(HashSet<job> items) => _selectedJobs = items;

        #endregion

        #region ViewModel Bindings

        /// <summary>
        /// Selection is cleared before filtering, so no row stays selected after the new text hides
        /// it.
        /// </summary>
        private string SearchText
        {
            get => VM.SearchText;
            set
            {
                VM.SearchText = value;
                ClearSelection();
                VM.ApplyFilter();
            }
        }
        
        private bool ShowOnlyActive
        {
            get => VM.ShowOnlyActive;
            set => VM.ShowOnlyActive = value;
        }

        /// <summary>
        /// The setter calls OnCustomerChanged so the view model's change handling runs.
        /// ClearFilters assigns VM.SelectedCustomer directly and skips that call.
        /// </summary>
        private businessRecord? SelectedCustomer
        {
            get => VM.SelectedCustomer;
            set => VM.OnCustomerChanged(value);
        }

        #endregion

        protected override async Task OnInitializedAsync()
        {
            await LoadJobs();
        }

        #region Actions

        /// <summary>
        /// Clearing and filtering come after the load, so the freshly loaded jobs are narrowed by
        /// whatever SearchText already holds.
        /// </summary>
        private async Task LoadJobs()
        {
            await VM.LoadAsync();
            ClearSelection();
            VM.ApplyFilter();
        }

        private async Task SearchJobs()
        {
            ClearSelection();
            await VM.SearchAsync();
        }

        private Task SaveJobs() => VM.SaveAsync();

        private void ClearFilters()
        {
            ClearSelection();
            VM.SearchText = string.Empty;
            VM.SelectedCustomer = null;
            VM.ApplyFilter();
        }

        private void ApplyLocalFilter()
        {
            ClearSelection();
            VM.ApplyFilter();
        }

        private void ClearSelection()
        {
            _selectedJobs = new HashSet<job>();
            SelectedJob = null;
        }

        private void FilterChanged()
        {
            ClearSelection();
            VM.ApplyFilter();
        }

        private void OnSearchKeyUp(KeyboardEventArgs e)
        {
            // Only the Enter key filters; other keys do nothing here.
            if (e.Key == "Enter") { ClearSelection(); VM.ApplyFilter(); }
        }

        private async Task NewJob()
        {
            // The dialog receives this page's view model, so work done in the dialog lands in the
            // same VM.
            var parameters = new DialogParameters<CreateJobDialog>
            {
                { d => d.VM, VM }
            };

            var options = new DialogOptions
            {
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.Large,
                FullWidth = true
            };

            var dialog = await DialogService.ShowAsync<CreateJobDialog>("New Job", parameters, options);
            var result = await dialog.Result;

            // Null results, cancels, or data that is not a job leave the current selection
            // untouched.
            if (result is { Canceled: false })
            {
                if (result.Data is job createdJob)
                {
                    VM.SelectedJob = createdJob;
                    StateHasChanged();
                }
            }
        }

        private async Task CreateTeamChannel()
        {
            if (VM.SelectedJob != null)
                await VM.CreateTeamChannelForSelectedJobAsync();
            else
                _snackbar.Add("Select a job first to create a Teams channel.", Severity.Warning);
        }

        private async Task DeleteSelected()
        {
            // The delete list is built from the checked set, the single selected job and VM.Jobs.
            // If it is empty, the method returns before any confirmation box appears.
            var toDelete = MudDataGridSelection.ForDelete(_selectedJobs, SelectedJob, VM.Jobs);
            if (toDelete.Count == 0) return;

            var confirmed = await DialogService.ShowMessageBoxAsync(
                "Delete Job",
                toDelete.Count == 1 ? "Delete this job?" : $"Delete {toDelete.Count} jobs?",
                yesText: "Delete",
                cancelText: "Cancel");

            // The message box returns a nullable bool; a dismissed box (null) counts as "no".
            if (confirmed != true) return;

            await VM.DeleteSelectedJobsAsync(toDelete);
            // After deletion the selection is rebuilt from the jobs that still exist. SelectedJob
            // becomes the first of them, or null if none remain.
            var remaining = MudDataGridSelection.KeepRemaining(toDelete, VM.Jobs);
            _selectedJobs = remaining;
            SelectedJob = remaining.FirstOrDefault();
        }

        private Task OpenJob(job j)
        {
            // Escaping keeps the job number as one path segment, so "A/1" becomes "/job/A%2F1"
            // instead of adding an extra segment.
            Nav.OpenInNewTab($"/job/{Uri.EscapeDataString(j.number)}");
            return Task.CompletedTask;
        }

        private async Task CreateTeamForJob(job j)
        {
            // The VM method works on the selected job, so the clicked row is made the selection
            // first.
            VM.SelectedJob = j;
            await VM.CreateTeamChannelForSelectedJobAsync();
        }

        private async Task OpenTeamChannel(job j)
        {
            var url = await VM.GetTeamsChannelWebUrlAsync(j);
            // A null or blank URL means there is no channel to open, and nothing happens.
            if (!string.IsNullOrWhiteSpace(url))
                await JS.OpenExternalAsync(url);
        }

        private void QuickEdit(job j)
        {
            Nav.NavigateTo($"/job/{Uri.EscapeDataString(j.number)}");
        }

        #endregion

        #region Filter Popover

        private async Task ApplyFilters()
        {
            ClearSelection();
            await VM.SearchAsync();
        }

        private async Task OnActiveChanged()
        {
            ClearSelection();
            await VM.SearchAsync();
        }

        private bool showFilterPopover = false;

        private async Task ApplyFiltersAndClose()
        {
            ClearSelection();
            await VM.SearchAsync();
            // The popover closes only after the search finishes. If SearchAsync throws, the
            // popover stays open.
            showFilterPopover = false;
        }

        /// <summary>
        /// Clears every text filter and resets the flags to their defaults: Active on and all other
        /// flags off. It then runs a single search with those values.
        /// </summary>
        private async Task ClearAllFilters()
        {
            VM.ProjectManagerFilter = string.Empty;
            VM.JobNumberFilter      = string.Empty;
            VM.JobNameFilter        = string.Empty;
            VM.CustomerFilter       = string.Empty;
            VM.DateWrittenFilter    = string.Empty;
            VM.StatusFilter         = string.Empty;
            VM.DetailerFilter       = string.Empty;
            VM.ActiveYearFilter     = string.Empty;
            VM.AddressFilter        = string.Empty;

            VM.Active      = true;
            VM.UnBilled    = false;
            VM.Pinned      = false;
            VM.Billing     = false;
            VM.Retention   = false;
            VM.Detailing   = false;
            VM.FieldMeasure = false;
            VM.Rush        = false;

            ClearSelection();
            await VM.SearchAsync();
        }

        #endregion
    }
}

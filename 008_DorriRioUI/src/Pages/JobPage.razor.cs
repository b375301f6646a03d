/*
 * Hosts one job's tabbed page, loading the job named by the Jobno route parameter through the
 * injected view model and loading each tab's data only when that tab becomes active. The active
 * tab index is kept both in the view model and in the cascaded TabGridState, so a recreated page
 * restores its tab without reloading a job that is already loaded. Requests to open a submittal
 * arrive through the static SubmittalOpenRequests: they are taken at load time, or pushed through
 * the Requested event once the job is loaded, and then switch the page to the submittals tab with
 * the id stored on the view model.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.JobComponents;
using Dorririo.UI.Jobs;
using Dorririo.UI.Shell;
using Calteto.Tools;

namespace Dorririo.UI.Pages;

[Authorize]
public partial class JobPage : InjectedViewModelComponentBase<ViewModels.JobInfoViewModel>
{
    /// <summary>
    /// Index values passed to OnTabChanged and matched in TriggerLoadForTab; only the tabs named in
    /// that switch start a load when selected.
    /// </summary>
    public const int TabInfo = 0;
    public const int TabPrices = 1;
    public const int TabSov = 2;
    public const int TabContracts = 3;
    public const int TabBillings = 4;
    public const int TabBids = 5;
    public const int TabScope = 6;
    public const int TabTasks = 7;
    public const int TabLabor = 8;
    public const int TabRequirements = 9;
    public const int TabNotes = 10;
    public const int TabPeople = 11;
    public const int TabPurchases = 12;
    public const int TabShippers = 13;
    public const int TabWorkOrders = 14;
    public const int TabSubmittals = 15;

    [Parameter]
    public string? Jobno { get; set; }

    [CascadingParameter]
    public TabGridState? GridState { get; set; }

    private Cards.Documents.job? Job => VM.Job;
    private Calteto.Repository.IRepository Repository => VM.Repository;
    private bool IsBusy => VM.IsBusy;

    private string StackStyle =>
        "background-color: var(--mud-palette-appbar-background); color:lightgray";

    protected override async Task OnInitializedAsync()
    {
        // Subscribes before any early return, so the unconditional unsubscribe in Dispose always
        // pairs with this call.
        SubmittalOpenRequests.Requested += OnSubmittalRequested;

        if (Jobno.IsEmpty())
            return;

        // The same job is already loaded: restore the active tab and apply any pending
        // submittal request instead of reloading.
        if (VM.Job is { } existing && string.Equals(existing.number, Jobno, StringComparison.OrdinalIgnoreCase))
        {
            if (GridState is not null)
                VM.ActiveTabIndex = GridState.InnerTabIndex;
            await ApplyPendingSubmittalAsync();
            return;
        }

        await LoadJob();
    }

    private Task RetryLoad() => LoadJob();

    private async Task LoadJob()
    {
        if (Jobno.IsEmpty())
            return;
        // The view model loads in two steps, and only after both does the active tab's data load,
        // followed by any waiting submittal.
        await VM.LoadAsync();
        await VM.LoadJobByNumberAsync(Jobno);
        // For example, an InnerTabIndex of 5 sets TabBids and so calls LoadJobBidsAsync.
        if (GridState is not null)
            VM.ActiveTabIndex = GridState.InnerTabIndex;
        await TriggerLoadForTab(VM.ActiveTabIndex);
        await ApplyPendingSubmittalAsync();
    }

    private async Task ApplyPendingSubmittalAsync()
    {
        // A null id means no submittal is waiting for this job, and the tab is left as it is.
        var id = SubmittalOpenRequests.Take(Jobno);
        if (id is null)
            return;
        VM.PendingSubmittalId = id;
        await OnTabChanged(TabSubmittals);
    }

    private void OnSubmittalRequested(string jobNumber, string submittalId)
    {
        // Ignores requests for other jobs, and for this job before it has loaded; the load path
        // picks those up through ApplyPendingSubmittalAsync instead.
        if (!string.Equals(jobNumber, Jobno?.Trim(), StringComparison.OrdinalIgnoreCase))
            return;
        if (VM.Job is null)
            return;
        // The event may be raised outside the component's dispatcher, so the work is marshalled
        // with InvokeAsync and followed by an explicit re-render.
        _ = InvokeAsync(async () =>
        {
            await ApplyPendingSubmittalAsync();
            StateHasChanged();
        });
    }

    public override void Dispose()
    {
        SubmittalOpenRequests.Requested -= OnSubmittalRequested;
        base.Dispose();
    }

    private Task SaveJob(MouseEventArgs args) => VM.SaveAsync();

    private Task CopyJobInfo() => VM.CopyJobInfoAsync();

    private Task CopyJobId() => VM.CopyJobIdAsync();

    private void FillInfoFromBasePrice() => VM.FillInfoFromBasePrice();

    private Task HardRecalc() => VM.HardRecalcJobPriceAsync();

    private void UpdateCustomer() => VM.UpdateCustomer();

    private async Task CreateBid() => await VM.CreateBidAsync();

    /// <summary>
    /// Writes the index to GridState as well, which is where OnInitializedAsync and LoadJob read it
    /// back.
    /// </summary>
    private async Task OnTabChanged(int index)
    {
        VM.ActiveTabIndex = index;
        if (GridState is not null)
            GridState.InnerTabIndex = index;
        await TriggerLoadForTab(index);
    }

    /// <summary>
    /// Any index not listed, such as TabInfo or TabNotes, loads nothing.
    /// </summary>
    private async Task TriggerLoadForTab(int index)
    {
        switch (index)
        {
            case TabBids:
                await VM.LoadJobBidsAsync();
                break;
            case TabSov:
                await VM.LoadJobSovAsync();
                break;
            case TabLabor:
                await VM.LoadJobLaborAsync();
                break;
            case TabPurchases:
                await VM.LoadJobPurchasesAsync();
                break;
            case TabShippers:
                await VM.LoadJobShippersAsync();
                break;
            case TabWorkOrders:
                await VM.LoadJobWorkOrdersAsync();
                break;
            case TabScope:
                await VM.Scope.FindScopesAsync();
                break;
            case TabTasks:
                await VM.Tasks.FindTasksAsync();
                break;
        }
    }
}

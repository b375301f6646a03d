/*
 * Shows the JobInfo page inside the desktop frame and MudBlazor providers, and cascades the
 * current job document to it. It backs customer search and selection with the view model's
 * customer list. When the view model changes, it first drops any earlier commit registration. It
 * then registers CommitFocusedEdit if the new view model is an IFocusedEditorHost, and observes
 * the job's address and history collections. Dispose unregisters through the stored host and
 * delegate, so each registration is removed from the host it was made on.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Dorririo.UI.Components;
using Dorririo.UI.Components.JobComponents;
using DorriRio.Jobs;

namespace DorriRio.Blazor;

/// <summary>
/// The Job Information page as an embedded Razor component. The host supplies the job view
/// model; the focused-input commit participation lives here.
/// </summary>
public class JobInfoHybridRoot : ViewModelComponentBase<JobInfoViewModel>
{
    /// <summary>
    /// Remembers the host that received the registration, so DetachEditor can unregister from it
    /// even after VM has moved to another object.
    /// </summary>
    private IFocusedEditorHost? _editorHost;
    private Func<Task<FocusedCommitOutcome>>? _commit;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Null when there is no view model or no job, and the cascaded value is then null too.
    /// </summary>
    private Cards.Documents.job? Document => VM?.Job?.doc;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DesktopHostFrame>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudBlazor.MudPopoverProvider>(2);
            content.CloseComponent();
            content.OpenComponent<MudBlazor.MudDialogProvider>(4);
            content.CloseComponent();
            content.OpenComponent<MudBlazor.MudSnackbarProvider>(6);
            content.CloseComponent();
            // Document is read again on every render, so a replaced Job reaches the page through
            // this cascading value.
            content.OpenComponent<CascadingValue<Cards.Documents.job?>>(8);
            content.AddComponentParameter(9, "Value", Document);
            content.AddComponentParameter(10, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<JobInfo>(11);
                page.AddComponentParameter(12, "SearchCustomers",
                    new Func<string, CancellationToken, Task<IEnumerable<Cards.Documents.businessRecord>>>(SearchCustomers));
                page.AddComponentParameter(13, "CustomerChanged",
                    EventCallback.Factory.Create<Cards.Documents.businessRecord>(this, OnCustomer));
                page.CloseComponent();
            }));
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnViewModelChanged()
    {
        // Runs before anything else so a view-model swap leaves no registration on the previous
        // host. It also runs when the new VM is null.
        DetachEditor();
        if (VM is IFocusedEditorHost host)
        {
            _editorHost = host;
            _commit = CommitFocusedEdit;
            host.FocusedEditors.Register(_commit);
        }

        if (VM is null)
        {
            return;
        }

        // The callback receives the current Job, and a null job leaves the nested collections
        // unobserved.
        ObservePath(() => VM.Job, job =>
        {
            if (job is null)
            {
                return;
            }
            Observe(job.address, deepItems: true);
            Observe(job.PercentCompleteHistory, deepItems: true);
            Observe(job.JobStatusHistory, deepItems: true);
            Observe(job.TaxRateHistory, deepItems: true);
        });
    }

    /// <summary>
    /// Maps the chosen record back by Id onto an entry of VM.Customers, so CurrentCustomer stays
    /// one of the listed instances. Null clears the selection, and an Id that is not in the list
    /// leaves it unchanged.
    /// </summary>
    private void OnCustomer(Cards.Documents.businessRecord? value)
    {
        if (VM is null)
        {
            return;
        }
        if (value is null)
        {
            VM.CurrentCustomer = null;
            return;
        }
        var match = VM.Customers.FirstOrDefault(c => c.Id == value.Id);
        if (match is not null)
        {
            VM.CurrentCustomer = match;
        }
    }

    /// <summary>
    /// Filters synchronously and returns a completed task. For text "ste", customers whose
    /// displayname or name contain "ste" in any case are kept, and the first 15 are returned. Null
    /// or blank text returns the first 15 customers unfiltered.
    /// </summary>
    private Task<IEnumerable<Cards.Documents.businessRecord>> SearchCustomers(
        string? text, CancellationToken token)
    {
        // Cancellation is checked once on entry; the filtering that follows does not observe the
        // token.
        token.ThrowIfCancellationRequested();
        // With no view model the empty collection expression is used, so the search returns an
        // empty list.
        IEnumerable<Cards.Documents.business> customers = VM?.Customers.AsEnumerable() ?? [];
        if (!string.IsNullOrWhiteSpace(text))
        {
            customers = customers.Where(c =>
                c.displayname.Contains(text, StringComparison.OrdinalIgnoreCase)
                || c.name.Contains(text, StringComparison.OrdinalIgnoreCase));
        }
        IEnumerable<Cards.Documents.businessRecord> found = customers.Take(15)
            .Select(c => (Cards.Documents.businessRecord)c).ToList();
        return Task.FromResult(found);
    }

    /// <summary>Commits the pending edit of the focused input, waiting at most 5 seconds.</summary>
    private Task<FocusedCommitOutcome> CommitFocusedEdit()
    {
        // Once the component is disposed, its JS runtime is not used: no edit is pending, so it reports
        // the commit as done.
        if (IsDisposed)
        {
            return Task.FromResult(FocusedCommitOutcome.Committed);
        }
        return FocusedInputCommit.CommitFocused(JS, TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Clears both fields after unregistering, so a second call finds nothing to remove.
    /// </summary>
    private void DetachEditor()
    {
        if (_editorHost is not null && _commit is not null)
        {
            _editorHost.FocusedEditors.Unregister(_commit);
        }
        _editorHost = null;
        _commit = null;
    }

    public override void Dispose()
    {
        // Unregisters before base disposal, so the host drops the delegate that points into this
        // component.
        DetachEditor();
        base.Dispose();
    }
}

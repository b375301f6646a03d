/*
 * Renders one feature page inside the desktop host frame, picked by the FeatureKey string.
 * BuildRenderTree puts the MudBlazor popover, dialog and snackbar providers ahead of a full-size
 * flex container. It then fills that container with the fragment RenderFeature returns on that
 * render. RenderFeature maps each known key to one page component. Where a page needs input, it
 * passes either ClassicViewModel cast to the page's view-model type or one of the session
 * parameters, and an unknown key gets a plain text notice. The container's CSS is emitted as raw
 * markup after the frame.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Dorririo.UI.Pages;
using Dorririo.UI.ViewModels;
using DorriRio.Bids;
using DorriRio.Blazor.Bids;
using DorriRio.Jobs;

namespace DorriRio.Blazor;

/// <summary>
/// Has no state of its own beyond the parameters; the page shown depends only on FeatureKey and the
/// values passed in on the render that evaluates RenderFeature.
/// </summary>
public class HybridFeatureHost : ComponentBase
{
    /// <summary>
    /// Added through AddMarkupContent, so it is emitted verbatim rather than built as render-tree
    /// nodes. The selector must match the class set on the container div, and the background falls
    /// back to white when the MudBlazor palette variable is not defined.
    /// </summary>
    private const string HostStyle =
        "<style>\r\n" +
        "    .hybrid-feature-blazor-host {\r\n" +
        "        height: 100%;\r\n" +
        "        width: 100%;\r\n" +
        "        display: flex;\r\n" +
        "        flex-direction: column;\r\n" +
        "        overflow: hidden;\r\n" +
        "        background: var(--mud-palette-background, #fff);\r\n" +
        "    }\r\n" +
        "</style>";

    /// <summary>
    /// Compared by exact, case-sensitive string equality in RenderFeature, so "Jobs", "jobs/" or
    /// null all reach the fallback notice rather than a page.
    /// </summary>
    [Parameter] public string FeatureKey { get; set; } = "jobs";
    /// <summary>
    /// Cast with 'as' to whatever type the chosen page expects, so a view model of another type
    /// reaches that page as null instead of throwing.
    /// </summary>
    [Parameter] public object? ClassicViewModel { get; set; }
    /// <summary>
    /// The session parameters are passed unchanged to the page that takes them, and a page whose
    /// session is not set receives null.
    /// </summary>
    [Parameter] public INestingSandboxSession? SandboxSession { get; set; }
    [Parameter] public ITimeCardsSession? TimeCardsSession { get; set; }
    /// <summary>
    /// Shared by two keys: "payroll/tickets" and "profile/my-time" both receive this same session.
    /// </summary>
    [Parameter] public ITimeTicketsSession? TimeTicketsSession { get; set; }
    [Parameter] public IJobBillingsSession? JobBillingsSession { get; set; }
    [Parameter] public IUsersSession? UsersSession { get; set; }
    [Parameter] public IStandardJobRequirementsSession? StandardJobRequirementsSession { get; set; }
    /// <summary>
    /// Shared by the "vendors" and "customers" pages, which both take it as their Session.
    /// </summary>
    [Parameter] public IProspectEditorSession? ProspectEditorSession { get; set; }

    /// <summary>
    /// Sequence numbers are constants tied to source positions so the Blazor diff can match frames
    /// between renders. They need to be unique within each builder, which is why the nested lambda
    /// uses numbers distinct from the outer ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DesktopHostFrame>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content =>
        {
            // The providers sit inside the frame ahead of the page, so popovers, dialogs and
            // snackbars opened from the page have a provider to render into within this host.
            content.OpenComponent<MudBlazor.MudPopoverProvider>(2);
            content.CloseComponent();
            content.OpenComponent<MudBlazor.MudDialogProvider>(4);
            content.CloseComponent();
            content.OpenComponent<MudBlazor.MudSnackbarProvider>(6);
            content.CloseComponent();
            content.OpenElement(8, "div");
            content.AddAttribute(9, "class", "hybrid-feature-blazor-host");
            // RenderFeature is called again on every render, so a new FeatureKey swaps the page,
            // and new parameter values reach the current page.
            content.AddContent(10, RenderFeature());
            content.CloseElement();
        }));
        builder.CloseComponent();
        // Emitted at the outer level, as a sibling after the frame, not inside the container.
        builder.AddMarkupContent(12, HostStyle);
    }

    /// <summary>
    /// Each key arm returns a fragment that opens one component at sequence 0, with at most one
    /// parameter at sequence 1. The lambdas read ClassicViewModel and the sessions when the
    /// fragment renders, not when the switch picks it.
    /// </summary>
    private RenderFragment RenderFeature()
    {
        return FeatureKey switch
        {
            "jobs" => __builder => { __builder.OpenComponent<JobManager>(0); __builder.CloseComponent(); },
            "bids" => __builder => { __builder.OpenComponent<BidManager>(0); __builder.CloseComponent(); },
            "bids/detail" => __builder =>
            {
                __builder.OpenComponent<BidsHybridPage>(0);
                // If ClassicViewModel is not a BidsViewModel, VM is set to null.
                __builder.AddAttribute(1, nameof(BidsHybridPage.VM), ClassicViewModel as DorriRio.Bids.BidsViewModel);
                __builder.CloseComponent();
            },
            "bids/my" => __builder => { __builder.OpenComponent<MyBidsPage>(0); __builder.CloseComponent(); },
            "bids/recap" => __builder => { __builder.OpenComponent<BidsRecapPage>(0); __builder.CloseComponent(); },
            "bids/snippets" => __builder => { __builder.OpenComponent<ScopeSnippetsPage>(0); __builder.CloseComponent(); },
            "bids/rates" => __builder => { __builder.OpenComponent<BiddingRatesPage>(0); __builder.CloseComponent(); },
            "tasks" or "tasks/my" or "tasks/followup" => Tasks(),
            "scopes" => __builder => { __builder.OpenComponent<ScopesPage>(0); __builder.CloseComponent(); },
            "scopes/my" => __builder => { __builder.OpenComponent<MyScopesPage>(0); __builder.CloseComponent(); },
            "pos" => __builder =>
            {
                __builder.OpenComponent<PurchaseOrdersPage>(0);
                // The purchase-order page receives the view model only when it implements
                // IPurchaseOrderWorkbench, and receives null otherwise.
                __builder.AddAttribute(1, nameof(PurchaseOrdersPage.VM), ClassicViewModel as IPurchaseOrderWorkbench);
                __builder.CloseComponent();
            },
            "workorders" => __builder => { __builder.OpenComponent<WorkOrderManager>(0); __builder.CloseComponent(); },
            "shippers" => __builder => { __builder.OpenComponent<ShipperManager>(0); __builder.CloseComponent(); },
            "inventory" => __builder => { __builder.OpenComponent<InventoryManager>(0); __builder.CloseComponent(); },
            "vendors" => __builder =>
            {
                __builder.OpenComponent<VendorEditor>(0);
                __builder.AddAttribute(1, nameof(VendorEditor.Session), ProspectEditorSession);
                __builder.CloseComponent();
            },
            "customers" => __builder =>
            {
                __builder.OpenComponent<CustomersPage>(0);
                __builder.AddAttribute(1, nameof(CustomersPage.Session), ProspectEditorSession);
                __builder.CloseComponent();
            },
            "material/find-po-items" => __builder => { __builder.OpenComponent<FindPoItems>(0); __builder.CloseComponent(); },
            "material/test-reports" => __builder => { __builder.OpenComponent<TestReports>(0); __builder.CloseComponent(); },
            "material/types" => __builder => { __builder.OpenComponent<MaterialTypes>(0); __builder.CloseComponent(); },
            "material/sizes" => __builder => { __builder.OpenComponent<MaterialSizes>(0); __builder.CloseComponent(); },
            "payroll/timecards" => __builder =>
            {
                __builder.OpenComponent<TimeCardsPage>(0);
                __builder.AddAttribute(1, nameof(TimeCardsPage.Session), TimeCardsSession);
                __builder.CloseComponent();
            },
            "payroll/clock-punches" => __builder =>
            {
                __builder.OpenComponent<ClockPunchesPage>(0);
                // Clock punches is the only payroll key that uses ClassicViewModel; the other
                // payroll pages take a session or nothing.
                __builder.AddAttribute(1, nameof(ClockPunchesPage.VM), ClassicViewModel as ClockOperationViewModel);
                __builder.CloseComponent();
            },
            "payroll/tickets" => __builder =>
            {
                __builder.OpenComponent<TimeTicketsPage>(0);
                __builder.AddAttribute(1, nameof(TimeTicketsPage.Session), TimeTicketsSession);
                __builder.CloseComponent();
            },
            "profile/my-time" => __builder =>
            {
                __builder.OpenComponent<RemoteTimePage>(0);
                // The my-time page takes the same TimeTicketsSession as the payroll tickets page,
                // so both read from whatever session the caller supplies.
                __builder.AddAttribute(1, nameof(RemoteTimePage.Session), TimeTicketsSession);
                __builder.CloseComponent();
            },
            "payroll/labor" => __builder => { __builder.OpenComponent<LaborPage>(0); __builder.CloseComponent(); },
            "payroll/employees" => __builder => { __builder.OpenComponent<EmployeesPage>(0); __builder.CloseComponent(); },
            "payroll/templates" => __builder => { __builder.OpenComponent<TemplatesPage>(0); __builder.CloseComponent(); },
            "payroll/reports" => __builder => { __builder.OpenComponent<PayrollReportsPage>(0); __builder.CloseComponent(); },
            "welding/wps" => __builder => { __builder.OpenComponent<WpsPage>(0); __builder.CloseComponent(); },
            "welding/qualifications" => __builder => { __builder.OpenComponent<WeldingQualificationsPage>(0); __builder.CloseComponent(); },
            "reports" => __builder => { __builder.OpenComponent<ReportsPage>(0); __builder.CloseComponent(); },
            "admin/users" => __builder =>
            {
                __builder.OpenComponent<UsersPage>(0);
                __builder.AddAttribute(1, nameof(UsersPage.Session), UsersSession);
                __builder.CloseComponent();
            },
            "admin/permission-test" => __builder => { __builder.OpenComponent<PermissionTestPage>(0); __builder.CloseComponent(); },
            "admin/company" => __builder => { __builder.OpenComponent<CompanyPage>(0); __builder.CloseComponent(); },
            "admin/job-types" => __builder => { __builder.OpenComponent<JobTypesPage>(0); __builder.CloseComponent(); },
            "admin/job-folders" => __builder => { __builder.OpenComponent<JobFolderTemplatePage>(0); __builder.CloseComponent(); },
            "tools/standard-job-requirements" => __builder =>
            {
                __builder.OpenComponent<StandardJobRequirementsPage>(0);
                __builder.AddAttribute(1, nameof(StandardJobRequirementsPage.Session), StandardJobRequirementsSession);
                __builder.CloseComponent();
            },
            "admin/database" => __builder => { __builder.OpenComponent<DatabaseMaintenancePage>(0); __builder.CloseComponent(); },
            "admin/computer-versions" => __builder => { __builder.OpenComponent<ComputerVersionsPage>(0); __builder.CloseComponent(); },
            "admin/system-date" => __builder => { __builder.OpenComponent<SystemDatePage>(0); __builder.CloseComponent(); },
            "settings" => __builder => { __builder.OpenComponent<SettingsPage>(0); __builder.CloseComponent(); },
            "jobs/billings" => __builder =>
            {
                __builder.OpenComponent<JobBillingsPage>(0);
                __builder.AddAttribute(1, nameof(JobBillingsPage.Session), JobBillingsSession);
                __builder.CloseComponent();
            },
            "jobs/audit" => __builder => { __builder.OpenComponent<JobAuditPage>(0); __builder.CloseComponent(); },
            "jobs/submittals" => __builder => { __builder.OpenComponent<SubmittalManager>(0); __builder.CloseComponent(); },
            "jobs/nesting-sandbox" => __builder =>
            {
                __builder.OpenComponent<NestingSandboxPage>(0);
                // Passes SandboxSession, which is used by no other key.
                __builder.AddAttribute(1, nameof(NestingSandboxPage.Session), SandboxSession);
                __builder.CloseComponent();
            },
            "jobs/find-shipper-items" => __builder => { __builder.OpenComponent<FindShipperItemsPage>(0); __builder.CloseComponent(); },
            _ => __builder =>
            {
                // Reached for any key not listed above, including null, and renders a padded
                // notice instead of throwing.
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "pa-4");
                // For FeatureKey "jobs/x" this reads: No Blazor page is registered for feature
                // 'jobs/x'.
                __builder.AddContent(2, $"No Blazor page is registered for feature '{FeatureKey}'.");
                __builder.CloseElement();
            }
        };
    }

    /// <summary>
    /// Used for the keys "tasks", "tasks/my" and "tasks/followup". This fragment does not pass the
    /// key on, so all three render the same TasksPage with the same view model.
    /// </summary>
    private RenderFragment Tasks()
    {
        return __builder =>
        {
            __builder.OpenComponent<TasksPage>(0);
            // A view model that does not derive from TaskManagerViewModelBase reaches the page as
            // null.
            __builder.AddAttribute(1, nameof(TasksPage.VM), ClassicViewModel as Tasks.TaskManagerViewModelBase);
            __builder.CloseComponent();
        };
    }
}

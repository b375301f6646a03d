/*
 * Resolves browser addresses into shell routes. Normalize reduces a URI to an app-relative path by
 * stripping the origin or base href, the query, the fragment and any edge slashes.
 * TryMatchNormalized then compares that path against a fixed table of feature screens, and after
 * that against six single-segment document prefixes such as job/ or po/. A match carries the page
 * component type, an optional view-model type and a title, plus, for documents, the parameter name
 * and the value taken from the path. DedupeKey separately builds the key that identifies a
 * document from its kind, id and route value.
 */
using Dorririo.UI.Clock;
using Dorririo.UI.Pages;
using Dorririo.UI.ViewModels;
using DorriRio.Blazor;

namespace Dorririo.UI.Shell;

/// <summary>
/// One Document Model match. The "did not match" branch is answered by returning <c>null</c>.
/// </summary>
public sealed record ShellRouteMatch(
    string Route,
    string Title,
    string? DedupeKey,
    Type ComponentType,
    Type? ViewModelType,
    ShellDocumentKind DocumentKind,
    string? ParameterName,
    string? ParameterValue);

/// <summary>
/// URI → component + host-view-model.
/// </summary>
public static class ShellRoutes
{
    /// <summary>
    /// Key of the Quick Search row, whose path is the empty string that Normalize returns for the
    /// root.
    /// </summary>
    public const string HomeKey = "home";

    /// <summary>
    /// Turns a browser URI (possibly absolute, possibly carrying a base href, query string, or
    /// fragment) into the app-relative key the registry matches on. Returns the empty string for the
    /// host root, which is the Quick Search route.
    /// </summary>
    public static string Normalize(string? uri, string? baseUri = null)
    {
        // Null, empty or blank input yields the empty string, which matches the Quick Search
        // feature.
        if (string.IsNullOrWhiteSpace(uri))
            return string.Empty;

        var path = uri.Trim();

        // NavigationManager.Uri is absolute; carve off the base href so only the route remains.
        if (Uri.TryCreate(path, UriKind.Absolute, out var absolute))
        {
            if (!string.IsNullOrEmpty(baseUri) && Uri.TryCreate(baseUri, UriKind.Absolute, out var origin))
                path = Uri.UnescapeDataString(origin.MakeRelativeUri(absolute).ToString());
            else
                path = absolute.AbsolutePath;
        }

        // Relative input reaches this point only trimmed. The query and fragment are dropped at
        // whichever of '?' or '#' comes first, so job/42?tab=2#x becomes job/42.
        var cut = path.IndexOfAny(['?', '#']);
        if (cut >= 0)
            path = path[..cut];

        // Leading and trailing slashes are removed so that /job/42/ and job/42 give the same key;
        // a bare / becomes the empty root.
        path = Uri.UnescapeDataString(path.Trim().TrimEnd('/').TrimStart('/'));

        // A direct request for index.html, in any letter case, is treated as the root.
        if (string.Equals(path, "index.html", StringComparison.OrdinalIgnoreCase))
            return string.Empty;

        return path;
    }

    /// <summary>True when the path is a real shell document.</summary>
    public static bool Owns(string? uri, string? baseUri = null) =>
        TryMatch(Normalize(uri, baseUri), out _);

    /// <summary>
    /// Normalizes with no base URI, so an absolute URI is reduced to its full absolute path, base
    /// href segment included.
    /// </summary>
    public static bool TryMatch(string? uri, out ShellRouteMatch? match) =>
        TryMatchNormalized(Normalize(uri), out match);

    /// <summary>
    /// Expects a path already in Normalize form; comparison is case-insensitive, but no trimming or
    /// unescaping happens here.
    /// </summary>
    public static bool TryMatchNormalized(string path, out ShellRouteMatch? match)
    {
        // Feature rows are checked before the document prefixes and need an exact path match, so
        // tasks/my hits its own row while job/7 falls through to the prefixes.
        foreach (var feature in Features)
        {
            if (!feature.Path.Equals(path, StringComparison.OrdinalIgnoreCase))
                continue;

            // Feature matches carry the table key as their dedupe key, kind None and no parameter.
            match = new ShellRouteMatch(
                feature.Path,
                feature.Title,
                feature.Key,
                feature.ComponentType,
                feature.ViewModelType,
                ShellDocumentKind.None,
                ParameterName: null,
                ParameterValue: null);
            return true;
        }

        // Prefixes are tried in this fixed order and the first hit wins. None is a prefix of
        // another, and bid/ never catches a bids path because the slash must follow bid directly.
        if (TryDocument("job/", path, ShellDocumentKind.Job, "Job Info: ", typeof(JobPage), typeof(JobInfoViewModel), "Jobno", out match))
            return true;

        if (TryDocument("bid/", path, ShellDocumentKind.Bid, "Bids: ", typeof(BidsPage), typeof(BidsViewModel), "Bidno", out match))
            return true;

        // PO documents reuse the same page and workbench view model as the pos feature row.
        if (TryDocument("po/", path, ShellDocumentKind.PurchaseOrder, "PO# ", typeof(PurchaseOrdersPage), typeof(PurchaseOrderWorkbench), "Pono", out match))
            return true;

        if (TryDocument("wo/", path, ShellDocumentKind.WorkOrder, "WO# ", typeof(WorkOrderPage), typeof(WorkOrderViewModel), "Wono", out match))
            return true;

        if (TryDocument("shipper/", path, ShellDocumentKind.Shipper, "Shipper# ", typeof(ShipperPage), typeof(ShipperViewModel), "Shipperno", out match))
            return true;

        if (TryDocument("scope/", path, ShellDocumentKind.Scope, "Scope: ", typeof(WorkScopeDetailPage), typeof(WorkScopeDetailViewModel), "ScopeId", out match))
            return true;

        // Anything else, including nested paths, bare prefixes and unknown roots, reports no match
        // with a null result.
        match = null;
        return false;
    }

    /// <summary>
    /// Key used to recognise the same document. PO documents are exempt and get an empty key.
    /// </summary>
    public static string? DedupeKey(ShellDocumentKind kind, string? documentId, string routeValue)
    {
        // Purchase orders get an empty key, which the ShellTab constructor turns into a null
        // DedupeKey; ShellTab.IsPurchaseOrder checks for that null together with a po/ route.
        if (kind == ShellDocumentKind.PurchaseOrder)
            return string.Empty;

        // Any kind without a listed prefix, such as None, falls back to doc.
        var prefix = kind switch
        {
            ShellDocumentKind.Job => "job",
            ShellDocumentKind.Bid => "bid",
            ShellDocumentKind.WorkOrder => "wo",
            ShellDocumentKind.Shipper => "shipper",
            ShellDocumentKind.Scope => "scope",
            _ => "doc",
        };

        // A non-blank id wins: Job with id 981 gives job:981, while a blank id with route value
        // 123 gives job-no:123. The -no form keeps route-based keys apart from id-based ones.
        return string.IsNullOrWhiteSpace(documentId)
            ? $"{prefix}-no:{routeValue}"
            : $"{prefix}:{documentId}";
    }

    /// <summary>
    /// Builds a document match only when the path is the prefix followed by exactly one non-empty
    /// segment.
    /// </summary>
    private static bool TryDocument(string prefix, string path, ShellDocumentKind kind,
        string titlePrefix, Type component, Type? viewModel, string? parameterName,
        out ShellRouteMatch? match)
    {
        // The prefix test ignores case, and a path equal to the prefix alone is rejected so the
        // parameter value is never empty.
        if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || path.Length == prefix.Length)
        {
            match = null;
            return false;
        }

        // The value keeps the case typed in the URI: JOB/Ab12 yields Ab12 and the title Job Info:
        // Ab12, while the match's Route keeps the whole path as given.
        var routeValue = path[prefix.Length..];

        // A nested segment (job/7/edit) is not a document tab.
        if (routeValue.Contains('/'))
        {
            match = null;
            return false;
        }

        // Document matches leave DedupeKey null; the DedupeKey method above builds such a key from
        // kind, id and route value.
        match = new ShellRouteMatch(
            path,
            $"{titlePrefix}{routeValue}",
            null,
            component,
            viewModel,
            kind,
            parameterName,
            routeValue);
        return true;
    }

    /// <summary>
    /// Shorthand that keeps the table rows short; every row passes its path again as its key.
    /// </summary>
    private static ShellFeature Feature(string path, string title, string key, Type component, Type? viewModel) =>
        new(path, title, key, component, viewModel);

    /// <summary>
    /// Every path in this table is distinct, so each path resolves to a single row, and the empty
    /// path is the root value from Normalize. Some pages are shared between rows, such as TasksPage
    /// for three task views. Three rows have no view-model type.
    /// </summary>
    private static readonly ShellFeature[] Features =
    {
        Feature("", "Quick Search", HomeKey, typeof(HomePage), typeof(QuickSearchViewModel)),
        Feature("tasks", "Task Manager", "tasks", typeof(TasksPage), typeof(TaskManagerViewModel)),
        Feature("tasks/my", "My Tasks", "tasks/my", typeof(TasksPage), typeof(MyTaskManagerViewModel)),
        Feature("tasks/followup", "Follow up Tasks", "tasks/followup", typeof(TasksPage), typeof(FollowupTasksViewModel)),
        Feature("bids", "Bid Manager", "bids", typeof(BidManager), typeof(BidManagerViewModel)),
        Feature("bids/recap", "Bid Recap", "bids/recap", typeof(BidsRecapPage), typeof(BidsOverviewViewModel)),
        Feature("bids/my", "My Bids", "bids/my", typeof(MyBidsPage), typeof(MyBidManagerViewModel)),
        Feature("bids/snippets", "Scope Snippets", "bids/snippets", typeof(ScopeSnippetsPage), typeof(ScopeSnippetViewModel)),
        Feature("bids/rates", "Bidding Rates", "bids/rates", typeof(BiddingRatesPage), typeof(BiddingRatesViewModel)),
        Feature("jobs", "Job Manager", "jobs", typeof(JobManager), typeof(JobManagerViewModel)),
        Feature("jobs/submittals", "Submittal Manager", "jobs/submittals", typeof(SubmittalManager), typeof(SubmittalManagerViewModel)),
        Feature("shippers", "Shippers", "shippers", typeof(ShipperManager), typeof(ShipperManagerViewModel)),
        Feature("customers", "Customers", "customers", typeof(CustomersPage), typeof(CustomerEditorViewModel)),
        Feature("jobs/billings", "Billing Manager", "jobs/billings", typeof(JobBillingsPage), typeof(JobBillingsManagerViewModel)),
        Feature("jobs/nesting-sandbox", "Nesting Sandbox", "jobs/nesting-sandbox", typeof(NestingSandboxPage), typeof(NestingSandboxViewModel)),
        Feature("jobs/find-shipper-items", "Find Shipper Items", "jobs/find-shipper-items", typeof(FindShipperItemsPage), typeof(FindShipperItemsViewModel)),
        Feature("jobs/audit", "Job Audit", "jobs/audit", typeof(JobAuditPage), typeof(JobAuditViewModel)),
        Feature("jobs/import", "Import Jobs", "jobs/import", typeof(ImportJobsPage), typeof(ImportJobViewModel)),
        Feature("jobs/import-billings", "Import Billings", "jobs/import-billings", typeof(ImportBillingsPage), typeof(ImportBillingViewModel)),
        Feature("scopes", "Scope Manager", "scopes", typeof(ScopesPage), typeof(ScopeManagerViewModel)),
        Feature("scopes/my", "My Scopes", "scopes/my", typeof(MyScopesPage), typeof(MyScopeManagerViewModel)),
        Feature("pos", "Purchase Orders", "pos", typeof(PurchaseOrdersPage), typeof(PurchaseOrderWorkbench)),
        Feature("workorders", "Work Orders", "workorders", typeof(WorkOrderManager), typeof(WorkOrderViewModel)),
        Feature("inventory", "Inventory", "inventory", typeof(InventoryManager), typeof(InventoryViewModel)),
        Feature("vendors", "Vendors", "vendors", typeof(VendorEditor), typeof(VendorEditorViewModel)),
        Feature("material/find-po-items", "Find PO Items", "material/find-po-items", typeof(FindPoItems), typeof(FindPoItemsViewModel)),
        Feature("material/test-reports", "Test Reports", "material/test-reports", typeof(TestReports), typeof(TestReportViewModel)),
        Feature("material/types", "Material Types", "material/types", typeof(MaterialTypes), typeof(MaterialTypesViewModel)),
        Feature("material/sizes", "Material Sizes", "material/sizes", typeof(MaterialSizes), typeof(MaterialSizesViewModel)),
        Feature("payroll/timecards", "Timecards", "payroll/timecards", typeof(TimeCardsPage), typeof(TimeCardViewModel)),
        Feature("payroll/clock-punches", "Clock Punches", "payroll/clock-punches", typeof(ClockPunchesPage), typeof(WebClockPunchScreen)),
        Feature("payroll/tickets", "Field Tickets", "payroll/tickets", typeof(TimeTicketsPage), typeof(TimeTicketsViewModel)),
        Feature("profile/my-time", "My Time", "profile/my-time", typeof(RemoteTimePage), typeof(RemoteTimeTicketsViewModel)),
        Feature("payroll/labor", "Labor", "payroll/labor", typeof(LaborPage), typeof(LaborViewModel)),
        Feature("payroll/employees", "Employees", "payroll/employees", typeof(EmployeesPage), typeof(EmployeesViewModel)),
        Feature("payroll/templates", "Employee Templates", "payroll/templates", typeof(TemplatesPage), typeof(TemplatesViewModel)),
        Feature("payroll/reports", "Payroll Reports", "payroll/reports", typeof(PayrollReportsPage), typeof(MultiReportPrinterViewModel)),
        Feature("welding/wps", "WPS Manager", "welding/wps", typeof(WpsPage), typeof(WpsManagerViewModel)),
        Feature("welding/qualifications", "Welder Qualifications", "welding/qualifications", typeof(WeldingQualificationsPage), typeof(WeldingManagerViewModel)),
        Feature("settings", "Settings", "settings", typeof(SettingsPage), typeof(LocalSettingsViewModel)),
        Feature("admin/permission-test", "Permission Testing", "admin/permission-test", typeof(PermissionTestPage), typeof(PermissionTestViewModel)),
        Feature("reports", "Reports", "reports", typeof(ReportsPage), typeof(ReportSelectionViewModel)),
        Feature("admin/users", "Users", "admin/users", typeof(UsersPage), typeof(UserManagerViewModel)),
        Feature("admin/company", "Company", "admin/company", typeof(CompanyPage), typeof(CompanyViewModel)),
        Feature("admin/job-types", "Job Types", "admin/job-types", typeof(JobTypesPage), typeof(JobTypeViewModel)),
        Feature("admin/job-folders", "Job Folders", "admin/job-folders", typeof(JobFolderTemplatePage), typeof(JobFolderTemplateViewModel)),
        Feature("tools/standard-job-requirements", "Standard Job Requirements", "tools/standard-job-requirements", typeof(StandardJobRequirementsPage), typeof(StandardJobRequirementsViewModel)),
        Feature("admin/database", "Admin Console", "admin/database", typeof(DatabaseMaintenancePage), typeof(DatabaseMaintenanceViewModel)),
        Feature("admin/computer-versions", "Computer Versions", "admin/computer-versions", typeof(ComputerVersionsPage), typeof(ComputerVersionViewModel)),
        Feature("admin/system-date", "System Date", "admin/system-date", typeof(SystemDatePage), typeof(SystemDateViewModel)),
        Feature("unsaved", "Not Saved", "unsaved", typeof(UnsavedPage), null),
        Feature("bid-report", "Bid Report", "bid-report", typeof(BidReportViewerPage), null),
        Feature("notauthorized", "Not Authorized", "notauthorized", typeof(NotAuthorized), null),
    };

    /// <summary>
    /// Private row shape for the table; Key is nullable, though every row sets it.
    /// </summary>
    private sealed record ShellFeature(
        string Path,
        string Title,
        string? Key,
        Type ComponentType,
        Type? ViewModelType);
}

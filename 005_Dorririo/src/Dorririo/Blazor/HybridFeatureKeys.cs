/*
 * Collects the hybrid feature keys as compile-time string constants, so callers name a feature by
 * member instead of repeating its literal. Each value is a lowercase, slash-separated path with no
 * leading slash, mostly grouped under an area prefix such as bids/, payroll/ or admin/; every
 * value is distinct.
 */
namespace DorriRio.Blazor;

// Route keys of the hybrid (Blazor) features.
public static class HybridFeatureKeys
{
	/// <summary>
	/// A bare area segment that is also the first segment of the jobs/ keys listed last, as bids,
	/// tasks and scopes are for their own sub-keys.
	/// </summary>
	public const string JobManager = "jobs";
	public const string BidManager = "bids";
	public const string Bid = "bids/detail";
	public const string MyBids = "bids/my";
	public const string BidsRecap = "bids/recap";
	public const string ScopeSnippets = "bids/snippets";
	public const string BiddingRates = "bids/rates";
	public const string TaskManager = "tasks";
	public const string MyTasks = "tasks/my";
	public const string FollowupTasks = "tasks/followup";
	public const string ScopeManager = "scopes";
	public const string MyScopes = "scopes/my";
	public const string PurchaseOrders = "pos";
	public const string WorkOrders = "workorders";
	public const string Shippers = "shippers";
	public const string Inventory = "inventory";
	public const string Vendors = "vendors";
	public const string Customers = "customers";
	/// <summary>
	/// The material/ group runs through MaterialSizes.
	/// </summary>
	public const string FindPoItems = "material/find-po-items";
	public const string TestReports = "material/test-reports";
	public const string MaterialTypes = "material/types";
	public const string MaterialSizes = "material/sizes";
	public const string TimeCards = "payroll/timecards";
	public const string ClockPunches = "payroll/clock-punches";
	public const string TimeTickets = "payroll/tickets";
	/// <summary>
	/// Sits under profile/ rather than payroll/, unlike the keys around it.
	/// </summary>
	public const string RemoteTime = "profile/my-time";
	public const string Labor = "payroll/labor";
	public const string Employees = "payroll/employees";
	public const string Templates = "payroll/templates";
	public const string PayrollReports = "payroll/reports";
	public const string Wps = "welding/wps";
	public const string WeldingQualifications = "welding/qualifications";
	/// <summary>
	/// Differs from PayrollReports, which is payroll/reports.
	/// </summary>
	public const string Reports = "reports";
	public const string Users = "admin/users";
	public const string PermissionTest = "admin/permission-test";
	public const string Company = "admin/company";
	public const string JobTypes = "admin/job-types";
	public const string JobFolders = "admin/job-folders";
	/// <summary>
	/// The only key under tools/; admin/ keys continue after it.
	/// </summary>
	public const string StandardJobRequirements = "tools/standard-job-requirements";
	public const string Database = "admin/database";
	public const string ComputerVersions = "admin/computer-versions";
	public const string SystemDate = "admin/system-date";
	public const string Settings = "settings";
	/// <summary>
	/// These jobs/ sub-keys come after the rest, apart from JobManager.
	/// </summary>
	public const string JobBillings = "jobs/billings";
	public const string JobAudit = "jobs/audit";
	public const string Submittals = "jobs/submittals";
	public const string NestingSandbox = "jobs/nesting-sandbox";
	public const string FindShipperItems = "jobs/find-shipper-items";
}

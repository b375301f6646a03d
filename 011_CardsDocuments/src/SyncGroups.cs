/*
 * Names the sync groups as string constants, so every caller uses the same text. Most values come
 * from nameof, which yields the member name, so Jobs is "Jobs". Three values differ from their
 * member names: JobsInfo is "JobInfo", TimeCards is "Timecards" and Notification is
 * "Notifications". For that reason, code must use the constant rather than typing the member name
 * as text.
 */
using System.Runtime.CompilerServices;
using Calteto.Repository;

namespace Cards.Documents
{
    public static class SyncGroups
    {
        public const string Jobs = nameof(Jobs);
        public const string JobsInfo = "JobInfo";
        public const string JobTakeoff = "JobTakeoff";
        public const string JobGroup = "JobGroup";
        public const string Bids = nameof(Bids);
        public const string Customers = nameof(Customers);
        public const string Businesses = nameof(Businesses);
        public const string PurchaseOrders = nameof(PurchaseOrders);
        public const string TimeCards = "Timecards";
        public const string TimeTickets = nameof(TimeTickets);
        public const string ClockOperations = nameof(ClockOperations);
        public const string Shipping = nameof(Shipping);
        public const string Vendors = nameof(Vendors);
        public const string Employees = nameof(Employees);
        public const string WorkOrders = nameof(WorkOrders);
        public const string WeldingProcedures = nameof(WeldingProcedures);
        public const string Inventory = nameof(Inventory);
        public const string Transmittals = nameof(Transmittals);
        public const string TaskItems = nameof(TaskItems);
        public const string WorkScopes = nameof(WorkScopes);
        public const string DocumentGlue = nameof(DocumentGlue);
        public const string Notification = "Notifications";
    }
}

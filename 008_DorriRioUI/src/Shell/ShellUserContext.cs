/*
 * Maps one identity snapshot to the visibility flags for each shell navigation entry. Most entries
 * check the effective user, by role name or group through Authorized, or through HoldsRole.
 * Several entries need only IsAuthenticated. The admin and permission-testing entries use the
 * authenticated identity instead of the effective one.
 */
using Cards.Documents;

namespace Dorririo.UI.Shell
{
    /// <summary>A read-only snapshot of the signed-in identity that decides which
    /// navigation entries are enabled. Role checks use the effective user and
    /// are false when no user is present.</summary>
    public readonly record struct ShellUserContext(
        bool IsAuthenticated,
        user Effective,
        user Authenticated)
    {
        /// <summary>
        /// Tasks, Tools, Reports, QuickSearch, NewMenu, Profile and MyTime read only
        /// IsAuthenticated. They can be true even when Effective is null.
        /// </summary>
        public bool ShowTasks => IsAuthenticated;

        public bool ShowBids => Authorized("Bids");
        public bool ShowJobs => Authorized(CardsAuthorization.JobsGroup);
        /// <summary>
        /// Scope, ManageJobs, Submittals and Billing use the "Jobs" role name. ShowJobs uses the
        /// JobsGroup overload, so these flags need not agree.
        /// </summary>
        public bool ShowScope => Authorized("Jobs");
        public bool ShowMaterial => Authorized(CardsAuthorization.MaterialGroup);
        public bool ShowPayroll => Authorized(CardsAuthorization.PayrollGroup);
        public bool ShowWelding => Authorized("Welding");
        public bool ShowTools => IsAuthenticated;
        public bool ShowReports => IsAuthenticated;

        /// <summary>
        /// This check uses Authenticated rather than Effective. Viewing as a non-admin therefore
        /// leaves the admin entry visible, and a null Authenticated gives false.
        /// </summary>
        public bool ShowAdmin => Authenticated != null && Cards.Documents.userEX.IsAdministrator(Authenticated);

        public bool ShowLogout => IsAuthenticated;
        /// <summary>
        /// Login and Logout are always opposites, so exactly one of them shows.
        /// </summary>
        public bool ShowLogin => !IsAuthenticated;
        public bool ShowQuickSearch => IsAuthenticated;

        public bool ShowNewMenu => IsAuthenticated;

        public bool ShowManageJobs => Authorized("Jobs");
        public bool ShowSubmittals => Authorized("Jobs");
        public bool ShowShippers => Authorized(CardsAuthorization.ShippersGroup);
        public bool ShowCustomers => Authorized("Customers");
        /// <summary>
        /// JobLabor and QuickBooksSync go through IsViewAuthorized instead of IsAuthorized.
        /// </summary>
        public bool ShowJobLabor => HoldsRole("JobLabor");
        public bool ShowBilling => Authorized("Jobs");
        public bool ShowQuickBooksSync => HoldsRole("JobBillings");
        public bool ShowFindShipperItems => Authorized(CardsAuthorization.ShippersGroup);
        public bool ShowPurchaseOrders => Authorized("PurchaseOrders");
        public bool ShowWorkOrders => Authorized(CardsAuthorization.WorkOrdersGroup);
        public bool ShowInventory => Authorized("Inventory");
        public bool ShowVendors => Authorized("Vendors");
        public bool ShowFindPoItems => Authorized("PurchaseOrders");
        public bool ShowTimecards => Authorized("TimeCards");
        public bool ShowClockPunches => Authorized("ClockPunches");
        public bool ShowFieldTickets => Authorized("FieldTickets");
        public bool ShowProfile => IsAuthenticated;
        public bool ShowMyTime => IsAuthenticated;
        /// <summary>
        /// Unlike the role checks, this passes Effective to RemoteTimeTicketAccess without a null
        /// guard here.
        /// </summary>
        public bool ShowRemoteTimeTicket => HasRemoteTimePermission;
        public bool ShowLabor => Authorized("Labor");
        public bool ShowEmployees => Authorized("Employees");
        public bool ShowPayrollReports => Authorized("PayrollReports");

        /// <summary>Decided by the authenticated identity, so a user viewing as someone else can always get back out.</summary>
        public bool ShowPermissionTesting => Dorririo.ViewModels.PermissionTestLogic.CanUsePermissionTesting(Authenticated);

        /// <summary>
        /// The null guard runs first, so IsAuthorized only ever receives a user. For example, with
        /// Effective null, ShowBids is false.
        /// </summary>
        private bool Authorized(string role)
        {
            return Effective != null && CardsAuthorization.IsAuthorized(Effective, role);
        }

        private bool Authorized(Group group)
        {
            return Effective != null && CardsAuthorization.IsAuthorized(Effective, group);
        }

        private bool HoldsRole(string role)
        {
            return Effective != null && CardsAuthorization.IsViewAuthorized(Effective, role);
        }

        private bool HasRemoteTimePermission
        {
            get { return Cards.Documents.RemoteTimeTicketAccess.HasPermission(Effective); }
        }
    }
}

/*
 * Central catalogue of the access-role names stored in "Role" claims, plus fixed bundles of them.
 * Each bundle in the Groups region is built on first read and then reused. The read-only groups
 * are gathered lazily into a dictionary keyed by each group's MainRole. GetReadonlyGroup consults
 * that dictionary before falling back to a group made from the requested role alone. Roles, List
 * and SortedRoles are iterators, so each enumeration yields fresh values.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calteto.Tools;

namespace Cards.Documents
{
    public static class RoleTypes
    {
        #region AccessRoleConstants

        /// <summary>
        /// The values are compared exactly and case-sensitively against claim values, for example
        /// by IsInViewRole in the user extensions, so changing a value changes which claims match;
        /// only Super's value differs in case from its identifier.
        /// </summary>
        public const string Administrator = "Administrator";
        public const string Super = "SUPER";
        public const string Bids = "Bids";
        public const string CanEditSelf = "CanEditSelf";
        public const string Employees = "Employees";
        public const string Department = "Department";
        public const string Inventory = "Inventory";
        public const string Jobs = "Jobs";
        public const string FieldTickets = "FieldTickets";
        public const string Labor = "Labor";
        public const string JobLabor = "JobLabor";
        public const string PurchaseOrders = "PurchaseOrders";
        public const string Shippers = "Shippers";
        public const string Takeoff = "Takeoff";
        public const string TimeCards = "TimeCards";
        public const string ClockPunches = "ClockPunches";
        public const string ClockPunchManager = "ClockPunchManager";
        public const string Vendors = "Vendors";
        public const string Welding = "Welding";
        public const string WorkOrders = "WorkOrders";
        public const string Customers = "Customers";
        public const string Nesting = "Nesting";
        public const string PayrollReports = "PayrollReports";
        public const string TaxRates = "TaxRates";
        public const string JobBillings = "JobBillings";
        public const string MTypes = "MTypes";
        public const string MSizes = "MSizes";
        public const string Company = "Company";
        public const string TimeClock = "TimeClock";
        public const string PersonalTimeClock = "PersonalTimeClock";
        public const string RemoteTimeTickets = "RemoteTimeTickets";
        public const string ReportDesigner = "ReportDesigner";
        #endregion

        #region Groups
        /// <summary>
        /// Each group field starts null and its property fills it with ??= on first read, so every
        /// later read returns the same Group instance rather than building a new one.
        /// </summary>
        static Group _materialGroup = null;
        public static Group MaterialGroup
        {
            get
            {
                return _materialGroup ??= new Group(Inventory, PurchaseOrders, Vendors);
            }
        }

        static Group _jobsGroup = null;
        public static Group JobsGroup
        {
            get
            {
                return _jobsGroup ??= new Group(Jobs, Takeoff, Shippers, WorkOrders, Customers, Nesting);
            }
        }

        static Group _shipperGroup = null;
        public static Group ShippersGroup
        {
            get
            {
                return _shipperGroup ??= new Group(Jobs, Shippers);
            }
        }

        static Group _workorderGroup = null;

        public static Group WorkorderGroup
        { get {  return _workorderGroup ??= new Group(Jobs, WorkOrders); } }

        static Group _payrollGroup = null;
        public static Group PayrollGroup
        {
            get { return _payrollGroup ??= new Group(Labor, ClockPunches, ClockPunchManager, TimeCards, PayrollReports, Employees, FieldTickets, PayrollReports); }
        }

        static Group? _clockGroup = null;
        public static Group ClockGroup
        {
            get { return _clockGroup ??= new Group(ClockPunches, ClockPunchManager, TimeClock, PersonalTimeClock, TimeCards); }
        }

        static Group? _customerGroup = null;
        public static Group CustomerGroup
        {
            // CustomerGroup holds the same four roles as CustomerReadGroup below, but as a Group
            // rather than a ReadonlyGroup.
            get { return _customerGroup ??= new Group(Customers, Bids, Jobs, Shippers); }
        }


        static Group? _vendorGroup = null;
        public static Group VendorGroup
        {
            get { return _vendorGroup ??= new Group(Vendors, PurchaseOrders, WorkOrders); }
        }

        #endregion

        #region ReadonlyGroups

        /// <summary>
        /// Stays null until ReadOnlyGroups is first read; AddReadonlyGroup writes into it directly,
        /// so it may only run after that getter has created the dictionary.
        /// </summary>
        static Dictionary<string, ReadonlyGroup> _readOnlyGroups = null;

        public static Dictionary<string, ReadonlyGroup> ReadOnlyGroups
        {
            get
            {
                // The static property initializers below run during type initialization, before
                // this getter can execute, so the seven groups passed in are already constructed.
                if(_readOnlyGroups == null)
                {
                    _readOnlyGroups = new Dictionary<string, ReadonlyGroup>();
                    AddReadonlyGroups(EmployeesReadGroup, MSizeReadGroup, MTypeReadGroup , CustomerReadGroup, VendorReadGroup, JobBillingsReadGroup, JobLaborReadGroup );
                }
                return _readOnlyGroups;
            }
        }

        /// <summary>
        /// Skips a null group, a group whose MainRole is empty, and any MainRole already present,
        /// so when two groups share a MainRole the first one passed wins.
        /// </summary>
        static void AddReadonlyGroup(ReadonlyGroup? rog)
        {
            if (rog != null && rog.MainRole.NotEmpty() && !_readOnlyGroups.ContainsKey(rog.MainRole))
            {
                _readOnlyGroups.Add(rog.MainRole, rog);
            }
        }

        static void AddReadonlyGroups(params ReadonlyGroup[] rogs)
        {
            foreach (var rog in rogs)
            {
                AddReadonlyGroup(rog);
            }
        }

        /// <summary>
        /// Registered groups are found by an exact, case-sensitive key match. An unregistered role
        /// gets a new ReadonlyGroup built from that role alone, and that group is not cached, so
        /// repeated calls return different instances.
        /// </summary>
        public static ReadonlyGroup GetReadonlyGroup(string role)
        {
            if(ReadOnlyGroups.ContainsKey(role))
            {
                return ReadOnlyGroups[role];
            }
            else
            {
                return new ReadonlyGroup(role);
            }
        }

        /// <summary>
        /// The read groups are built once at type initialization and shared; ReadOnlyGroups stores
        /// these same instances.
        /// </summary>
        public static ReadonlyGroup EmployeesReadGroup { get; } = new ReadonlyGroup(Employees, TimeCards, TimeClock, FieldTickets, ClockPunches, ClockPunchManager);

        /// <summary>
        /// MSizes and MTypes list the same other roles, each group leading with its own name.
        /// </summary>
        public static ReadonlyGroup MSizeReadGroup { get; } = new ReadonlyGroup(MSizes, MTypes, PurchaseOrders, Shippers, WorkOrders, Jobs, Bids);
        public static ReadonlyGroup MTypeReadGroup { get; } = new ReadonlyGroup(MTypes, MSizes, PurchaseOrders, Shippers, WorkOrders, Jobs, Bids);

        public static ReadonlyGroup CustomerReadGroup { get; } = new ReadonlyGroup(Customers, Bids, Jobs, Shippers);

        public static ReadonlyGroup VendorReadGroup { get; } = new ReadonlyGroup(Vendors, Jobs, PurchaseOrders, WorkOrders);

        public static ReadonlyGroup JobBillingsReadGroup { get; } = new ReadonlyGroup(JobBillings, Jobs);

        public static ReadonlyGroup JobLaborReadGroup { get; } = new ReadonlyGroup(JobLabor, Jobs);

        #endregion

        #region FullLists
        /// <summary>
        /// Yields every constant declared above in a hand-kept order; a new constant must be added
        /// here and to List to appear in either enumeration.
        /// </summary>
        public static IEnumerable<string> Roles
        {
            get
            {
                yield return Administrator;
                yield return Super;
                yield return Bids;
                yield return CanEditSelf;
                yield return TimeCards;
                yield return ClockPunches;
                yield return Department;
                yield return Labor;
                yield return JobLabor;
                yield return ClockPunchManager;
                yield return PurchaseOrders;
                yield return Takeoff;
                yield return Vendors;
                yield return Jobs;
                yield return Welding;
                yield return Employees;
                yield return WorkOrders;
                yield return Shippers;
                yield return Inventory;
                yield return Customers;
                yield return Nesting;
                yield return PayrollReports;
                yield return FieldTickets;
                yield return TaxRates;
                yield return JobBillings;
                yield return MTypes;
                yield return MSizes;
                yield return Company;
                yield return TimeClock;
                yield return PersonalTimeClock;
                yield return RemoteTimeTickets;
                yield return ReportDesigner;
            }
        }

        /// <summary>
        /// The first argument is spaced display text for compound names, and the second is always
        /// the constant itself; each enumeration constructs new RoleType objects.
        /// </summary>
        public static IEnumerable<RoleType> List
        {
            get
            {
                yield return new RoleType(Administrator, Administrator);
                yield return new RoleType(Super, Super);
                yield return new RoleType(Bids, Bids);
                yield return new RoleType("Can Edit Self", CanEditSelf);
                yield return new RoleType("Time Cards", TimeCards);
                yield return new RoleType("Field Tickets", FieldTickets);
                yield return new RoleType("Clock Punches", ClockPunches);
                yield return new RoleType(Department, Department);
                yield return new RoleType(Labor, Labor);
                yield return new RoleType("Job Labor", JobLabor);
                yield return new RoleType("Purchase Orders", PurchaseOrders);
                yield return new RoleType(Takeoff, Takeoff);
                yield return new RoleType(Vendors, Vendors);
                yield return new RoleType(Jobs, Jobs);
                yield return new RoleType(Welding, Welding);
                yield return new RoleType(Employees, Employees);
                yield return new RoleType("Work Orders", WorkOrders);
                yield return new RoleType(Shippers, Shippers);
                yield return new RoleType(Inventory, Inventory);
                yield return new RoleType(Customers, Customers);
                yield return new RoleType(Nesting, Nesting);
                yield return new RoleType("Clock Punch Manager", ClockPunchManager);
                yield return new RoleType("Payroll Reports", PayrollReports);
                yield return new RoleType("Tax Rates", TaxRates);
                yield return new RoleType("Job Billing", JobBillings);
                yield return new RoleType("Material Types", MTypes);
                yield return new RoleType("Material Sizes", MSizes);
                yield return new RoleType(Company, Company);
                yield return new RoleType("Time Clock", TimeClock);
                yield return new RoleType("Personal Time Clock", PersonalTimeClock);
                yield return new RoleType("Remote Time Ticket", RemoteTimeTickets);
                yield return new RoleType("Report Designer", ReportDesigner);
            }
        }

        /// <summary>
        /// Sorts with the default culture-aware string comparer, so "Shippers" comes before "SUPER"
        /// here, though an ordinal sort would put it after.
        /// </summary>
        public static IEnumerable<string> SortedRoles
        {
            get
            {
                return Roles.OrderBy(s => s);
            }
        }

        #endregion
    }
}

using Calteto.Repository;
namespace Cards.Documents;

/// <summary>
/// Central authorization policy for Cards.
/// <para>
/// Resolution order for document, template, design and UI actions:
/// 1) if no further authorization is needed, return true late in the rules;
/// 2) if userEX.IsAdministrator() is true or IsSuperUser() is true, return true - the Administrator/SUPER set in AD will authorize
/// 3) voters for remaining cases: Create["DocumentName"] Edit["DocumentName"] Load["DocumentName"]
/// 4) Other voters such as <see cref="IsAuthorized(user, Group)"/> , <see cref="Roles"/>, <see cref="Group"/> are used by UI conditional visibility settings,
/// </para>
/// </summary>
public static class CardsAuthorization
{
    /// <summary>
    /// Informational Tab Reports UpdateDesigner, DatabaseCheck, TGI, CardsVersionFull, BypassIndustryAuthorization, CustomerReportWithEstimators
    /// </summary>
    public const string Administrator = "Administrator";

    /// <summary>
    /// Informational Tab Reports EmployeeRolesReport
    /// </summary>
    public const string Super = "SUPER";

    /// <summary>
    /// Main Menu Bids
    /// </summary>
    public const string Bids = "Bids";

    /// <summary>
    /// read-only except View / Self / Individual employee, attribute role. Individual page changes require role CanEditSelf.
    /// ManageBidGroups from employees
    /// </summary>
    public const string CanEditSelf = "CanEditSelf";

    /// <summary>
    /// Main Menu Admin, Employee setting Roles
    /// </summary>
    public const string Employees = "Employees";

    /// <summary>
    /// Is used in the employees list to determine roles, SHOP is extra
    /// </summary>
    public const string Department = "Department";

    /// <summary>
    /// Main Menu Admin Data, Data Tab InventoryReport
    /// </summary>
    public const string Inventory = "Inventory";

    /// <summary>
    /// Main Menu Jobs
    /// </summary>
    public const string Jobs = "Jobs";

    /// <summary>
    /// Info Tab Reports FieldTicketsReport
    /// </summary>
    public const string FieldTickets = "FieldTickets";

    /// <summary>
    /// Info Tab Reports ActiveJobLaborReport,WorkOrderLaborReport
    /// </summary>
    public const string Labor = "Labor";

    /// <summary>
    /// Info Tab Reports ActiveJobLaborReport,WorkOrderLaborReport
    /// </summary>
    public const string JobLabor = "JobLabor";

    /// <summary>
    /// Main Menu Purchasing
    /// </summary>
    public const string PurchaseOrders = "PurchaseOrders";

    /// <summary>
    /// Main Menu Jobs, Jobs Tab Shippers
    /// </summary>
    public const string Shippers = "Shippers";

    /// <summary>
    /// Main Menu Welding
    /// </summary>
    public const string Takeoff = "Takeoff";

    /// <summary>
    /// Info Tab Reports TimeCardReport
    /// </summary>
    public const string TimeCards = "TimeCards";

    /// <summary>
    /// Main Menu Labor, Info Tab Reports PunchReport, EmployeeHoursPageReport
    /// </summary>
    public const string ClockPunches = "ClockPunches";

    /// <summary>
    /// Main Menu MenuLabor ep_ClockPunchManager hiding editing functions Get/upload/synchronize/filter out hidden
    /// </summary>
    public const string ClockPunchManager = "ClockPunchManager";

    public const string Vendors = "Vendors";
    public const string Welding = "Welding";

    /// <summary>
    /// Jobs Tab WorkOrders
    /// </summary>
    public const string WorkOrders = "WorkOrders";

    /// <summary>
    /// Main Menu Sales, Main menu Reports
    /// </summary>
    public const string Customers = "Customers";

    /// <summary>
    /// Data Tab Nesting
    /// </summary>
    public const string Nesting = "Nesting";

    /// <summary>
    /// Info Tab Reports Payroll Summary, Payroll Details, Departmental Reports etc
    /// </summary>
    public const string PayrollReports = "PayrollReports";

    public const string TaxRates = "TaxRates";

    /// <summary>
    /// AgedBillingsReport
    /// </summary>
    public const string JobBillings = "JobBillings";

    /// <summary>
    /// Admin Data Material Types
    /// </summary>
    public const string MTypes = "MTypes";

    /// <summary>
    /// Admin Data Material Sizes
    /// </summary>
    public const string MSizes = "MSizes";

    /// <summary>
    /// Main Menu Company Settings, employee page editing multi offices, EmployerAggregation,MinimumTimeDeductions,PostPayPeriodReportAndTemplates
    /// PostPayPeriodReport, PayPeriodRevenueReport,
    /// </summary>
    public const string Company = "Company";

    /// <summary>
    /// Main Menu Clock, company admin toggle company timecard vs private timecard. Cards_Clock platform
    /// </summary>
    public const string TimeClock = "TimeClock";

    /// <summary>
    /// Cannot be added in AD, editing a personal timecard, assigned individually like Bids
    /// </summary>
    public const string PersonalTimeClock = "PersonalTimeClock";

    /// <summary>
    /// Remote time tickets (job hours input via Cards_Clock)
    /// </summary>
    public const string RemoteTimeTickets = "RemoteTimeTickets";

    /// <summary>
    /// Admin Check Report Designer ProductionKey = reportDesignerKey
    /// </summary>
    public const string ReportDesigner = "ReportDesigner";
    /// <summary>
    /// Adding a role means adding it here and in RoleTypes. The two lists are kept in different
    /// orders.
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
    /// The first argument is the display text and the second is the stored role key.
    /// </summary>
    public static IEnumerable<RoleType> RoleTypes
    {
        get
        {
            yield return new RoleType(Administrator, Administrator);
            yield return new RoleType(Super, Super);
            yield return new RoleType(Bids, Bids);
            yield return new RoleType("Can Edit Self",CanEditSelf);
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

    public static IEnumerable<RoleType> Departments
    {
        get
        {
            // Department names are plain strings separate from Roles. They are assigned through
            // the Department role.
            yield return new RoleType("SHOP", "SHOP");
            yield return new RoleType("FIELD", "FIELD");
            yield return new RoleType("OFFICE", "OFFICE");
        }
    }

    public static IReadOnlyDictionary<string, ReadonlyGroup> ReadOnlyGroups() => _readOnlyGroups;

    private static Dictionary<string, ReadonlyGroup> BuildReadOnlyGroups()
    {
        var dict = new Dictionary<string, ReadonlyGroup>();
        foreach (var g in new[]
                 {
                     EmployeesReadGroup, MSizeReadGroup, MTypeReadGroup,
                     CustomerReadGroup, VendorReadGroup, JobBillingsReadGroup, JobLaborReadGroup
                 })
        {
            // Groups are keyed by MainRole, and a later group with the same MainRole replaces an
            // earlier one. Null groups and empty MainRoles are skipped rather than throwing.
            if (g is not null  && g.MainRole.NotEmpty())
                dict[g.MainRole] = g;
        }
        return dict;
    }

    /// <summary>
    /// Never returns null. An unknown role gets a fresh group with no extra roles, so callers can
    /// enumerate it without a null check.
    /// </summary>
    public static ReadonlyGroup GetReadonlyGroup(string role)
        => _readOnlyGroups.TryGetValue(role, out var g)
            ? g
            : new ReadonlyGroup(role, Array.Empty<string>());

    #region roleForReadOnly
    public static ReadonlyGroup EmployeesReadGroup { get; } =
        new(Employees, [TimeCards, TimeClock, FieldTickets, ClockPunches, ClockPunchManager]);

    public static ReadonlyGroup MSizeReadGroup { get;  } =
        new(MSizes, [MTypes, PurchaseOrders, Shippers, WorkOrders, Jobs, Bids]);

    public static ReadonlyGroup MTypeReadGroup { get; } =
        new(MTypes, [MSizes, PurchaseOrders, Shippers, WorkOrders, Jobs, Bids]);

    public static ReadonlyGroup CustomerReadGroup { get; } =
        new(Customers, [Bids, Jobs, Shippers]);

    public static ReadonlyGroup VendorReadGroup { get; } =
        new(Vendors, [Jobs, PurchaseOrders, WorkOrders]);

    public static ReadonlyGroup JobBillingsReadGroup { get; } =
        new(JobBillings, [Jobs]);

    public static ReadonlyGroup JobLaborReadGroup { get; } =
        new(JobLabor, [Jobs]);
    #endregion
    /// <summary>
    /// Each group grants access when the user holds any one of its member roles.
    /// </summary>
    private static readonly Group _materialGroup = new(Inventory, PurchaseOrders, Vendors);
    private static readonly Group _jobsGroup = new(Jobs, Takeoff, Shippers, WorkOrders, Customers, Nesting);
    private static readonly Group _shippersGroup = new(Jobs, Shippers);
    private static readonly Group _workorderGroup = new(Jobs, WorkOrders);
    private static readonly Group _payrollGroup = new(Labor, ClockPunches, ClockPunchManager, TimeCards, PayrollReports, Employees, FieldTickets, PayrollReports);
    private static readonly Group _clockGroup = new(ClockPunches, ClockPunchManager, TimeClock, PersonalTimeClock, TimeCards);
    private static readonly Group _customerGroup = new(Customers, Bids, Jobs, Shippers);
    private static readonly Group _vendorGroup = new(Vendors, PurchaseOrders, WorkOrders);
    private static readonly Group _businessGroup = new(Vendors, Customers, Bids, Jobs, Shippers, PurchaseOrders, WorkOrders);
    /// <summary>
    /// Static fields and auto-property initializers run in textual order, so the ReadonlyGroup
    /// properties above are already built when this runs. If this line moved above them, every
    /// group would still be null, the null check would skip them all, and the lookup would stay
    /// empty for the life of the process.
    /// </summary>
    private static readonly Dictionary<string, ReadonlyGroup> _readOnlyGroups = BuildReadOnlyGroups();

    public static Group MaterialGroup => _materialGroup;
    public static Group JobsGroup => _jobsGroup;
    public static Group ShippersGroup => _shippersGroup;
    public static Group WorkOrdersGroup => _workorderGroup;
    public static Group PayrollGroup => _payrollGroup;
    public static Group ClockGroup => _clockGroup;
    public static Group BusinessGroup => _businessGroup;
    public static Group CustomerGroup => _customerGroup;
    public static Group VendorGroup => _vendorGroup;

    /// <summary>
    /// Sorted with the default string comparer, which is culture-sensitive.
    /// </summary>
    public static IEnumerable<string> SortedRoles => Roles.OrderBy(s => s);

    /// <summary>
    /// Authorizes information access or editing via any one of the groups roles.
    /// </summary>
    public static bool IsAuthorized(this user? u, Group group)
    {
        // This overload also requires IsReal, unlike the params overload below. Administrators and
        // super users pass before any group role is examined.
        if (u.IsReal() && u.IsAuthenticated())
        {
            if (u.IsAdministrator() || u.IsSuperUser()) return true;
            foreach (var r in group.Roles)
            {
                if (u!.IsInRole(r)) return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Authorizes information access or editing via any one of the roles.
    /// </summary>
    public static bool IsAuthorized(this user? u, params string[] roles)
    {
        if (u.IsAuthenticated())
        {
            if (u.IsAdministrator() || u.IsSuperUser()) return true;
            foreach (var r in roles)
            {
                // A null user yields false here rather than throwing.
                if (u?.IsInRole(r) ?? false) return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Authorizes information access or editing via any one of the group view roles.
    /// </summary>
    public static bool IsViewAuthorized(this user? u, string role)
    {
        if (u.IsAuthenticated())
        {
            if (u.IsAdministrator() || u.IsSuperUser() || u.IsInViewRole(role)) return true;
        }
        return false;
    }

    /// <summary>
    /// Authorizes information access or editing via any one group view roles.
    /// </summary>
    public static bool IsViewAuthorized(this user? u, Group group)
    {
        if (u.IsReal() && u.IsAuthenticated())
        {
            if (u.IsAdministrator() || u.IsSuperUser()) return true;
            foreach (var r in group.Roles)
            {
                if (u!.IsInViewRole(r)) return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Authorizes information access or editing via any one of the view roles.
    /// </summary>
    public static bool IsViewAuthorized(this user? u, params string[] roles)
    {
        if (u.IsAuthenticated())
        {
            // Administrator and SUPER are checked as plain role membership here, not through
            // IsAdministrator or IsSuperUser.
            if (u.IsInRole(Administrator) || u.IsInRole(Super)) return true;
            foreach (var r in roles)
            {
                if (u.IsInViewRole(r)) return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Authorizes a role that has an edit or admin suffix.
    /// </summary>
    public static bool IsAuthorized(this user? u, string role)
    {
        if (u.IsAuthenticated())
        {
            if (u.IsAdministrator() || u.IsSuperUser() || u.IsInRole(role)) return true;
        }
        return false;
    }
    /// <summary>
    /// Create[docType]
    /// </summary>
    public static Task<bool> CreateAuthorized(this user? u, string docType)
    {
        // RemoteTimeTicket types are decided only by RemoteTimeTicketAccess. The attribute rules
        // and role policies are never consulted for them.
        if (RemoteTimeTicketAccess.IsDocType(docType))
            return Task.FromResult(RemoteTimeTicketAccess.HasPermission(u));
        // Non-persistent view types can never be created or saved, even by administrators, because
        // this check runs before any admin check.
        if (IsNonPersistentViewType(docType))
            return Task.FromResult(false);

        var type = GenericsService.DocumentType(docType);
        // An attribute on the document type can grant access on its own. When it does not, the
        // decision falls back to the role policy for the type name.
        if (type != null && CardsAuthAttributeEX.IsCreateAuthorized(u, type))
            return Task.FromResult(true);

        // read_only is false, so the read-only catalog shortcut does not apply to creation.
        return u.FuncAuthorized(docType, (user? us, string r) => us.IsCreateAuthorized(r), false);
    }

    public static Task<bool> CreateAuthorized(this user? u, IMainDocument? doc)
    {
        if (doc is null) return Task.FromResult(false);
        // Access to a concrete remote ticket depends on its owner, so a user may be limited to
        // their own tickets.
        if (doc is RemoteTimeTicket rtt)
            return Task.FromResult(RemoteTimeTicketAccess.CanWrite(u, rtt.OwnerUserId));
        // Both the declared docType and the runtime class name are checked, so a view is caught
        // whichever name it carries.
        if (IsNonPersistentViewType(doc.docType) || IsNonPersistentViewType(doc.GetType().Name))
            return Task.FromResult(false);

        if (doc is business biz)
        {
            // The customer and vendor flags must be set from the id before BusinessAuthorized
            // reads them.
            biz.EnsureKindFromId();
            return Task.FromResult(BusinessAuthorized(u, biz, (user? us, string r) => us.IsCreateAuthorized(r)));
        }

        // Types that match against the user through their attribute are decided by the attribute
        // alone, with no role-policy fallback.
        if (doc.GetType().CardsAuthMatchUser() != null) return Task.FromResult(CardsAuthAttributeEX.IsCreateAuthorized(u, doc));

        if (CardsAuthAttributeEX.IsCreateAuthorized(u, doc)) return Task.FromResult(true);

        return u.FuncAuthorized(doc.docType, (user? us, string r) => us.IsCreateAuthorized(r), false);
    }

    public static Task<bool> SaveAuthorized(this user? u, string docType)
    {
        if (RemoteTimeTicketAccess.IsDocType(docType))
            return Task.FromResult(RemoteTimeTicketAccess.HasPermission(u));
        if (IsNonPersistentViewType(docType))
            return Task.FromResult(false);

        var type = GenericsService.DocumentType(docType);
        if (type != null && CardsAuthAttributeEX.IsEditAuthorized(u, type))
            return Task.FromResult(true);

        return u.FuncAuthorized(docType, (user? us, string r) => us.IsEditAuthorized(r), false);
    }

    public static async Task<bool> SaveAuthorized(this user? u, Type docType)
    {
        // Both a governed Type and a matching type name route to the remote ticket permission.
        if (RemoteTimeTicketAccess.Governs(docType) || RemoteTimeTicketAccess.IsDocType(docType?.Name))
            return RemoteTimeTicketAccess.HasPermission(u);
        if (IsNonPersistentViewType(docType?.Name))
            return false;
        if (docType != null && CardsAuthAttributeEX.IsEditAuthorized(u, docType))
            return true;

        return await u.FuncAuthorized(docType.Name, (user? us, string r) => us.IsEditAuthorized(r), false);
    }

    public static async Task<bool> SaveAuthorized(this user? u, IMainDocument? doc)
    {
        if (doc is null) return false;
        if (doc is RemoteTimeTicket rtt)
            return RemoteTimeTicketAccess.CanWrite(u, rtt.OwnerUserId);
        if (IsNonPersistentViewType(doc.docType) || IsNonPersistentViewType(doc.GetType().Name))
            return false;

        if (doc is business biz)
        {
            biz.EnsureKindFromId();
            if (BusinessAuthorized(u, biz, (user? us, string r) => us.IsEditAuthorized(r)))
                return true;

            return false;
        }

        // Active users who may edit Bids may also save the Company document, in addition to the
        // normal Company role.
        if (doc is Company && u?.IsActive == true && u is not null && u.IsEditAuthorized(Bids))
            return true;

        if (doc.GetType().CardsAuthMatchUser() != null) return CardsAuthAttributeEX.IsEditAuthorized(u, doc);

        if (CardsAuthAttributeEX.IsEditAuthorized(u, doc)) return true;

        return await u.FuncAuthorized(doc.docType, (user? us, string r) => us.IsEditAuthorized(r), false);
    }

    /// <summary>
    /// The user needs the role for at least one flagged kind. For example, a business flagged as
    /// both customer and vendor passes with only Vendors. A business with neither flag passes with
    /// either role.
    /// </summary>
    private static bool BusinessAuthorized(user? u, business biz, Func<user?, string, bool> authorized)
    {
        if (!biz.IsCustomer && !biz.IsVendor)
            return authorized(u, Customers) || authorized(u, Vendors);

        var allowed = false;
        if (biz.IsCustomer) allowed |= authorized(u, Customers);
        if (biz.IsVendor) allowed |= authorized(u, Vendors);
        return allowed;
    }

    public static Task<bool> LoadAuthorized(this user? u, string docType) => LoadAuthorized(u, docType, true);

    /// <summary>
    /// Missing-document probes (notes, drawings) may not map to one role policy; pass
    /// <paramref name="reportDenial"/> false so denied reads are authoritative empty results.
    /// </summary>
    public static Task<bool> LoadAuthorized(this user? u, string docType, bool reportDenial)
    {
        // Non-persistent views are not rejected here. Reads of Labor and JobLabor continue to
        // their own roles in the policy.
        if (RemoteTimeTicketAccess.IsDocType(docType))
            return Task.FromResult(RemoteTimeTicketAccess.HasPermission(u));

        var type = GenericsService.DocumentType(docType);
        if (type != null && CardsAuthAttributeEX.IsViewAuthorized(u, type))
            return Task.FromResult(true);

        // read_only is true, which enables the catalog shortcut. With reportDenial false, a denial
        // returns false silently.
        return u.FuncAuthorized(docType, (user? us, string r) => us.IsReadAuthorized(r), true, reportDenial);
    }

    /// <summary>
    /// Single view permission for <paramref name="docType"/>; indirect reads should call
    /// <see cref="LoadAuthorized(user?, string)"/> on the pointed-to doc type instead.
    /// </summary>
    public static bool TryGetFuncAuthorizedPolicy(string docType, out FuncAuthorizedPolicy policy)
    {
        // A docType gets either one role or one group, never both. Strings are matched with
        // case-sensitive ordinal comparison, so "timecard" and "TimeCard" differ.
        string? role = null;
        Group? group = null;
        switch (docType)
        {
            case "DxReportInfo": role = ReportDesigner; break;
            case "WelderQualification":
            case nameof(WeldingProcedure):
            case "PQR": role = Welding; break;
            case "SandboxNest2":
            case "SandboxNest": role = Jobs; break;
            case "Nest":
            case "calcNest": role = Nesting; break;
            case nameof(material):
            case nameof(inventory):
            case nameof(materialTestReport): role = Inventory; break;
            case nameof(prospect):
            case nameof(business): group = BusinessGroup; break;
            case "bidGroupTemplate":
            case "bidTemplate":
            case "bidSOV":
            case "oldBidDrawing":
            case "NextScopeNumber": role = Bids; break;
            case nameof(sovScope): role = Jobs; break;
            case "Hardware":
            case "ComputerVersion": role = Administrator; break;
            // Both "last" and ClockOperation are readable by any clock-related role.
            case "last": group = ClockGroup; break;
            case "mini":
            case "employee":
            case "template": role = Employees; break;
            case "CardsDepartment": role = Department; break;
            case "wpsPin": role = Welding; break;
            case "SavedLayout":
            case "UserRecentHistory": role = Employees; break;
            case "bidAlternate":
            case "scopeSnippet":
            case "bid":
            case "bidAssembly":
            case "bidItemLink":
            case "bidLineItem":
            case "bidGroup":
            case "bidPrice":
            case "bidPin":
            case "NextBidNumber":
            case "bidDrawing":
            case "bidPart":
            case "bidNote":
            case "bidNest": role = Bids; break;
            case nameof(jobSubmittal):
            case nameof(job):
            case nameof(part):
            case nameof(assembly):
            case nameof(jobGroup):
            case nameof(sovGroup):
            case nameof(sovPrice):
            case nameof(jobExtra):
            case nameof(jobPin):
            case nameof(jobSOV):
            case "NextJobNumber":
            case nameof(drawing):
            case nameof(partdef):
            case "jobNest":
            case nameof(jobNote):
            case nameof(sovPart):
            case nameof(sovNest):
            case nameof(jobRequirement):
            case nameof(jobChangeOrder): role = Jobs; break;
            case nameof(jobBilling): role = JobBillings; break;
            case "NextPONumber":
            case nameof(poitem):
            case nameof(purchaseorder): role = PurchaseOrders; break;
            case nameof(msize):
            case nameof(mtype): role = Administrator; break;
            case "shipperItem":
            case nameof(shipperitem):
            case "NextShipperNumber":
            case nameof(shipper): role = Shippers; break;
            case "NextWONumber":
            case nameof(workorder):
            case "workorderitem": role = WorkOrders; break;
            case nameof(vender): role = Vendors; break;
            case nameof(customer): role = Customers; break;
            case "ClockOperation": group = ClockGroup; break;
            case nameof(Company): role = Company; break;
            case nameof(user):
            case "JobTypes":
            case "ReportDoc":
            case nameof(taxrate):
            case nameof(StandardJobRequirements): role = Administrator; break;
            case nameof(timecard): role = TimeCards; break;
            case "TimeTicket": role = FieldTickets; break;
            case nameof(Labor): role = Labor; break;
            case nameof(JobLabor): role = JobLabor; break;
            case "AccruedVacation": role = Employees; break;
        }

        // The policy is always assigned, even on a miss. Callers should trust it only when the
        // method returns true.
        policy = new FuncAuthorizedPolicy(role, group);
        return role != null || group != null;
    }

    public static bool IsReadOnlyCatalogType(string docType) => AllReadonly(docType);
 
    /// <summary>
    /// Virtual report/query view types — not entity naming. Do not add design tables here
    /// unless createDesignRead is false and they appear as an adapter's OriginalType.
    /// </summary>
    public static bool IsNonPersistentViewType(string? docType) =>
        docType == JobLabor || docType == Labor;

    /// <summary>
    /// A string argument is treated as a type name. Any other object is judged by its runtime class
    /// name.
    /// </summary>
    public static bool IsNonPersistentView(object? doc) =>
        doc is string s
            ? s is JobLabor or Labor
            : IsNonPersistentViewType(doc?.GetType().Name);

    /// <summary>
    /// Report adapters, shells needing edit-role openers, and JobLabor/Labor never persist.
    /// </summary>
    public static bool ShouldPersistDocument(object? doc, string? declaredType = null)
    {
        if (doc is not null && IsNonPersistentView(doc))
            return false;

        // A declared type name takes precedence over the runtime class name when both are
        // available.
        return !IsNonPersistentViewType(declaredType ?? doc?.GetType().Name);
    }
    /// <summary>
    /// docs are denied access if <see name="Self"/> on report doc edits or JobTypes
    /// These are typed documents, docType is a string type T.Name 
    /// </summary>
    public static async Task<bool> FuncAuthorized(this user? u, string docType,Func<user?, string, bool> authorized, 
            bool? read_only = false, bool reportDenial = true)
    {
        // The order of the steps matters. Non-persistent views are rejected for writes before
        // anything else, missing or inactive users are rejected next, and read-only catalog types
        // are allowed before any policy lookup, so any active user can read them.
        try
        {
            // Labor and JobLabor are report views. They may be read through their policy roles but
            // never created or saved.
            if (IsNonPersistentViewType(docType) && read_only != true)
                return false;

            if (u is null || !u.IsActive)
                return false;

            // Only reads take this shortcut. Writes to the same catalog types still go through the
            // policy below, where most of them map to Administrator.
            if (read_only == true && AllReadonly(docType))
            {
                if (u?.IsActive == true)
                    return true;
            }

            // A type with no entry in the policy switch is denied. The denial is reported only
            // when the caller asked for reporting.
            if (!TryGetFuncAuthorizedPolicy(docType, out var policy))
            {
                if (reportDenial)
                {
                    var key = $"Not Authorized {u?.Email} for {docType} (no policy)";
                    await Calteto.Services.ErrorServiceFactory.Current.SendAsync(key);
                }
                return false;
            }

            // The Company read shortcut sits after the policy lookup, so it is only reached for an
            // active user.
            if (docType == Company && read_only == true)
                return true;

            // A single role is checked with the caller's delegate: create, edit or read. The
            // denial report is skipped for denials that are expected, namely read-only bid users
            // and self-service timecard readers.
            if (policy.Role is { } role)
            {
                var auth = authorized(u, role);
                if (!auth & reportDenial && !IsExpectedReadOnlyBidDenial(u, docType)
                    && !IsExpectedTimecardReadDenial(u, docType, read_only))
                    await Calteto.Services.ErrorServiceFactory.Current
                        .SendAsync("Not Authorized " + u!.Email + " for " + docType);
                return auth;
            }

            if (policy.Group is { } group)
            {
                // For a group, any one member role granted by the delegate is enough. For example,
                // a user holding only TimeClock passes a ClockGroup check.
                var auth = group.Roles.Any(r => authorized(u, r));
                if (!auth & reportDenial)
                    await Calteto.Services.ErrorServiceFactory.Current
                        .SendAsync("Not Authorized " + u?.Email + " for " + docType);
                return auth;
            }
        }
        catch (Exception ex)
        {
            await Calteto.Services.ErrorServiceFactory.Current.SendAsync(ex);
            // The exception is reported and then rethrown, so callers still see it. An exception
            // from the delegate or from the error service itself also ends up here.
            throw;
        }

        // This is reached only when the policy carries neither a role nor a group.
        if (reportDenial)
        {
            var key = $"Not Authorized {u?.Email} for {docType} (no policy)";
            await Calteto.Services.ErrorServiceFactory.Current.SendAsync(key);
        }
        return false;
    }

    /// <summary>Full Time Cards grid; false for self/field-only timecard readers.</summary>
    public static bool MayReadTimeCards(user? u)
    {
        if (u is null) return false;
        // Membership is checked with plain IsInRole, so roles granted only through read-only
        // groups do not count here.
        return IsReadAuthorized(u, TimeCards);
    }

    private static bool IsExpectedReadOnlyBidDenial(user? u, string docType)
        => BidSaveAuthorization.IsBidType(docType) && BidSaveAuthorization.IsReadOnly(u);

    /// <summary>
    /// Self / ClockPunches users may open their own timecard; use LoadDenied for other timecards.
    /// </summary>
    private static bool IsExpectedTimecardReadDenial(user? u, string docType, bool? readOnly)
    {
        // This applies only to reads of exactly "timecard". Writes and other types are always
        // reported normally.
        if (readOnly != true || !string.Equals(docType, "timecard", StringComparison.Ordinal))
            return false;
        if (MayReadTimeCards(u))
            return false;

        // Users without full TimeCards read but holding a clock or payroll role are expected to be
        // denied the full grid, so their denial is not reported.
        return IsAuthorized(u, ClockPunches, ClockPunchManager, Employees, FieldTickets, PayrollReports,
            TimeClock, PersonalTimeClock);
    }
    /// <summary>
    /// Docs with no roles to check and report resolves authorization
    /// </summary>
    private static bool AllReadonly(string docType)
    {
        // These types are readable by every active user through FuncAuthorized. Several of them
        // map to Administrator for writes.
        if (docType == nameof(ReportDoc))
            return true;
        if (docType == nameof(JobTypes))
            return true;
        if (docType == nameof(StandardJobRequirements))
            return true;
        if (docType == nameof(mtype))
            return true;
        if (docType == nameof(msize))
            return true;
        if (docType == nameof(taxrate))
            return true;
        if (docType == nameof(DxReportInfo))
            return true;
        return false;		
    }
    public static bool NotAuthorized(this user? u, string role) => !u.IsAuthorized(role);

    public static bool NotAuthorized(this user? u, Group group) => !u.IsAuthorized(group);

    public static bool NotAuthorized(this user? u, params string[] roles) => !IsAuthorized(u, roles);

    public static bool NotEditAuthorized(this user? u, string role) => !u.IsEditAuthorized(role);

    public static bool NotCreateAuthorized(this user? u, string role) => !u.IsCreateAuthorized(role);

    public static bool NotViewAuthorized(this user? u, string role) => !u.IsViewAuthorized(role);

    public static bool NotViewAuthorized(this user? u, Group group) => !u.IsViewAuthorized(group);

    public static bool NotViewAuthorized(this user? u, params string[] roles) => !u.IsViewAuthorized(roles);

    /// <summary>
    /// Authorizes information editing via any one of the edit roles.
    /// </summary>
    public static bool IsEditAuthorized(this user? u, string role)
    {
        if (u.IsAuthenticated())
        {
            if (u.IsAdministrator() || u.IsSuperUser() || u.IsInEditRole(role)) return true;
        }
        return false;
    }
    /// <summary>
    /// Authorizes information access via admin or normal role no read-only role adding.
    /// Admin & Super = true, or isaccess role
    /// </summary>
    public static bool IsReadAuthorized(this user? u, string role)
    {
        if (u.IsAuthenticated())
        {
            if (u.IsAdministrator() || u.IsSuperUser() || u.IsInRole(role)) return true;
        }
        return false;
    }
    /// <summary>
    /// Authorizes information editing via any one of the create roles.
    /// </summary>
    public static bool IsCreateAuthorized(this user? u, string role)
    {
        if (u.IsAuthenticated())
        {
            if (u.IsAdministrator() || u.IsSuperUser() || u.IsInCreateRole(role)) return true;
        }
        return false;
    }
    /// <summary>
    /// Authorizes information editing via any one of the roles.
    /// </summary>
    public static bool IsSelfAuthorized(this user? u, string role, string empId)
    {
        // The employee id is compared by exact string equality with EmployeeId.
        if (!u.IsReal() || empId.IsEmpty()) return false;
        var e = empId;
        // Administrators may edit any record, including their own, without CanEditSelf.
        if (u.IsAdministrator())
            return true;
        if (u.IsSuperUser())
        {
            // Super users and role holders are blocked only on their own record. For example, a
            // Super with EmployeeId "7" editing employee "7" needs CanEditSelf, but may edit
            // employee "8" without it.
            if (u.EmployeeId == e && !u.IsInRole(CanEditSelf)) return false;
            return true;
        }
        if (u.IsInRole(role))
        {
            if (u.EmployeeId == e && !u.IsInRole(CanEditSelf)) return false;
            return true;
        }
        return false;
    }
    /// <summary>
    /// This is a single static value shared by every caller and thread.
    /// </summary>
    public static user? User { get; set; }

    /// <summary>AD-driven page-of-work grant for a load key; null when ungated.</summary>
    public readonly record struct FuncAuthorizedPolicy(string? Role, Group? Group);
}

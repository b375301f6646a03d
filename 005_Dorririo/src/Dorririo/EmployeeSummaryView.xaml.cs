/*
 * Groups employees and templates into department buckets for a tree view: the WPF control's
 * code-behind only initializes the XAML, and the view model does the work. Each load fetches
 * templates and company departments, stores employees in the shared Repository and wraps them as a
 * DocumentSet of employeeVM. FinalizeLoad then copies employees into _emps, and PopulateEmployees
 * rebuilds _employeeDepartments from _emps and _templates. ApplyDepartmentSort orders the groups
 * by _companyDepartments. Changing Filter or WeekEndingDate runs this path again, and the busy
 * counter wraps the async loads.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Services;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio;

/// <summary>
/// Interaction logic for EmployeeSummaryView.xaml
/// </summary>
public partial class EmployeeSummaryView : UserControl
{
    public EmployeeSummaryView()
    {
        InitializeComponent();
    }

    private void EmpTree_MouseWheel(object sender, MouseWheelEventArgs e) { }

    private void EmpTree_PreviewMouseWheel(object sender, MouseWheelEventArgs e) { }
}

/// <summary>
/// Department/employee selection VM.
/// </summary>
public class EmployeeSummaryViewModel :
   SelectionViewModelBase
{
    #region fields...

    /// <summary>
    /// Grouped tree source exposed as Departments; PopulateEmployees clears and rebuilds it from
    /// _emps and _templates.
    /// </summary>
    private ObservableCollection<empDepartment>     _employeeDepartments;
    private ObservableCollection<templateVM>        _templates;
    /// <summary>
    /// Flat list of employees currently shown, which Employee(empId) also searches before asking
    /// the service.
    /// </summary>
    private ObservableCollection<employeeVM>        _emps;
    private ObservableCollection<CompanyDepartment> _companyDepartments;
    /// <summary>
    /// Null until a load has run, so Employees returns an empty set until then.
    /// </summary>
    private DocumentSet<employeeVM>                 _loadedEmployees;
    private EmployeeService                         _empService;
    private TemplateService                         _tempService;

    private string                                  _filter = string.Empty; // backing for Filter
    private SelectionMode                           _selectionMode;
    private bool                                    _showTemplates;
    /// <summary>
    /// True by default, so the first WeekEndingDate assignment loads that week's employees.
    /// </summary>
    private bool                                    _showDate = true;
    /// <summary>
    /// Null until first read; the getter fills it through the setter.
    /// </summary>
    private DateTime?                               _weekEndingDate;
    private bool                                    _showFilter;

    #endregion

    public EmployeeSummaryViewModel(EmployeeService eService, TemplateService tService, ILocator loc)
        : base(loc)
    {
        _empService = eService;
        _tempService = tService;
        _emps = new ObservableCollection<employeeVM>();
        _employeeDepartments = new ObservableCollection<empDepartment>();
        _templates = new ObservableCollection<templateVM>();
        // Seeded with defaults so group ordering has a reference before the company's departments
        // arrive.
        _companyDepartments = new ObservableCollection<CompanyDepartment>(CompanyDepartment.CreateDefaults());
    }

    public EmployeeService EmpService => _empService;
    public TemplateService TempService => _tempService;
    public ObservableCollection<templateVM> Templates => _templates;

    /// <summary>
    /// Selection VMs are populated from repositories; nothing to persist on this surface.
    /// </summary>
    public override Task Save()
    {
        return Task.FromResult(0);
    }

    public void Add(employee emp)
    {
        // The employee goes into the department groups but not into _emps, so the next
        // PopulateEmployees rebuild leaves it out unless a load brings it back.
        Repository.StoreNew(emp);

        var evm = Locator.ResolveVM<employeeVM>(emp);

        AddEmployee(evm);

        CurrentItem = evm;
    }

    /// <summary>
    /// Same as add, only test for duplicates before attempting.
    /// </summary>
    /// <param name="emp"></param>
    public async void SafeAdd(employee emp)
    {
        // Adds only when the service reports no employee with this Id; callers cannot await this
        // method, so Add may run after SafeAdd has returned.
        if (await _empService.EmployeeExists(emp.Id) == false)
        {
            Add(emp);
        }
    }

    public ObservableCollection<empDepartment> Departments => _employeeDepartments;
    public bool FieldEmployeesOnly { get; set; }
    public bool TemplatesOnly { get; set; }

    public ObservableCollection<CompanyDepartment> CompanyDepartments => _companyDepartments;

    public IEnumerable<employee> SelectedEmployees
    {
        get
        {
            // Rows selected in the tree named "empTree" take priority; when none are selected,
            // CurrentItem alone is resolved.
            var selected = EmployeeTreeSelection.Resolve(GetSelected<employeeVM, TreeView>("empTree")).ToList();

            if (selected.Count > 0)
                return selected;

            return EmployeeTreeSelection.Resolve(new object[] { CurrentItem });
        }
    }

    public SelectionMode SelectionMode
    {
        get => _selectionMode;
        set
        {
            if (_selectionMode != value)
            {
                _selectionMode = value;
                RaisePropertyChanged(nameof(SelectionMode));
            }
        }
    }

    public bool ShowTemplates
    {
        get => _showTemplates;
        set
        {
            // Regroups even when the value is unchanged, because ShowTemplates decides in
            // AddEmployee whether templates get a group at all.
            _showTemplates = value;
            PopulateEmployees();
            RaisePropertyChanged(nameof(ShowTemplates));
        }
    }

    public DocumentSet<employeeVM> Employees
    {
        get
        {
            if (_loadedEmployees == null)
                return DocumentSet<employeeVM>.Empty();

            // Each read builds a new filtered set from the loaded one; matching ignores case, so a
            // filter of "SM" keeps a name such as "Smith".
            if (_filter.NotEmpty())
            {
                var filt = _filter.ToLower();

                return _loadedEmployees.Connect()
                    .Filter(e => e.Name.Contains(filt, StringComparison.OrdinalIgnoreCase))
                    .DocumentSet();
            }

            return _loadedEmployees;
        }
    }

    public async Task<employeeVM> Employee(string empId)
    {
        // Cached view models are returned first; a loaded one is appended to _emps but not placed
        // in any department group.
        var evm = _emps.FirstOrDefault(e => e.Id == empId);

        if (evm != null)
            return evm;

        var emp = await _empService.LoadAsync(empId);

        // Null when the service finds no employee with this Id.
        if (emp == null)
            return null;

        evm = new employeeVM(emp, Locator);

        _emps.Add(evm);

        return evm;
    }

    public DateTime? WeekEndingDate
    {
        get
        {
            // On first read the date defaults to the Saturday before today, and because it goes
            // through the setter, reading it can start a load.
            if (!_weekEndingDate.HasValue)
                WeekEndingDate = DateTime.Today.PreviousSaturday();
            return _weekEndingDate;
        }
        set
        {
            // The stored value is whatever NextSaturday yields, and the comparison uses that
            // snapped value, so assigning a date that snaps to the current week causes no reload.
            var dt = value.NextSaturday();

            if (_weekEndingDate != dt)
            {
                _weekEndingDate = dt;

                // A reload happens only while ShowDate is on; a null date just raises the change.
                if (dt.HasValue == true && ShowDate)
                    LoadEmployees(dt.Value);

                RaisePropertyChanged(nameof(WeekEndingDate));
            }
        }
    }

    public bool ShowDate
    {
        get => _showDate;
        set => Set(ref _showDate, value);
    }

    public bool ShowFilter
    {
        get => _showFilter;
        set => Set(ref _showFilter, value);
    }

    /// <summary>
    /// Runs templates, company departments, then employees for the week in that order; any failure
    /// is reported through the locator rather than thrown.
    /// </summary>
    async void LoadEmployees(DateTime we)
    {
        AddBusy();
        try
        {
            _emps.Clear();

            // The repository service takes the week-ending date as a long key.
            var wedate = we.ToLong();

            await LoadTemplates();
            await LoadCompanyDepartmentsAsync();

            Repository.StoreItems(await timeService.DepartmentEmployeesByWeekEnding(wedate, true));

            _loadedEmployees = Repository.DocumentSet((employee e) => new employeeVM(e, Locator));

            FinalizeLoad(_loadedEmployees);
        }
        catch (Exception ex)
        {
            Locator.SendError(ex);
        }
        finally
        {
            RemoveBusy();
        }
    }

    /// <summary>
    /// Clears cached templates from the repository, then finalizes with no employees; the templates
    /// get groups only while ShowTemplates is true. No busy marker is set, and errors reach the
    /// caller.
    /// </summary>
    public async Task LoadOnlyTemplates()
    {
        _templates.Clear();

        Repository.Clear<template>();

        await LoadCompanyDepartmentsAsync();

        var templates = await _tempService.All();

        // The instances StoreItems returns are the ones wrapped, so view models share the
        // repository's copies.
        templates = Repository.StoreItems(templates);

        RaisePropertyChanged(nameof(Templates));

        FinalizeLoad(Enumerable.Empty<employeeVM>(), templates.Select(t => new templateVM(t, Locator)));
    }

    /// <summary>
    /// Refills _templates and returns the stored templates; on failure it reports the error and
    /// returns an empty sequence.
    /// </summary>
    async Task<IEnumerable<template>> LoadTemplates()
    {
        AddBusy();
        try
        {
            _templates.Clear();

            var templates = await _tempService.All();

            templates = Repository.StoreItems(templates);

            _templates.AddRange(templates.Select(t => new templateVM(t, Locator)));

            RaisePropertyChanged(nameof(Templates));

            return templates;
        }
        catch (Exception ex)
        {
            Locator.SendError(ex);
        }
        finally
        {
            RemoveBusy();
        }
        return Enumerable.Empty<template>();
    }

    public string Filter
    {
        get => _filter;
        set
        {
            // Set reports whether the value changed, and only a change recomputes Employees and
            // rebuilds the groups from the filtered set.
            if (Set(ref _filter, value))
            {
                RaisePropertyChanged(nameof(Employees));
                FinalizeLoad(Employees);
            }
        }
    }

    /// <summary>
    /// Resolved from the locator on every access rather than held in a field.
    /// </summary>
    TimeCardService timeService => Locator.Current.Resolve<TimeCardService>();

    void FinalizeLoad(IEnumerable<employeeVM> emps, IEnumerable<templateVM> temps = null)
    {
        _emps.Clear();
        // Both lists are cleared even when temps is null, so a call with employees only leaves
        // _templates empty before regrouping.
        _templates.Clear();

        foreach (var emp in emps)
        {
            _emps.Add(emp);
        }

        if (temps != null)
        {
            foreach (var t in temps)
            {
                _templates.Add(t);
            }
        }

        PopulateEmployees();

        // In functional test mode the fixture employee is selected whenever it is among the loaded
        // employees.
        if (FunctionalTestMode.IsEnabled)
        {
            var fixtureEmp = _emps.FirstOrDefault(e => e.Id == "employee~functional-test");

            if (fixtureEmp != null && CurrentItem != fixtureEmp)
                CurrentItem = fixtureEmp;
        }
    }

    public async Task LoadActiveEmployees()
    {
        await LoadEmployees(true);
    }

    /// <summary>
    /// Unlike the date-based overload, this one has no catch: the busy marker is removed and the
    /// exception reaches the caller.
    /// </summary>
    async Task LoadEmployees(bool active)
    {
        try
        {
            AddBusy();

            await LoadTemplates();
            await LoadCompanyDepartmentsAsync();

            await Repository.LoadAll(() => _empService.DepartmentEmployees(active));

            _loadedEmployees = Repository.DocumentSet((employee e) => new employeeVM(e, Locator));

            FinalizeLoad(_loadedEmployees);
        }
        finally
        {
            RemoveBusy();
        }
    }

    public async Task LoadInActiveEmployees()
    {
        await LoadEmployees(false);
    }

    public void UnLoadInActiveEmployees()
    {
        // will keep only employees where IsActive == true
        _emps.Clear();

        // Takes active employees from the full loaded set, so any Filter in effect is not applied
        // here; with nothing loaded the list ends up empty.
        _emps.AddRange(_loadedEmployees?.Where(e => e.IsActive) ?? Enumerable.Empty<employeeVM>());

        PopulateEmployees();
    }

    public void NextWeek()
    {
        // The setter snaps the result to a Saturday and reloads if it differs.
        WeekEndingDate = WeekEndingDate.NextWeek();
    }

    public void PrevWeek()
    {
        WeekEndingDate = WeekEndingDate.PreviousSaturday();
    }

    protected override void SelectedItemChanged()
    {
        base.SelectedItemChanged();

        // Raised so bindings on CurrentItem refresh after a selection change.
        RaisePropertyChanged(nameof(CurrentItem));
    }

    void AddEmployee(employeeVM emp)
    {
        if (emp == null)
            return;

        // Templates go into a separate group named after their department plus " TEMPLATE", e.g.
        // "Field TEMPLATE", and are dropped entirely while ShowTemplates is off.
        if (emp is templateVM)
        {
            if (ShowTemplates)
            {
                var departmentName = string.Format("{0} {1}", emp.Department, "TEMPLATE");
                // is the template attached?
                var d = _employeeDepartments.FirstOrDefault(e => e.Department == departmentName);

                AddEmployeeToClass(d, emp, departmentName);

            }
        }
        else
        {
            var c = _employeeDepartments.FirstOrDefault(e => e.Department == emp.Department);

            AddEmployeeToClass(c, emp);
        }
    }

    /// <summary>
    /// An existing group gains the employee only if it is not already there; otherwise a new group
    /// is created, named by classname, then the department, then an empty string, and the groups
    /// are re-sorted.
    /// </summary>
    void AddEmployeeToClass(empDepartment c, employeeVM emp, string classname = null)
    {
        if (c != null)
        {
            if (!c.Employees.Contains(emp))
            {
                c.Employees.Add(emp);
            }
        }
        else
        {
            c = new empDepartment { Department = classname ?? emp.Department ?? string.Empty };

            c.Employees.Add(emp);

            // new department
            _employeeDepartments.Add(c);

            ApplyDepartmentSort();
        }
    }

    void PopulateEmployees()
    {
        // Employees are grouped before templates, and the final sort orders the groups by company
        // department.
        _employeeDepartments.Clear();
        foreach (var t in _emps)
        {
            AddEmployee(t);
        }
        foreach (var t in _templates)
        {
            AddEmployee(t);
        }
        ApplyDepartmentSort();
    }

    async Task LoadCompanyDepartmentsAsync()
    {
        try
        {
            // Replaces the department list with the company's in sorted order; on failure the
            // existing list is kept, defaults are added only if it is empty, and the error is
            // reported.
            var company = await Locator.GetCompany();

            company.EnsureDefaultDepartments();

            _companyDepartments.Clear();

            foreach (var dept in CompanyDepartment.Sorted(company.Departments))
            {
                _companyDepartments.Add(dept);
            }

            RaisePropertyChanged(nameof(CompanyDepartments));

            ApplyDepartmentSort();
        }
        catch (Exception ex)
        {
            if (_companyDepartments.Count == 0)
            {
                foreach (var dept in CompanyDepartment.CreateDefaults())
                {
                    _companyDepartments.Add(dept);
                }

                RaisePropertyChanged(nameof(CompanyDepartments));
            }

            Locator.SendError(ex);
        }
    }

    void ApplyDepartmentSort()
    {
        // With zero or one group there is nothing to reorder.
        if (_employeeDepartments.Count <= 1)
            return;

        var sorted = CompanyDepartment.OrderGroups(_employeeDepartments, d => d.Department, _companyDepartments);

        var same = true;

        // Compares by reference so the collection is only cleared and refilled when the order
        // actually differs, avoiding needless change notifications.
        for (int i = 0; i < sorted.Count; i++)
        {
            if (!ReferenceEquals(sorted[i], _employeeDepartments[i]))
            {
                same = false;
                break;
            }
        }

        if (same)
            return;

        _employeeDepartments.Clear();

        foreach (var d in sorted)
        {
            _employeeDepartments.Add(d);
        }
    }

    /// <summary>
    /// Will find the empDepartment that contains the supplied employee and remove
    /// it from the collection.
    /// </summary>
    /// <param name="emp"></param>

    void RemoveEmployee(employeeVM emp)
    {
        // Looks only in the group named exactly after the employee's department, so a template
        // group with the " TEMPLATE" suffix is never matched.
        var ed = _employeeDepartments.FirstOrDefault(e => e.Department == emp.Department);

        if (ed != null && ed.Employees.Contains(emp))
        {
            ed.Employees.Remove(emp);
        }
    }
}

/// <summary>
/// Pairs an employee Id with a week-ending date held as an int, with the Id defaulting to empty
/// rather than null.
/// </summary>
public class EmployeeDateId
{
    public string EmployeeId { get; set; } = string.Empty;
    public int WeekEndingDate { get; set; }
}

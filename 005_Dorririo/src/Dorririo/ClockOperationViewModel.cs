/*
 * Backs a clock-punch screen that shows and edits one employee's clock operations for one week. It
 * owns a per-instance employee summary, and that summary's week and selected employee feed this
 * view model's WeekEndingDate and CurrentEmployee. Each change to week or employee reloads
 * CurrentOperations through Busy. Explicit IClockPunchScreen members expose the same state as
 * plain documents and lists. Collection and property watchers turn changes in operations,
 * departments and employees into change notifications for that interface. Server group updates are
 * filtered into the repository by week and department.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using Cards.Authentication.Client;
using Cards.Documents;
using Cards.Documents.Tools;
using Cards.Services;
using MudBlazor.Services;
using Dorririo.UI.Components;
using Dorririo.UI.Clock;
using DorriRio.Tools;
using Calteto.Documents;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.UI.Tools;

namespace DorriRio
{
    public partial class ClockOperationViewModel : CardsSyncViewModelBase, IClockPunchScreen
    {
        #region Constructors
        /// <summary>
        /// A fresh Guid key is passed when resolving the summary, so each clock screen gets a
        /// summary keyed to itself. The summary's week is set only after the weak handler is
        /// attached, so that first change can flow back into WeekEndingDate.
        /// </summary>
        public ClockOperationViewModel(ClockOperationService service, ILocator loc) : base(loc)
        {
            this.service = service;
            empSummaryKey = Guid.NewGuid().ToString();
            _empSummary = Locator.Current.Resolve<EmployeeSummaryViewModel>(empSummaryKey);
            _empSummary.ShowTemplates = false;
            WeakEventManagerHelper.WeakPropertyChanged(_empSummary, _empSummary_PropertyChanged);
            _empSummary.WeekEndingDate = DateTime.Now.NextSaturday();
            WatchClockScreen();
        }

        /// <summary>
        /// Mirrors the summary into this view model: its week becomes WeekEndingDate, and a
        /// selected item that is an employeeVM becomes CurrentEmployee. A selected item of any
        /// other type leaves the current employee unchanged.
        /// </summary>
        private void _empSummary_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EmployeeSummaryViewModel.WeekEndingDate))
            {
                WeekEndingDate = empSummary.WeekEndingDate;
            }
            else if (e.PropertyName == nameof(ICollectionView.CurrentItem))
            {
                if (empSummary.CurrentItem is employeeVM emp)
                {
                    CurrentEmployee = emp;
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Reading before any value is set fills in the previous Saturday. Setting normalizes the
        /// value with NextSaturday and reloads operations only when the normalized date differs.
        /// Both notifications are raised even when nothing changed, which keeps the title in step.
        /// </summary>
        public DateTime? WeekEndingDate
        {
            get
            {
                if (_weekEndingDate == null)
                {
                    _weekEndingDate = DateTime.Today.PreviousSaturday();
                }
                return _weekEndingDate;
            }

            set
            {
                var newValue = value.NextSaturday();
                if (_weekEndingDate != newValue)
                {
                    _weekEndingDate = newValue;
                    UpdateCurrentOperations();
                }

                RaisePropertyChanged(nameof(WeekEndingDate));
                RaisePropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// Editing needs two grants on "ClockPunches": general edit rights and the self check for
        /// the current employee. With no employee selected, the self check is asked about an empty
        /// id.
        /// </summary>
        public bool AllowedToEditTime
        {
            get => CardsAuthorization.IsEditAuthorized(User(), "ClockPunches") && EditSelf;
        }

        private bool EditSelf
        {
            get => CardsAuthorization.IsSelfAuthorized(User(), "ClockPunches", CurrentEmployee?.Id ?? string.Empty);
        }

        /// <summary>
        /// Every reload path ends here. AllowedToEditTime is re-raised because the self check
        /// depends on the employee that just changed.
        /// </summary>
        private void UpdateCurrentOperations()
        {
            Busy(UpdateCurrentOperationsAsync);
            RaisePropertyChanged(nameof(AllowedToEditTime));
        }

        /// <summary>
        /// Does nothing unless both an employee and a week are set. The new punch is manual, takes
        /// the selected operation's timestamp (or now when none is selected), is stored in the
        /// repository and then becomes the selection.
        /// </summary>
        public void AddNewClockOp()
        {
            var emp = CurrentEmployee;
            var weekEndingDate = WeekEndingDate;
            var reference = CurrentOperation;
            if ((emp != null) && (weekEndingDate != null))
            {
                var op = new ClockOperation();
                op.Manual = true;
                op.SetNewId();
                op.TimeStamp = reference?.TimeStamp ?? DateTime.Now;
                op.EmployeeId = emp.Id;
                op.WeekEndingDate = weekEndingDate.Value.ToLong();
                op.UserId = User()?.Id ?? string.Empty;
                op.EditedBy = User()?.DisplayName ?? string.Empty;
                op.CreatedBy = op.EditedBy;
                Repository.StoreNew(op);
                CurrentOperation = Locator.ResolveVM<ClockOperationVM>(op);
            }
        }
        /// <summary>
        /// Needs a signed-in user and a non-empty list; the user's email (or an empty string) is
        /// recorded as the requester. Nulls and documents not found in CurrentOperations are
        /// skipped. Notifications go out only when at least one TryVoid call succeeded.
        /// </summary>
        public void VoidClockOps(IReadOnlyList<ClockOperation> operations)
        {
            var user = User();
            if (user == null || operations.Count == 0) return;
            var requestedBy = user.Email ?? string.Empty;

            var anyVoided = false;
            foreach (var doc in operations)
            {
                if (doc == null) continue;
                var operation = FindOperation(doc);
                if (operation != null && ClockPunchEdits.TryVoid(operation.doc, requestedBy))
                {
                    anyVoided = true;
                }
            }

            if (!anyVoided) return;

            // The selection is cleared if it is among the requested documents, matched by
            // reference or by ordinal Id, whether or not that particular void succeeded.
            if (CurrentOperation != null && operations.Any(item => ReferenceEquals(item, CurrentOperation.doc) || string.Equals(item.Id, CurrentOperation.doc.Id, StringComparison.Ordinal)))
            {
                CurrentOperation = null;
            }

            RaisePropertyChanged(nameof(IClockPunchScreen.Operations));
            RaisePropertyChanged(nameof(IClockPunchScreen.Current));
        }

        /// <summary>
        /// Matches a loaded row to a document by reference first, then by exact Id, so a copy of a
        /// document still finds its row. Returns null when nothing is loaded.
        /// </summary>
        private ClockOperationVM? FindOperation(ClockOperation doc)
        {
            return CurrentOperations?.FirstOrDefault(row =>
                ReferenceEquals(row.doc, doc) ||
                string.Equals(row.doc.Id, doc.Id, StringComparison.Ordinal));
        }

        public void Reload()
        {
            UpdateCurrentOperations();
        }

        /// <summary>
        /// A null row is ignored. Otherwise the edit is recorded against the current user's display
        /// name, which is null when there is no user.
        /// </summary>
        public void MarkEdited(ClockOperationVM? operation)
        {
            if (operation == null) return;
            ClockPunchEdits.MarkEdited(operation.doc, User()?.DisplayName);
        }

        /// <summary>
        /// The setter goes through FocusedEditorRegistration.Replace with FocusedEditors instead of
        /// assigning the field directly.
        /// </summary>
        public Func<Task>? CommitFocusedEdit
        {
            get => _commitFocusedEdit;
            set => FocusedEditorRegistration.Replace(FocusedEditors, ref _commitFocusedEdit, value);
        }

        /// <summary>
        /// With no editor registered this completes at once, so callers can always await it.
        /// </summary>
        public Task CommitFocusedEditAsync() => CommitFocusedEdit?.Invoke() ?? Task.CompletedTask;

        /// <summary>
        /// Counts as realtime when nothing is selected.
        /// </summary>
        public bool Realtime => CurrentOperation?.Realtime ?? true;
        #endregion

        #region Sync
        /// <summary>
        /// Leaves only the groups that were joined; each field stays null until RegisterForUpdates
        /// runs.
        /// </summary>
        protected override async Task DeleteRegistrations()
        {
            if (opsUpdates != null)
                await LeaveGroup(opsUpdates);
            if (employeeUpdates != null)
                await LeaveGroup(employeeUpdates);
            return;
        }

        protected override async Task RegisterForUpdates()
        {
            opsUpdates = new() { GroupName = "ClockOperations", IncludeCompanyId = true };
            await JoinGroup(opsUpdates);

            employeeUpdates = new() { GroupName = "Employees", IncludeCompanyId = true };
            await JoinGroup(employeeUpdates);
        }

        /// <summary>
        /// Incoming operations are cached only when they belong to the week shown, comparing
        /// WeekEndingDate.ToLong() with the stored long. Employees are cached only when they pass
        /// the department filter, and templates always. Other object types are ignored.
        /// </summary>
        protected override void CacheSync(object obj)
        {
            switch (obj)
            {
                case ClockOperation op:
                    if (op.WeekEndingDate == WeekEndingDate.ToLong())
                    {
                        Repository.StoreItem(op);
                    }
                    break;
                case template tm:
                    Repository.StoreItem(tm);
                    break;
                case employee emp:
                    if (InDepartment(emp))
                    {
                        Repository.StoreItem(emp);
                    }
                    break;
            }
        }

        /// <summary>
        /// An empty filter list admits every employee. Otherwise the employee's department must be
        /// in the list.
        /// </summary>
        protected bool InDepartment(IEmployee emp)
        {
            var filters = User().DepartmentFilters();
            if(!filters.Any() || filters.Contains(emp.Department))
                return true;
            return false;
        }
        #endregion

        #region Fields
        /// <summary>
        /// The order matters: the old set's watchers are released while the getter still returns
        /// it, then the old set is disposed, replaced and the new one watched.
        /// </summary>
        public DocumentSet<ClockOperationVM>? CurrentOperations
        {
            get => _currentEmployeeOps;
            private set
            {
                ReleaseOperationsWatch();
                _currentEmployeeOps?.Dispose();
                Set(ref _currentEmployeeOps, value, "CurrentOperations");
                AttachOperationsWatch(value);
            }
        }
        public ClockOperationVM? CurrentOperation
        {
            get => _currentOperation;
            set
            {
                Set(ref _currentOperation, value, (nameof(CurrentOperation)));
                RaisePropertyChanged(nameof(Realtime));
            }
        }
        public employeeVM? CurrentEmployee
        {
            get => _emp;
            set
            {
                // A reload happens only when Set reports a real change, so selecting the same
                // employee again does no work.
                if (Set(ref _emp, value, nameof(CurrentEmployee)))
                {
                    UpdateCurrentOperations();
                }
            }
        }
        public EmployeeSummaryViewModel empSummary
        {
            get => _empSummary;
        }

        /// <summary>
        /// Formats the week as month/day, e.g. a week ending 7 March shows "CLOCK OPS 3/7".
        /// </summary>
        public override string DisplayName => $"CLOCK OPS {WeekEndingDate:M/d}";
        /// <summary>
        /// Goes through the summary, whose change notification then updates WeekEndingDate here.
        /// </summary>
        DateTime? IClockPunchScreen.WeekEnding
        {
            get => empSummary.WeekEndingDate;
            set => empSummary.WeekEndingDate = value;
        }

        /// <summary>
        /// Builds new department and employee item lists on every read, so callers get a snapshot.
        /// Employees come from the sorted view, and null names or ids become empty strings.
        /// </summary>
        IReadOnlyList<ClockPunchDepartmentItem> IClockPunchScreen.Departments
            => empSummary.Departments
                .Select(department => new ClockPunchDepartmentItem(
                    department.Department ?? string.Empty,
                    department.EmployeesView.OfType<employeeVM>()
                        .Select(employee => new ClockPunchEmployeeItem(employee.Id ?? string.Empty, employee.Name ?? string.Empty))
                        .ToList()))
                .ToList();

        string? IClockPunchScreen.SelectedEmployeeId => (empSummary.CurrentItem as employeeVM)?.Id;
        /// <summary>
        /// An empty list stands for "nothing loaded".
        /// </summary>
        IReadOnlyList<ClockOperation> IClockPunchScreen.Operations => CurrentOperations?.Select(row => row.doc).ToList() ?? new();
        ClockOperation? IClockPunchScreen.Current
        {
            get => CurrentOperation?.doc;
            // Matches by reference only, so a document that is not one of the loaded rows clears
            // the selection.
            set => CurrentOperation = value == null ? null : CurrentOperations?.FirstOrDefault(row => ReferenceEquals(row.doc, value));
        }

        bool IClockPunchScreen.CanEdit => AllowedToEditTime;
        bool IClockPunchScreen.IsBusy => IsBusy || empSummary.IsBusy;
        Func<Task>? IClockPunchScreen.CommitFocusedEdit { get => CommitFocusedEdit; set => CommitFocusedEdit = value; }

        void IClockPunchScreen.PreviousWeek() => empSummary.PrevWeek();
        void IClockPunchScreen.NextWeek() => empSummary.NextWeek();
        /// <summary>
        /// Selects the first employee with that id in any department by setting the summary's
        /// current item, which then reaches CurrentEmployee. An unknown id changes nothing.
        /// </summary>
        void IClockPunchScreen.SelectEmployee(string id)
        {
            foreach (var department in empSummary.Departments)
            {
                var employee = department.Employees.FirstOrDefault(item => item.Id == id);
                if (employee != null)
                {
                    empSummary.CurrentItem = employee;
                    return;
                }
            }
        }

        void IClockPunchScreen.AddPunch() => AddNewClockOp();
        void IClockPunchScreen.VoidPunches(IReadOnlyList<ClockOperation> operations) => VoidClockOps(operations);
        Task IClockPunchScreen.SaveAsync() => Save();
        void IClockPunchScreen.Reload() => Reload();
        void IClockPunchScreen.MarkEdited(ClockOperation operation)
        {
            var operationVm = CurrentOperations?.FirstOrDefault(item => ReferenceEquals(item.doc, operation));
            MarkEdited(operationVm);
        }

        /// <summary>
        /// Takes the codes from the first loaded row for the same employee, not from the row of the
        /// given operation. An empty list is returned when no row matches or the row has no codes.
        /// </summary>
        IReadOnlyList<jobcode> IClockPunchScreen.CodesFor(ClockOperation operation)
        {
            var employeeId = operation.EmployeeId ?? string.Empty;
            var operationVm = CurrentOperations?.FirstOrDefault(item =>
                string.Equals(item.doc.EmployeeId, employeeId, StringComparison.Ordinal));
            return operationVm?.AllCodes?.ToList() ?? new List<jobcode>();
        }

        /// <summary>
        /// Keeps the interface's Departments and busy/selection notifications in step with the
        /// summary for the life of this view model.
        /// </summary>
        private void WatchClockScreen()
        {
            empSummary.Departments.CollectionChanged += OnDepartmentsChanged;
            empSummary.PropertyChanged += OnEmployeeSummaryChanged;
            WatchDepartmentEmployees();
        }

        private void OnEmployeeSummaryChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(EmployeeSummaryViewModel.IsBusy))
                RaisePropertyChanged(nameof(IClockPunchScreen.IsBusy));
            if (e.PropertyName == nameof(ICollectionView.CurrentItem))
                RaisePropertyChanged(nameof(IClockPunchScreen.SelectedEmployeeId));
        }

        /// <summary>
        /// Uses the current CurrentOperations value, so it must run before the field is replaced.
        /// </summary>
        private void ReleaseOperationsWatch()
        {
            if (CurrentOperations is System.Collections.Specialized.INotifyCollectionChanged oldOperations)
                oldOperations.CollectionChanged -= OnOperationsChanged;
            foreach (var row in _watchedOperations)
                row.PropertyChanged -= OnOperationChanged;
            _watchedOperations.Clear();
        }

        private void AttachOperationsWatch(DocumentSet<ClockOperationVM>? operations)
        {
            if (operations != null)
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)operations).CollectionChanged += OnOperationsChanged;
                foreach (var row in operations)
                    HookOperation(row);
            }
            RaisePropertyChanged(nameof(IClockPunchScreen.Operations));
        }

        private void HookOperation(ClockOperationVM row)
        {
            row.PropertyChanged += OnOperationChanged;
            _watchedOperations.Add(row);
        }

        /// <summary>
        /// A Reset gives no item lists, so every row hook is dropped and all rows of the current
        /// set are hooked again. Other actions unhook the removed rows and hook the added ones.
        /// </summary>
        private void OnOperationsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                foreach (var row in _watchedOperations)
                    row.PropertyChanged -= OnOperationChanged;
                _watchedOperations.Clear();
                if (CurrentOperations != null)
                    foreach (var row in CurrentOperations)
                        HookOperation(row);
            }
            else
            {
                if (e.OldItems != null)
                    foreach (ClockOperationVM row in e.OldItems)
                    {
                        row.PropertyChanged -= OnOperationChanged;
                        _watchedOperations.Remove(row);
                    }
                if (e.NewItems != null)
                    foreach (ClockOperationVM row in e.NewItems)
                        HookOperation(row);
            }
            RaisePropertyChanged(nameof(IClockPunchScreen.Operations));
        }

        /// <summary>
        /// Any property change on any row is reported as a change to the whole Operations list.
        /// </summary>
        private void OnOperationChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IClockPunchScreen.Operations));
        }

        private void OnDepartmentsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            DeferDepartmentWatch();
        }

        /// <summary>
        /// Unhooks everything hooked last time before hooking the summary's current departments and
        /// employees, so a rebuild never leaves duplicate handlers.
        /// </summary>
        private void WatchDepartmentEmployees()
        {
            foreach (var department in _watchedDepartments)
                department.Employees.CollectionChanged -= OnEmployeesChanged;
            foreach (var employee in _watchedEmployees)
                employee.PropertyChanged -= OnEmployeeChanged;
            _watchedDepartments.Clear();
            _watchedEmployees.Clear();

            foreach (var department in empSummary.Departments)
            {
                department.Employees.CollectionChanged += OnEmployeesChanged;
                _watchedDepartments.Add(department);

                foreach (var employee in department.Employees)
                {
                    employee.PropertyChanged += OnEmployeeChanged;
                    _watchedEmployees.Add(employee);
                }
            }
        }

        private void OnEmployeesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            DeferDepartmentWatch();
        }

        /// <summary>
        /// The rebuild is posted through CollectionChangeDeferral with the UI schedule rather than
        /// run inside the collection-change callback.
        /// </summary>
        private void DeferDepartmentWatch()
        {
            CollectionChangeDeferral.Post(RefreshDepartmentWatch, DorriRio.Tools.UiCollectionDeferral.Schedule);
        }

        private void RefreshDepartmentWatch()
        {
            WatchDepartmentEmployees();
            RaisePropertyChanged(nameof(IClockPunchScreen.Departments));
        }

        private void OnEmployeeChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IClockPunchScreen.Departments));
        }
        #endregion

        #region Private Fields
        private ClockOperationService service;
        private DateTime? _weekEndingDate;
        private employeeVM? _emp;
        private EmployeeSummaryViewModel _empSummary;
        private string empSummaryKey;
        private DocumentSet<ClockOperationVM>? _currentEmployeeOps;
        private ClockOperationVM? _currentOperation;
        private Func<Task>? _commitFocusedEdit;

        private GroupSync? opsUpdates;
        private GroupSync? employeeUpdates;
        private readonly List<empDepartment> _watchedDepartments = new();
        private readonly List<employeeVM> _watchedEmployees = new();
        private readonly List<ClockOperationVM> _watchedOperations = new();
        #endregion
    }

    /// <summary>
    /// One department's employees, with a view sorted by last name for display.
    /// </summary>
    public class empDepartment : PropertyChangedBase
    {
        public string Department
        {
            get => _class;
            set
            {
                _class = value;
                RaisePropertyChanged(nameof(Department));
            }
        }

        /// <summary>
        /// The CollectionViewSource is created on first read, bound to Employees and sorted
        /// ascending by "LastName"; later reads return the same view.
        /// </summary>
        public ICollectionView EmployeesView
        {
            get
            {
                if (items == null)
                {
                    items = new();
                    items.Source = Employees;
                    items.SortDescriptions.Add(new System.ComponentModel.SortDescription("LastName", System.ComponentModel.ListSortDirection.Ascending));
                }
                return items.View;
            }
        }
        /// <summary>
        /// Recreates the collection if the field is ever null, so callers always get a usable list.
        /// </summary>
        public ObservableCollection<employeeVM> Employees
        {
            get => _employees ?? (_employees = new ObservableCollection<employeeVM>());
        }
        ObservableCollection<employeeVM> _employees = new ObservableCollection<employeeVM>();
        string _class = String.Empty;
        private CollectionViewSource items;
    }
}

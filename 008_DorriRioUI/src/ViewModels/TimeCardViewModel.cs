/*
 * Drives a weekly time card screen: it loads the employees, templates, company department order
 * and one week's cards, then keeps one timecardVM editor per card. The week's cards come from the
 * service, are passed through the repository's store and are merged with unsaved local adds and
 * deletes. Commands such as Add Time, salary and full-week posting, paste, split, percent premiums
 * and clock-operation or time-ticket imports build cards and route each one through AddNewCard,
 * which stores it as new, holds it in the cache lease and gives it an editor. Nothing is sent to
 * the server until a save; ConfirmCloseAsync and the shell save path commit any open edit first.
 * Most commands end with Notify, which raises OnChange for the view.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Documents.Payroll;
using Cards.Documents.Tools;
using Cards.Services;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Payroll;
using Dorririo.ViewModels;
using Dorririo.UI.Shell;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.ViewModels
{
    public partial class TimeCardViewModel : IDisposable, IShellCloseable
    {
        /// <summary>
        /// Injected services, fixed for the life of the view model; the busy service also drives
        /// IsBusy and the busy overlay around loads, saves and imports.
        /// </summary>
        private readonly TimeCardService _timeService;
        private readonly EmployeeService _employeeService;
        private readonly TemplateService _templateService;
        private readonly BusyService _busy;
        private readonly ISnackbar _snackbar;
        private readonly ILocator _locator;
        /// <summary>
        /// Opened once in the constructor under the screen's title. Repository store calls are
        /// wrapped in its Enter scope, the stored cards are then passed to Hold, and
        /// ReleaseCacheHolds, ReleaseOtherWeek and Dispose let those holds go.
        /// </summary>
        private readonly CacheLease _cacheLease;
        // The week whose cards the cache holds right now, if any
        private int? _heldWeek;
        // Lets collapsing a card finish writing the edit the user just made
        private Func<Task<FocusedCommitOutcome>>? _commitEdit;

        /// <summary>
        /// Raised by Notify, and also on every busy-state change through the constructor's
        /// subscription.
        /// </summary>
        public event Action? OnChange;

        /// <summary>
        /// The shown week's cards plus the cards added on this screen; CurrentTimeCards narrows it
        /// to the selected employee.
        /// </summary>
        private List<timecard> _timeCards = new List<timecard>();
        /// <summary>
        /// Replaced on every load with the store's copies of the fetched employees;
        /// ShowInEmployeeList can append to it.
        /// </summary>
        private List<employee> _employees = new List<employee>();
        /// <summary>
        /// Starts with the default departments, so grouping has an order before the company loads
        /// or when loading it fails.
        /// </summary>
        private IReadOnlyList<CompanyDepartment> _departmentOrder = CompanyDepartment.CreateDefaults();
        private IReadOnlyList<ClockPunchDepartmentItem> _departments = [];
        /// <summary>
        /// One editor per tracked card, looked up by comparing e.doc with the card; every editor is
        /// disposed before this list is rebuilt or cleared.
        /// </summary>
        private List<timecardVM> _cardEditors = new List<timecardVM>();

        /// <summary>
        /// Null means no week is chosen: LoadAsync then shows no cards and loads the department's
        /// employees instead of the week's.
        /// </summary>
        public DateTime? WeekEndingDate { get; set; } = DateTime.Now.NextSaturday();
        /// <summary>
        /// Reference equality keeps two card objects apart even when they would compare equal, so
        /// selecting one never selects its twin.
        /// </summary>
        private HashSet<timecard> _selection = new HashSet<timecard>(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// Filled by CopyTimeCards and left as is by PasteTimeCards, so one copy can be pasted
        /// several times and onto other employees.
        /// </summary>
        private List<timecard> _copied = new List<timecard>();

        public TimeCardViewModel(
            TimeCardService timeService,
            EmployeeService employeeService,
            TemplateService templateService,
            BusyService busy,
            ISnackbar snackbar,
            ILocator locator)
        {
            _timeService = timeService;
            _employeeService = employeeService;
            _templateService = templateService;
            _busy = busy;
            _snackbar = snackbar;
            _locator = locator;
            // Opened before the subscription so that every method which can run after construction
            // finds the lease ready.
            _cacheLease = locator.OpenCacheLease("Time Cards");
            // Dispose removes this handler; without that, the busy service would keep raising
            // OnChange on a discarded view model.
            _busy.OnChange += Notify;
        }

        public ILocator Locator => _locator;
        public bool IsBusy => _busy.IsBusy;
        /// <summary>
        /// Screen-wide permission used by saving, Add Time and the import-all commands;
        /// per-employee commands check CanEditSelectedEmployee instead.
        /// </summary>
        public bool CanEditTimeCards => ManagerSaveLogic.CanEditTimeCards(_locator);

        public bool CanEditSelectedEmployee
        {
            get
            {
                // All four checks must pass: an employee selected, a signed-in user, edit rights
                // on time cards, and self rights for this employee, whose null id is checked as an
                // empty string.
                user user = _locator.Current.CurrentUser();
                return SelectedEmployee != null && user != null
                    && CardsAuthorization.IsEditAuthorized(user, CardsAuthorization.TimeCards)
                    && CardsAuthorization.IsSelfAuthorized(user, CardsAuthorization.TimeCards, SelectedEmployee.Id ?? string.Empty);
            }
        }

        // Every code the employee may clock against
        public IReadOnlyList<jobcode> CodesFor(timecard card)
        {
            // Employees are matched by ordinal id; a card whose employee is not in the loaded list
            // gets no codes.
            employee? emp = _employees.FirstOrDefault(e => string.Equals(e.Id, card.EmployeeId, StringComparison.Ordinal));
            if (emp is null) return Array.Empty<jobcode>();

            try
            {
                // When AllCodes throws, the failure is written to the console only and the
                // employee's own Jobcodes are offered, or an empty list when those are null.
                return emp.AllCodes(_locator).ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Time card codes failed: " + ex.Message);
                return emp.Jobcodes?.ToList() ?? new List<jobcode>();
            }
        }

        // Tell listeners that a card was edited
        public void MarkEdited(timecard card)
        {
            // The card argument is not used; the call only raises OnChange so the view redraws.
            Notify();
        }

        public string Title => "Time Cards";
        public IReadOnlyList<timecard> TimeCards => _timeCards;
        public IReadOnlyList<employee> Employees => _employees;
        public timecard? SelectedTimeCard { get; set; }
        public employee? SelectedEmployee { get; set; }

        public IReadOnlyList<ClockPunchDepartmentItem> Departments => _departments;

        public IReadOnlyList<timecard> CurrentTimeCards
        {
            get
            {
                // A new sorted list on every read, so a list taken earlier will not show cards
                // added later. Deleted cards and other employees' cards are left out, ordered by
                // TimeIn.
                if (SelectedEmployee is not null)
                    return _timeCards
                        .Where(t => !t.IsDeleted && string.Equals(t.EmployeeId, SelectedEmployee.Id, StringComparison.Ordinal))
                        .OrderBy(t => t.TimeIn)
                        .ToList();
                return new List<timecard>();
            }
        }

        public void SelectEmployee(string employeeId)
        {
            // An id not in the loaded list leaves no employee selected; the selected card is
            // cleared either way.
            SelectedEmployee = _employees.FirstOrDefault(e => string.Equals(e.Id, employeeId, StringComparison.Ordinal));
            SelectedTimeCard = null;
            Notify();
        }

        public Task SetWeekEndingAsync(DateTime? date)
        {
            // The chosen date is normalized with NextSaturday before loading, so any day picked in
            // a week lands on that week's ending date.
            WeekEndingDate = date is null ? null : date.Value.NextSaturday();
            return LoadAsync();
        }

        public Task MoveWeekAsync(int weeks)
        {
            // Weeks may be negative: -1 steps back seven days from the current ending, and
            // SetWeekEndingAsync normalizes the result again. With no week set, it counts from
            // today's next Saturday.
            DateTime baseDate = WeekEndingDate ?? DateTime.Now.NextSaturday();
            return SetWeekEndingAsync(baseDate.AddDays(7 * weeks));
        }

        public async Task LoadAsync()
        {
            // The steps run in order: employees first because the week decides which ones come
            // back, then templates and department order, then the grouping that needs both. An
            // exception shows a snackbar, and fields already assigned before it keep their new
            // values.
            await _busy.While(async () =>
            {
                try
                {
                    _employees = CacheEmployees(await LoadEmployeesAsync());
                    await LoadTemplatesAsync();
                    await LoadDepartmentOrderAsync();
                    RebuildDepartments();

                    // Points the selection at the reloaded object with the same id, or clears it
                    // when that employee is not in the new list.
                    if (SelectedEmployee is not null)
                        SelectedEmployee = _employees.FirstOrDefault(e => e.Id == SelectedEmployee.Id);

                    if (WeekEndingDate.HasValue)
                    {
                        // The integer week key used by the services, the repository's cards and
                        // the cache hold bookkeeping.
                        int weekEnding = WeekEndingDate.Value.ToLong();
                        // Hold this week; let go of any other week
                        IEnumerable<timecard> served = await LoadWeekAsync(weekEnding);
                        // Runs after the fetch and before the new week is stored, so holds on the
                        // old week are let go, except those on unsaved cards, and _heldWeek
                        // records the new week.
                        ReleaseOtherWeek(weekEnding);
                        // Merge with working edits in case the fetch was held by a leased context
                        using (_cacheLease.Enter())
                        {
                            // StoreItems hands back the store's copies of the fetched cards;
                            // WeekCards then drops local deletes and adds this week's unsaved new
                            // cards.
                            _timeCards = WeekCards(
                                _locator.Repository().StoreItems(served),
                                weekEnding);
                        }
                        // The merged cards are held only after the Enter scope has ended.
                        _cacheLease.Hold(_locator.Repository(), _timeCards);
                    }
                    else
                    {
                        _timeCards = new List<timecard>();
                    }

                    // The editors are rebuilt after _timeCards is replaced, so each one wraps a
                    // card in the new list.
                    TrackCardEdits();
                    Notify();
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Error loading time cards: " + ex.Message, Severity.Error);
                }
            });
        }

        protected virtual async Task<IEnumerable<employee>> LoadEmployeesAsync()
        {
            // With a week, the employees who belong to that week's cards; without one, the
            // department's employees.
            if (WeekEndingDate.HasValue)
                return await _timeService.DepartmentEmployeesByWeekEnding(WeekEndingDate.Value.ToLong(), true);
            return await _employeeService.DepartmentEmployees(true);
        }

        // The week's cards, or an empty list if that week never had any
        protected virtual async Task<IEnumerable<timecard>> LoadWeekAsync(int weekEnding)
            => await _timeService.TimeByWeekEnding(weekEnding);

        /// <summary>
        /// Saves every pending change in the repository, not only this week's cards; derived
        /// classes may override it.
        /// </summary>
        protected virtual Task SaveRepositoryAsync() => ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository(), default);

        // A week's cards from the store: the committed cards for that week, less
        // the ones deleted locally, plus new cards not yet known there.
        // Merged by id because wrappers of the same document aren't equal
        private List<timecard> WeekCards(IEnumerable<timecard> stored, int weekEnding)
        {
            // Trace: with stored A and B, B deleted locally, and new cards C for this week and D
            // for another, the result is A then C. OfType also drops null entries from the stored
            // sequence.
            IRepository repository = _locator.Repository();
            HashSet<string> deleted = repository.DeletedItems<timecard>().Select(c => c.Id).ToHashSet(StringComparer.Ordinal);

            List<timecard> cards = stored.OfType<timecard>().Where(c => !deleted.Contains(c.Id)).ToList();
            HashSet<string> ids = cards.Select(c => c.Id).ToHashSet(StringComparer.Ordinal);
            foreach (timecard card in repository.NewItems<timecard>())
            {
                // ids.Add fails for an id already present, so a new card that the store also
                // returned is not listed twice.
                if (card.WeekEndingDate == weekEnding && !card.IsDeleted && ids.Add(card.Id))
                    cards.Add(card);
            }
            return cards;
        }

        // Bring back the week's cards deleted since the last save, then load the week again
        public async Task ReloadAsync()
        {
            if (WeekEndingDate.HasValue)
            {
                int weekEnding = WeekEndingDate.Value.ToLong();
                // Only deleted cards of the shown week are taken out of the repository; deletions
                // in other weeks stay pending. The ToList snapshot is needed because Remove
                // changes the collection being read.
                IRepository repository = _locator.Repository();
                foreach (timecard card in repository.DeletedItems<timecard>().Where(c => c.WeekEndingDate == weekEnding).ToList())
                    repository.Remove(card);
            }
            await LoadAsync();
        }

        public async Task<bool> SaveAsync()
        {
            // Refused before the busy scope starts, so an unauthorized save shows a warning and
            // returns false without touching the repository.
            if (!CanEditTimeCards)
            {
                _snackbar.Add("You are not authorized to save time cards.", Severity.Warning);
                return false;
            }

            bool saved = false;
            await _busy.While(async () =>
            {
                try
                {
                    await SaveRepositoryAsync();
                    // Set only after the repository save returned, so any exception leaves the
                    // result false.
                    saved = true;
                    _snackbar.Add("Saved.", Severity.Success);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
                }
            });
            // Raised after the busy scope, on success and on failure alike.
            Notify();
            return saved;
        }

        // The panel offers its pending edit wherever it lives
        public void AttachEditCommit(Func<Task<FocusedCommitOutcome>>? commit)
        {
            // Only one commit is kept; a later call replaces it and null detaches it.
            _commitEdit = commit;
        }

        // Finish the edit the user left, when there is one
        public Task<FocusedCommitOutcome> CommitOpenEditAsync()
            => _commitEdit?.Invoke() ?? Task.FromResult(FocusedCommitOutcome.Committed);

        /// <summary>
        /// Reflects the whole repository, so unsaved work from other weeks also counts.
        /// </summary>
        public bool HasChanges => ShellDocumentClose.HasUnsavedChanges(_locator.Repository());

        // The pending edit comes first: one the user never collapsed is still
        // unsaved, and saving or discarding without it throws the work away
        public async Task<bool> ConfirmCloseAsync(Func<Task<bool?>> prompt)
        {
            if (await CommitOpenEditAsync() == FocusedCommitOutcome.Failed) return false;
            if (!HasChanges) return true;

            // True saves, and the screen closes only if the save worked and nothing is left
            // unsaved; false discards and closes; null, a cancel, keeps it open.
            bool? choice = await prompt();
            if (choice == true) return await SaveAsync() && !HasChanges;
            if (choice == false) { DiscardChanges(); return true; }
            return false;
        }

        // Take back the edits made to the week's cards since the last save, and
        // any card added that was never saved
        public void DiscardChanges()
        {
            IRepository repository = _locator.Repository();

            // Every timecard the repository tracks is considered, with no week filter. Edited
            // cards exclude the new ones, so a new card is removed only once.
            List<timecard> added = repository.NewItems<timecard>().ToList();
            List<timecard> edited = repository.Items<timecard>()
                .Where(c => c.HasChanges())
                .Except(added)
                .ToList();

            // Removing new, deleted and edited cards from the repository drops their pending
            // changes; the ToList is needed because the removal changes those collections.
            foreach (timecard card in added.Concat(repository.DeletedItems<timecard>()).Concat(edited).ToList())
                repository.Remove(card);

            // Drop the working copies the cache still holds for these cards
            if (_locator.Current.GetService(typeof(ITypeCache<timecard>)) is ITypeCache<timecard> cache)
            {
                foreach (timecard card in added.Concat(edited))
                {
                    if (ReferenceEquals(cache.Find(card.Id), card))
                        cache.Delete(card);
                }
            }

            // After discarding, the screen shows no cards and no selection until the next
            // LoadAsync.
            foreach (timecardVM editor in _cardEditors)
            {
                editor.Dispose();
            }
            _cardEditors = new List<timecardVM>();
            _timeCards = new List<timecard>();
            _selection.Clear();
            SelectedTimeCard = null;
            Notify();
        }

        bool IShellCloseable.HasUnsavedChanges => HasChanges;

        string IShellCloseable.DisplayName => Title;

        // Finish or cancel the edit the user left, then save without disturbing
        // other unsaved work
        Task<bool> IShellCloseable.SaveAsync() => SaveDocumentAsync();

        /// <summary>
        /// A failed commit of the open edit stops the save with false; otherwise the shell helper
        /// saves and is given SaveAsync to call.
        /// </summary>
        private async Task<bool> SaveDocumentAsync()
        {
            if (await CommitOpenEditAsync() == FocusedCommitOutcome.Failed) return false;
            return await ShellDocumentClose.SaveAsync(_locator.Repository(), SaveAsync);
        }

        // Keep the versions the cache holds as the loaded employees
        private List<employee> CacheEmployees(IEnumerable<employee> employees)
        {
            // StoreItems answers position by position, and Zip pairs the answers with the input:
            // fetched [E1, E2] with store results [S1, null] gives [S1, E2]. The ToList makes sure
            // the input is read only once.
            var list = employees.ToList();
            return _locator.Repository().StoreItems(list).Zip(list, (stored, emp) => stored ?? emp).ToList();
        }

        /// <summary>
        /// A failure is written to the console only, and loading carries on without fresh
        /// templates.
        /// </summary>
        internal async Task LoadTemplatesAsync()
        {
            try
            {
                IRepository repository = _locator.Repository();
                IEnumerable<template> templates = await _templateService.All();
                repository.StoreItems(templates);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Time card templates failed: " + ex.Message);
            }
        }

        private async Task LoadDepartmentOrderAsync()
        {
            try
            {
                // EnsureDefaultDepartments runs before the departments are copied, so the order
                // includes the defaults; any failure falls back to the default list.
                Company company = await _locator.GetCompany();
                company.EnsureDefaultDepartments();
                _departmentOrder = company.Departments.ToList();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Time card departments failed: " + ex.Message);
                _departmentOrder = CompanyDepartment.CreateDefaults();
            }
        }

        private void RebuildDepartments()
        {
            // Employees with no department are grouped under an empty name. Within a group they
            // are sorted by last name, then name, ignoring case, and null ids and names become
            // empty strings.
            var groups = _employees
                .GroupBy(employee => employee.Department ?? string.Empty)
                .Select(group => new ClockPunchDepartmentItem(
                    group.Key,
                    group
                        .OrderBy(employee => employee.LastName ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                        .ThenBy(employee => employee.Name ?? string.Empty, StringComparer.OrdinalIgnoreCase)
                        .Select(employee => new ClockPunchEmployeeItem(employee.Id ?? string.Empty, employee.Name ?? string.Empty))
                        .ToList()))
                .ToList();

            // The order of the groups comes from the company's department order.
            _departments = CompanyDepartment.OrderGroups(groups, group => group.Name, _departmentOrder);
        }

        private void TrackCardEdits()
        {
            // The old editors are disposed before new ones replace them.
            foreach (timecardVM editor in _cardEditors)
            {
                editor.Dispose();
            }
            _cardEditors = _timeCards.Select(TrackCardEdit).ToList();
        }

        private timecardVM TrackCardEdit(timecard card)
        {
            // Each tracked card has AutoCalculate switched on when its editor is made.
            card.AutoCalculate = true;
            return new timecardVM(card, _locator);
        }

        // Employees to offer on the Quick Add screen, for the given week
        public async Task<IReadOnlyList<employee>> QuickAddEmployeesAsync(DateTime weekEnding)
        {
            // Uses the week passed in, not WeekEndingDate, and leaves _employees unchanged.
            IEnumerable<employee> employees = await _timeService.DepartmentEmployeesByWeekEnding(weekEnding.ToLong(), true);
            return CacheEmployees(employees);
        }

        // Departments in company order
        public IReadOnlyList<CompanyDepartment> QuickAddDepartments => _departmentOrder;

        // Codes worth offering: the ones assigned to employees being added
        public IReadOnlyList<jobcode> QuickAddCodes(IReadOnlyList<employee> employees)
            => QuickAddTimecard.DistinctCodes(employees.Select(e =>
            {
                // An employee whose AllCodes throws contributes their own Jobcodes instead, and
                // DistinctCodes merges all the lists.
                try { return e.AllCodes(_locator); }
                catch { return e.Jobcodes; }
            }));

        public Task AddQuickTimecardsAsync(QuickAddTimecardEntry entry)
            => AddTimeAsync(entry, false);

        // Add Time: records time for one or more people against a job
        public Task AddTimeAsync(QuickAddTimecardEntry entry, bool adjustment)
        {
            // Without screen-wide edit rights or a chosen week, nothing is added and no message is
            // shown.
            DateTime? week = CanEditTimeCards ? WeekEndingDate : null;
            if (week is null) return Task.CompletedTask;

            user? currentUser = _locator.Current.CurrentUser();
            List<employee> added = new List<employee>();
            int skipped = 0;

            foreach (employee emp in entry.Employees)
            {
                // Employees whose time the user may not edit, and every employee when no one is
                // signed in, are counted and skipped; the others still get cards.
                if (currentUser is null || !CardsAuthorization.IsSelfAuthorized(currentUser, CardsAuthorization.TimeCards, emp.Id ?? string.Empty))
                {
                    skipped++;
                    continue;
                }

                timecard card = timecard.Create(_locator, entry.Date, week.Value, 0.0m, emp, entry.Code ?? string.Empty);
                // Saved by the next SaveChanges, not posted on its own
                card.DisableTracking();
                card.Foreman = entry.Foreman;
                card.Adjustment = adjustment;
                card.AddAdjustingPause();

                card.TimeIn = entry.Date.ChangeTime(entry.TimeIn);
                // An explicit TimeOut wins; otherwise hours are counted from TimeIn, so TimeIn
                // 07:00 with 8.5 hours gives 15:30. With neither, the card is left open.
                card.TimeOut = entry.TimeOut.HasValue
                    ? entry.Date.ChangeTime(entry.TimeOut.Value)
                    : entry.Hours.HasValue
                        ? card.TimeIn.AddHours(entry.Hours.Value)
                        : null;

                card.Job = entry.Job ?? string.Empty;
                card.CompanyId = _locator.GetCompanyId();
                if (entry.NoLunch) card.BreakType = BreakType.NONE;

                // Recalculate so hours and cost land on the card
                timecardAdjustments.DoCalculation(card, 0);

                card.RemoveAdjustingPause();
                AddNewCard(card);
                card.EnableTracking();

                added.Add(emp);
            }

            // Runs before the message, so the employees just given cards appear in the list and
            // the first one can become the selection.
            ShowInEmployeeList(added);
            if (skipped > 0)
            {
                // The skipped count is shown with singular or plural wording, for example "Skipped
                // 2 employees…".
                _snackbar.Add(
                    $"Skipped {skipped} {(skipped == 1 ? "employee" : "employees")} whose time you can't edit (your own time needs Edit Self).",
                    Severity.Warning);
            }
            Notify();
            return Task.CompletedTask;
        }

        // The employee list is scoped to the week's crews;
        // show anyone added here and select them
        private void ShowInEmployeeList(IReadOnlyList<employee> added)
        {
            // Only employees not yet listed are added, once per id, as the store's copies. The
            // grouping is rebuilt only when someone was added.
            List<employee> missing = CacheEmployees(added
                .Where(emp => !_employees.Any(e => string.Equals(e.Id, emp.Id, StringComparison.Ordinal)))
                .DistinctBy(emp => emp.Id)
                .ToList());
            if (missing.Count > 0)
            {
                _employees.AddRange(missing);
                RebuildDepartments();
            }

            // An existing selection is kept; otherwise the first employee given a card is
            // selected.
            if (SelectedEmployee is null && added.Count > 0)
                SelectedEmployee = _employees.FirstOrDefault(e => string.Equals(e.Id, added[0].Id, StringComparison.Ordinal));
        }

        public bool CanSave => CanEditSelectedEmployee && !IsBusy;
        public bool CanChangeTime => CanEditSelectedEmployee;
        
        public IReadOnlyList<timecard> SelectedTimeCards
        {
            // Cards of other employees stay in the set but are hidden here; the result follows the
            // TimeIn order of CurrentTimeCards.
            get => CurrentTimeCards.Where(c => _selection.Contains(c)).ToList();
            // A null assignment leaves an empty selection.
            set => _selection = new HashSet<timecard>(value ?? Array.Empty<timecard>(), ReferenceEqualityComparer.Instance);
        }

        public timecard? CurrentCard
        {
            get
            {
                var card = SelectedTimeCard;
                // The selected card counts only while it belongs to the selected employee and is
                // not deleted.
                return card is null || !CurrentTimeCards.Contains(card) ? null : card;
            }
        }

        public bool HasCopiedTimeCards => _copied.Count > 0;
        public TimeSpan? LunchTime => SelectedEmployee?.LunchTime;

        public string ImportEmpTimeTicketsName => "Import " + SelectedEmployee?.Name + " Time Tickets";
        public string ImportEmpClockOperationsName => "Import " + SelectedEmployee?.Name + " Clock Operations";


        private timecardVM Editor(timecard card)
        {
            // Editors are made on demand, so a card that lacks one, for example after a rebuild,
            // gets one on first use.
            timecardVM? editor = _cardEditors.FirstOrDefault(e => e.doc == card);
            if (editor is null)
            {
                editor = TrackCardEdit(card);
                _cardEditors.Add(editor);
            }
            return editor;
        }

        // The editors that drive the current employee's cards
        private List<timecardVM> CurrentEditors() => CurrentTimeCards.Select(Editor).ToList();

        /// <summary>
        /// Callers switch tracking off on a card before calling this and on again afterwards. The
        /// card is stored as new in the lease scope and held; it is listed only once, takes its
        /// names from the loaded employee and gets an editor.
        /// </summary>
        private void AddNewCard(timecard card)
        {
            using (_cacheLease.Enter())
            {
                _locator.Repository().StoreNew(card);
            }
            _cacheLease.Hold(_locator.Repository(), card);

            if (!_timeCards.Contains(card))
            {
                _timeCards.Add(card);
            }
            employee? emp = _employees.FirstOrDefault(e => string.Equals(e.Id, card.EmployeeId, StringComparison.Ordinal));
            if (emp is not null)
            {
                card.FirstName = emp.FirstName;
                card.LastName = emp.LastName;
            }
            Editor(card);
        }

        private void RemoveCard(timecard card)
        {
            // The card leaves the list, the selection and the current-card slot, and its editor is
            // disposed, before the repository marks it deleted; WeekCards then leaves it out of
            // later loads until the deletion is saved or reloaded away.
            _timeCards.Remove(card);
            _selection.Remove(card);
            if (ReferenceEquals(SelectedTimeCard, card))
            {
                SelectedTimeCard = null;
            }
            timecardVM? editor = _cardEditors.FirstOrDefault(e => e.doc == card);
            if (editor is not null)
            {
                _cardEditors.Remove(editor);
                editor.Dispose();
            }
            _locator.Repository().Delete(card);
        }

        public void RemoveTimeCards(IEnumerable<timecard> cards)
        {
            if (!CanEditSelectedEmployee) return;
            // A snapshot, because the sequence passed in may be computed from the lists that
            // RemoveCard changes.
            foreach (timecard card in cards.ToList())
            {
                RemoveCard(card);
            }
            Notify();
        }

        /// <summary>
        /// Cards are grouped by the TimeIn and TimeOut pair, and each group's first card in TimeIn
        /// order is kept; three cards at 07:00–15:00 return two. Nothing is removed here.
        /// </summary>
        public IReadOnlyList<timecard> DuplicateTimeCards() =>
            CurrentTimeCards
                .GroupBy(t => new { t.TimeIn, t.TimeOut })
                .Where(g => g.Count() > 1)
                .SelectMany(g => g.Skip(1)).ToList();


        // Charge each day's salaries to their job codes at the salary's hourly rate
        public void PostSalary()
        {
            if (!CanChangeTime || SelectedEmployee is not { } emp || WeekEndingDate is not { } weekEnding)
                return;

            // For a Saturday week ending this is the Monday; days run from 06:00 while before the
            // ending date, so Monday to Friday make five passes.
            DateTime saturday = weekEnding.AddDays(-5);
            saturday = saturday.Date;

            for (DateTime date = saturday.AddHours(6); date < weekEnding.Date; date = date.AddDays(1))
            {
                List<salary> salaries = emp.GetSalaries(date).ToList();
                decimal weeklyTotal = salaries.Sum(r => r.Amount);
                // Weekly salaries of 2000 give a daily total of 400 and an hourly rate of 50.
                decimal dailyTotal = weeklyTotal / 5m;
                decimal rate = weeklyTotal / 40m;
                PostTime(emp, salaries, date, weekEnding, dailyTotal, rate, salaried: true, exhours: false);
            }
            Notify();
        }

        // Post a full week for the employee on his default job
        public void PostFullWeek()
        {
            if (!CanChangeTime || SelectedEmployee is not { } emp || WeekEndingDate is not { } weekEnding)
                return;

            DateTime saturday = weekEnding.AddDays(-5);
            // Falls back to the first clockable code; with no code at all, nothing is posted.
            jobcode? dj = emp.DefaultJobCode(_locator) ?? emp.ClockableCodes(_locator).FirstOrDefault();
            if (dj is null) return;
            string code = dj.Code;

            // Starts five days before the week ending, at its time of day, and stops before it:
            // five days.
            for (DateTime date = saturday; date < weekEnding; date = date.AddDays(1))
            {
                decimal? rate = emp.Rate(_locator, code, date);
                // A rate of 30 gives 1200 for FIELD and 1275 otherwise, so 240 or 255 a day, which
                // at that rate is 8 or 8.5 hours when the day has no cost yet.
                decimal? dailyAmount = emp.Department == "FIELD"
                    ? (rate * 40m)
                    : (rate * 42.5m);
                decimal? maxDailyHrs = dailyAmount / 5m;

                var card = timecard.Create(_locator, date, weekEnding, emp);
                card.DisableTracking();
                card.Salaried = emp.Salaried;
                card.ExHours = dj.ExHrs;
                card.Code = code;

                decimal? roundedRate = (dailyAmount / 5m).RoundTo(2);
                decimal costBefore = CostFor(emp, date, code);
                decimal dayBefore = CostFor(emp, date, null);
                // A null rate makes these comparisons false, so the card is stored without rate,
                // cost or hours set here.
                if (costBefore < roundedRate && dayBefore < maxDailyHrs)
                {
                    decimal cost = (decimal)roundedRate - costBefore;
                    var max = maxDailyHrs - dayBefore;
                    // Capped so the day's cost across all codes does not pass the daily limit; the
                    // hours follow from the capped cost.
                    if (cost > max) cost = (decimal)max;
                    decimal? adjHours = (cost / rate).RoundTo(2);
                    card.Rate = rate ?? 0m;
                    card.Cost = cost;
                    card.AdjustedHours = adjHours ?? 0m;
                    card.TimeOut = card.TimeIn.AddHours(adjHours ?? 0m);
                }
                AddNewCard(card);
                // Hours and cost are recalculated after the card is stored and before tracking
                // resumes.
                timecardAdjustments.CalculateHoursCost(card, _locator);
                card.EnableTracking();
            }
            Notify();
        }

        private void PostTime(
            employee emp,
            IEnumerable<salary> salaries,
            DateTime d,
            DateTime weekEnding,
            decimal dailyTotal,
            decimal rate,
            bool salaried,
            bool exhours)
        {
            DateTime date = d;
            foreach (salary r in salaries)
            {
                var card = timecard.Create(_locator, date, weekEnding, 8m, emp);
                card.DisableTracking();
                card.Salaried = salaried;
                card.ExHours = exhours;
                card.Code = r.JobCode;
                // Each salary contributes a fifth of its weekly amount to the day.
                decimal amount = r.Amount / 5m;
                // CostFor reads CurrentTimeCards, so cards already added for the employee,
                // including earlier ones from this loop, count toward the code's cost and the
                // day's cost.
                decimal costBefore = CostFor(emp, d, r.JobCode).RoundTo(2);
                decimal dayBefore = CostFor(emp, d, null).RoundTo(2);
                // A rate of zero only happens with zero salaries, and then amount is not above
                // costBefore, so the division below is never reached.
                if (costBefore < amount && dayBefore < dailyTotal)
                {
                    amount -= costBefore;
                    decimal max = dailyTotal - dayBefore;
                    if (amount > max) amount = max;
                    decimal adjHours = (amount / rate).RoundTo(2);
                    card.Rate = rate;
                    card.Cost = amount;
                    // date moves to this card's TimeOut, so the next salary's card starts where
                    // this one ends: with a daily total of 400 and rate 50, a first card worth 200
                    // runs 06:00–10:00 and the next starts at 10:00.
                    card.TimeOut = date = card.TimeIn.AddHours(adjHours);
                    card.AdjustedHours = adjHours;
                }
                AddNewCard(card);
                card.EnableTracking();
            }
        }
        private decimal CostFor(employee emp, DateTime date, string? code)
        {
            // Cost, overtime cost and double-time cost of the employee's shown cards on that day
            // key; a null code sums every code.
            int day = date.ToLong();
            string? trimmed = code?.TrimNull();
            return CurrentTimeCards.Where(t => t.EmployeeId == emp.Id && t.DateIn == day && (code is null || t.Code.TrimNull() == trimmed))
                .Sum(c => c.Cost + c.OtCost + c.DtCost);
        }

        public void CopyTimeCards()
        {
            // A snapshot of the current employee's selected cards; later selection changes do not
            // alter it.
            _copied = SelectedTimeCards.ToList();
            Notify();
        }
        
        public void PasteTimeCards()
        {
            if (!CanChangeTime || SelectedEmployee is not { } emp || WeekEndingDate is not { } weekEnding
                || _copied.Count == 0) return;
            foreach (timecard src in _copied.ToList())
            {
                // Each copy is moved to the selected employee and the shown week and re-rated
                // before it is stored as new, so cards copied from another employee land on this
                // one.
                timecard dst = timecardEX.Copy(src);
                dst.EmployeeId = emp.Id;
                dst.WeekEndingDate = weekEnding.ToLong();
                dst.UpdateRate(_locator);
                AddNewCard(dst);
            }
            Notify();
        }

        public void AdjustCurrentTimeCards()
        {
            if (!CanEditSelectedEmployee) return;
            try
            {
                // Vacation pay and WC codes are set on every editor first, so the vacation editors
                // re-rated next, and then Process, see them.
                List<timecardVM> vms = CurrentEditors();
                foreach (timecardVM vm in vms)
                {
                    vm.SetVacationPay(_locator);
                    vm.SetWCCode(_locator);
                }
                foreach (timecardVM vm in vms.Where(c => c.HoursType.GetValueOrDefault() == HoursType.Vacation))
                {
                    vm.UpdateRate(_locator);
                }

                AdjustmentResult result = vms.Process(_locator);

                // Cards that Process reports as deleted are removed and marked deleted in the
                // repository.
                foreach (timecardVM vm in result.DeletedItems ?? Array.Empty<timecardVM>())
                {
                    RemoveCard(vm.doc);
                }
                foreach (timecardVM vm in result.NewItems ?? Array.Empty<timecardVM>())
                {
                    // Each new card is stored and held like in AddNewCard, but the editor from the
                    // result is kept instead of making a new one.
                    using (_cacheLease.Enter())
                    {
                        _locator.Repository().StoreNew(vm.doc);
                    }
                    _cacheLease.Hold(_locator.Repository(), vm.doc);

                    if (!_timeCards.Contains(vm.doc))
                    {
                        _timeCards.Add(vm.doc);
                    }
                    if (!_cardEditors.Contains(vm))
                    {
                        _cardEditors.Add(vm);
                    }
                }
            }
            catch (Exception ex)
            {
                // Steps done before a failure stay applied; the view is notified either way.
                _snackbar.Add("Recalculate failed: " + ex.Message, Severity.Error);
            }
            Notify();
        }

        public async Task ForceSaveAsync()
        {
            if (!CanEditSelectedEmployee) return;
            await _busy.While(async () =>
            {
                try
                {
                    // Saves the selected employee's shown cards directly, without the screen-wide
                    // permission check or the save logic that SaveAsync uses.
                    await _locator.Repository().SaveChanges(CurrentTimeCards.Cast<IDocument>().ToList());
                    _snackbar.Add("Saved.", Severity.Success);
                }
                catch (Exception ex)
                {
                    _snackbar.Add("Save failed: " + ex.Message, Severity.Error);
                }
            });
            Notify();
        }

        public void ClockIn()
        {
            if (CanEditSelectedEmployee && CurrentCard is timecard card)
                Editor(card).TimeOut = null;
            Notify();
        }

        public void ClockOut()
        {
            // Only an open card is closed, at the current time with seconds stripped.
            if (CanEditSelectedEmployee && CurrentCard is timecard card
                && card.TimeOut is null)
                Editor(card).TimeOut = timecardAdjustments.StripSeconds(DateTime.Now);
            Notify();
        }


        public void SplitShift(DateTime at, decimal minutesBetween)
        {
            if (!CanEditSelectedEmployee || CurrentCard is not timecard card) return;
            // Minutes are floored first, so 15.7 becomes 15; a null split adds nothing.
            var split = card.Split(at, Math.Floor(minutesBetween));
            if (split is not null) AddNewCard(split);
            Notify();
        }

        public void Force(bool ot, bool dt)
        {
            if (!CanEditSelectedEmployee) return;
            foreach (timecard target in SelectedTimeCards)
            {
                timecardVM vm = Editor(target);
                // Both flags are set on every selected card, so passing false clears a flag that
                // was forced before.
                vm.ForceOt = ot;
                vm.ForceDt = dt;
            }
            Notify();
        }

        // Move the selected time cards to the week the date belongs in
        public async Task MoveSelectedToWeekAsync(DateTime date)
        {
            if (!CanEditSelectedEmployee) return;
            int weekEnding = date.NextSaturday().ToLong();
            // Cards already in the target week are left out; with none left, nothing is saved.
            var items = SelectedTimeCards.Where(item => item.WeekEndingDate != weekEnding).ToList();
            if (items.Count == 0) return;

            // Remember where each card was, so one the server turns away can go back
            var previous = items.Select(item => item.WeekEndingDate).ToList();
            foreach (timecard item in items)
                item.WeekEndingDate = weekEnding;

            // SaveAsync saves the whole repository, and an unauthorized or failed save leaves
            // every moved card changed, so all of them go back.
            await SaveAsync();

            // A card still changed after the save is one the server would not move
            int left = 0;
            for (int i = 0; i < items.Count; i++)
            {
                // previous is indexed like items, so each card that is still changed gets back its
                // own week. Cards that moved leave this screen's list and selection.
                if (items[i].HasChanges())
                {
                    items[i].WeekEndingDate = previous[i];
                    left++;
                }
                else
                {
                    _timeCards.Remove(items[i]);
                    _selection.Remove(items[i]);
                }
            }

            if (left > 0)
            {
                string week = weekEnding.ToDate().ToShortDateString();
                // With 3 cards and 1 left behind: "1 of 3 time cards could not be moved to week
                // ending …; it stays in this week."
                _snackbar.Add(left == items.Count
                    ? $"Could not move the {(left == 1 ? "time card" : "time cards")} to week ending {week}."
                    : $"{left} of {items.Count} time cards could not be moved to week ending {week}; {(left == 1 ? "it stays" : "they stay")} in this week.",
                    Severity.Error);
            }

            Notify();
        }

        public void FixTimeOut()
        {
            if (!CanEditSelectedEmployee) return;
            CurrentEditors().FixTimeOut();
            Notify();
        }

        public void UpdateRates()
        {
            if (!CanEditSelectedEmployee) return;
            // Every shown editor is re-rated, then AdjustCurrentTimeCards recalculates and checks
            // permission again.
            foreach (timecardVM vm in CurrentEditors())
            {
                vm.UpdateRate(_locator);
            }
            AdjustCurrentTimeCards();
        }

        public async Task ImportClockOperationsAsync()
        {
            if (!CanChangeTime || SelectedEmployee is not employee emp)
                return;

            await _busy.While(() => ImportClockOperationsAsync(emp));
            Notify();
        }

        // Clock operations for every clock operator's week
        public async Task ImportAllClockOperationsAsync()
        {
            if (!CanEditTimeCards || WeekEndingDate is null)
                return;

            user? currentUser = _locator.Current.CurrentUser();
            await _busy.While(async () =>
            {
                // a copy, so changes to the employee list don't break the loop
                foreach (employee emp in _employees.ToList())
                {
                    // Only employees whose time the user may edit and who have clockable codes
                    // are imported for.
                    if (currentUser is not null
                        && CardsAuthorization.IsSelfAuthorized(currentUser, CardsAuthorization.TimeCards, emp.Id ?? string.Empty)
                        && emp.ClockableCodes(_locator).Any())
                        await ImportClockOperationsAsync(emp);
                }
            });
            Notify();
        }

        private async Task ImportClockOperationsAsync(employee emp)
        {
            if (WeekEndingDate is not DateTime weekEnding) return;
            try
            {
                // The clock service is resolved on every call; any failure is reported for that
                // employee only.
                ClockOperationService clockService = _locator.Current.Resolve<ClockOperationService>();
                IEnumerable<ClockOperation> ops = await clockService.OperationsByWeekEndingAndEmployee(weekEnding.ToLong(), emp.Id);
                PostTimeCards(new ClockOperationWeek(ops), emp, weekEnding);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Import clock operations failed: " + ex.Message, Severity.Error);
            }
        }

        public async Task ImportTimeTicketsAsync()
        {
            if (!CanChangeTime || SelectedEmployee is not employee emp)
                return;

            await _busy.While(() => ImportTimeTicketsAsync(new[] { emp }, emp.Name ?? ""));
            Notify();
        }

        // Tickets for every crew member whose time you may edit
        public async Task ImportAllTimeTicketsAsync()
        {
            if (!CanEditTimeCards || WeekEndingDate is null)
                return;

            user? currentUser = _locator.Current.CurrentUser();
            // With no signed-in user the list is empty, and the import still runs and reports
            // nothing new.
            List<employee> employees = _employees
                .Where(e => currentUser is not null && CardsAuthorization.IsSelfAuthorized(currentUser, CardsAuthorization.TimeCards, e.Id ?? string.Empty))
                .ToList();

            await _busy.While(() => ImportTimeTicketsAsync(employees, "all employees"));
            Notify();
        }

        // Posts every ticket for the week to the cards, skipping entries already posted
        private async Task ImportTimeTicketsAsync(IReadOnlyList<employee> employees, string who)
        {
            if (WeekEndingDate is not DateTime weekEnding) return;
            try
            {
                var tickets = new List<TimeTicket>();
                // Tickets from every week that WeekEndingsToQuery lists are gathered before any
                // card is built.
                foreach (int week in TimeTicketImport.WeekEndingsToQuery(weekEnding))
                    tickets.AddRange(await LoadTicketsAsync(week));

                // Cards on the tickets' other weeks count as existing too
                int thisWeek = weekEnding.NextSaturday().ToLong();
                List<timecard> existing = new List<timecard>(_timeCards);
                // Weeks of zero and the shown week are skipped, since this week's cards are
                // already in existing; each other week is fetched fresh and merged with local adds
                // and deletes.
                foreach (int week in tickets.Select(t => t.WeekEndingDate).Where(w => w != 0 && w != thisWeek).Distinct())
                    existing.AddRange(WeekCards(await LoadOtherWeekCardsAsync(week), week));

                TimeTicketImportResult result = TimeTicketImport.Build(
                    _locator,
                    _locator.GetCompanyId(),
                    weekEnding,
                    tickets,
                    employees,
                    existing,
                    _employees);

                // Built cards are stored as new and stay unsaved until the next save.
                foreach (timecard card in result.Cards)
                    AddNewCard(card);

                // Unlinked entries raise a warning even when cards were made; otherwise new cards
                // mean success, and none means info.
                Severity severity = result.Unlinked.Count > 0 ? Severity.Warning
                    : result.Cards.Count > 0 ? Severity.Success
                    : Severity.Info;
                _snackbar.Add(ImportMessage(result, who), severity);
            }
            catch (Exception ex)
            {
                _snackbar.Add("Import time tickets failed: " + ex.Message, Severity.Error);
            }
        }

        internal static string ImportMessage(TimeTicketImportResult result, string who)
        {
            // For example, 3 cards from 2 tickets for all employees reads "Imported 3 cards from 2
            // tickets for all employees. Save to keep them."
            string message = result.Cards.Count == 0
                ? "No new time tickets for " + who + " this week."
                : $"Imported {result.Cards.Count} {(result.Cards.Count == 1 ? "card" : "cards")} from {result.Tickets} {(result.Tickets == 1 ? "ticket" : "tickets")} for {who}. Save to keep them.";

            if (result.AlreadyImported > 0)
                message += $" {result.AlreadyImported} already imported.";
            if (result.Unlinked.Count > 0)
            {
                int count = result.Unlinked.Count;
                // The count covers every unlinked entry, but names are listed once, ignoring case:
                // entries "Crew A" and "crew a" give 2 entries and the name "Crew A".
                string names = string.Join(", ", result.Unlinked.Distinct(StringComparer.OrdinalIgnoreCase));
                message += $" {count} crew {(count == 1 ? "entry has" : "entries have")} no employee link: {names}.";
            }
            return message;
        }

        protected virtual Task<IEnumerable<timecard>> LoadOtherWeekCardsAsync(int weekEnding) => _timeService.TimeByWeekEnding(weekEnding);

        // The imported ticket headers for a crew week
        protected virtual async Task<IEnumerable<TimeTicket>> LoadTicketsAsync(int weekEnding)
            => await _employeeService.Query<TimeTicket>().Add("WeekEndingDate", weekEnding).Execute();

        private void PostTimeCards(ClockOperationWeek week, employee emp, DateTime weekEnding)
        {
            // Surface and Shutdown operations are dropped before pairing, so a card's end is the
            // next remaining operation.
            List<ClockOperation> ops = week.Operations
                .Where(op => op.Action != ClockAction.Surface && op.Action != ClockAction.Shutdown)
                .ToList();

            for (int i = 0; i < ops.Count; i++)
            {
                ClockOperation op = ops[i];
                // StartUp and void operations make no card of their own but can still end the card
                // before them.
                if (op.Action == ClockAction.StartUp || op.Void) continue;

                DateTime date = op.TimeStamp.Date;
                var card = timecard.Create(_locator, date, weekEnding, 0.0m, emp, op.Code);
                // Saved by the next SaveChanges, not posted on its own
                card.DisableTracking();
                card.Adjustment = false;
                card.AddAdjustingPause();
                card.TimeIn = date.ChangeTime(op.TimeStamp);
                // Operations [StartUp 06:00, X 06:05, Y 10:00] give X from 06:05 to 10:00 and an
                // open Y from 10:00; the end is the raw timestamp of the next operation.
                card.TimeOut = i + 1 < ops.Count ? ops[i + 1].TimeStamp : null;
                // A job number is normalized through JobNo.parse; an empty job leaves the card's
                // job as created.
                if (op.Job.NotEmpty()) card.Job = JobNo.parse(op.Job).ToString();
                card.CompanyId = _locator.GetCompanyId();
                card.TnM = op.TnM;
                timecardAdjustments.DoCalculation(card, 0);
                card.RemoveAdjustingPause();
                AddNewCard(card);
                card.EnableTracking();
            }
        }

        public void AddPercentPremium(decimal percent)
        {
            if (!CanEditSelectedEmployee) return;
            foreach (timecard target in SelectedTimeCards)
            {
                // Each selected card gets a new adjustment card; the selected cards themselves are
                // not changed here.
                AddNewCard(timecardAdjustments.CreatePercentPremiumAdjustment(target, percent));
            }
            Notify();
        }

        public void AddDay()
        {
            if (!CanEditSelectedEmployee || CurrentCard is not timecard card)
                return;
            timecardVM vm = Editor(card);
            // Both ends move forward a day through the editor; an open card stays open. The card
            // is then recalculated.
            vm.TimeIn = vm.TimeIn.AddDays(1);
            vm.TimeOut = vm.TimeOut?.AddDays(1);
            timecardAdjustments.DoCalculation(vm, 0);
            Notify();
        }

        public void FillVacation()
        {
            if (!CanEditSelectedEmployee || SelectedEmployee is not employee emp)
                return;
            List<timecard> added = new List<timecard>();
            foreach (var day in CurrentEditors().Days())
            {
                // SHOP employees use FillVacation and every other department uses
                // FillOfficeVacation. The days come from a snapshot of editors, and the new cards
                // are stored only after every day has been filled.
                added.AddRange(emp.Department == "SHOP" ? day.FillVacation(_locator) : day.FillOfficeVacation(_locator));
            }
            foreach (timecard card in added)
            {
                AddNewCard(card);
            }
            Notify();
        }

        public void UpdateEmpInfo()
        {
            if (!CanEditSelectedEmployee || SelectedEmployee is not employee emp)
                return;
            // Names and department are written straight onto each shown card, not through its
            // editor.
            foreach (timecard card in CurrentTimeCards)
            {
                card.FirstName = emp.FirstName;
                card.LastName = emp.LastName;
                card.Department = emp.Department;
            }
            Notify();
        }

        private void Notify() => OnChange?.Invoke();

        // Let go of everything this screen holds in the cache
        public int ReleaseCacheHolds()
        {
            // Clearing _heldWeek means the next load only records its week and releases nothing
            // more. The return value is the count ReleaseAll reports.
            _heldWeek = null;
            return _cacheLease.ReleaseAll();
        }

        // When the week changes, let go of the old week but keep holding
        // the cards with unsaved edits
        private void ReleaseOtherWeek(int weekEnding)
        {
            // The first load only records its week. On a change of week every hold is released and
            // then the new and changed cards are held again, so unsaved work from the old week
            // stays in the cache; Distinct removes a new card that also has changes.
            if (_heldWeek is int held && held != weekEnding)
            {
                IRepository repository = _locator.Repository();
                var unsaved = repository.NewItems<timecard>()
                    .Concat(repository.Items<timecard>().Where(c => c.HasChanges()))
                    .Distinct().ToList();
                _cacheLease.ReleaseAll();
                _cacheLease.Hold(repository, unsaved);
            }
            _heldWeek = weekEnding;
        }

        public void Dispose()
        {
            // Unsubscribes first so the busy service stops calling Notify, then disposes the
            // editors and the lease.
            _busy.OnChange -= Notify;
            foreach (timecardVM editor in _cardEditors)
            {
                editor.Dispose();
            }
            _cardEditors = new List<timecardVM>();
            _cacheLease.Dispose();
        }
    }
}

using Cards.Documents;
using Cards.Services;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Dorririo.UI.Components.PayrollComponents;
using Dorririo.UI.Shell;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;
using Dorririo.ViewModels;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// Time-ticket entry: a week-driven view model the entry page binds directly. The displayed week's tickets live in
/// the repository and are held there through a <see cref="CacheLease"/> while the board is open.
///
/// <para><b>Unsaved work</b> — New tickets and edited tickets stay in the repository's change tracker, so switching
/// tickets, selecting another week and navigation carry them forward, and <see cref="SaveAsync"/> persists the whole
/// board. The save is refused (naming the first bad ticket, nothing saved) while any pending ticket fails the week's
/// entry check.</para>
/// </summary>
public class TimeTicketsViewModel : IDisposable, IShellCloseable
{
    protected readonly EmployeeService EmployeeService;
    private readonly BusyService _busy;
    protected readonly ISnackbar Snackbar;
    /// <summary>Service locator.</summary>
    private readonly ILocator _locator;
    private readonly CacheLease _cacheLease;

    /// <summary>Load generation: only the newest in-flight load may install its result.</summary>
    private int _loadGeneration;

    /// <summary>The displayed week's time tickets.</summary>
    private List<TimeTicket> _tickets = new();

    public TimeTicketsViewModel(EmployeeService employeeService, BusyService busy, ISnackbar snackbar, ILocator locator)
    {
        EmployeeService = employeeService;
        _busy = busy;
        Snackbar = snackbar;
        _locator = locator;
        _cacheLease = locator.OpenCacheLease("Field Tickets");
        // Starts on the Saturday that NextSaturday returns for today. The first LoadAsync still
        // runs, because HasLoaded is false.
        WeekEndingDate = DateTime.Now.NextSaturday().Date;
        _busy.OnChange += Notify;
    }

    /// <summary>Page title for the shell navigation UI (tab label, sidebar entry).</summary>
    public string Title => PageTitle;
    protected virtual string PageTitle => "Field Tickets";
    public virtual string ToolbarLabel => "Field ticket actions";

    public event Action? OnChange;
    public bool ShowDate { get; set; } = true;
    public IReadOnlyList<TimeTicket> Tickets => _tickets;
    protected List<Cards.Documents.employee> EmployeesList = new();

    public IReadOnlyList<Cards.Documents.employee> Employees => EmployeesList;
    public TimeTicket? SelectedTicket { get; set; }
    public DateTime WeekEndingDate { get; private set; }
    public bool IsBusy => _busy.IsBusy;
    /// <summary>True once the page has completed at least one week load.</summary>
    public bool HasLoaded { get; private set; }

    /// <summary>Monday–Saturday for the current week.</summary>
    public IReadOnlyList<DateTime> Days => FieldTicketWeek.Days(WeekEndingDate);

    /// <summary>Tickets dated outside the current Monday–Saturday week — pulled off the board.</summary>
    public IReadOnlyList<TimeTicket> MiscTickets => FieldTicketWeek.OutsideWeek(_tickets, WeekEndingDate);

    /// <summary>Whether a shift has been copied and could be pasted.</summary>
    public bool CanPaste => _copiedTicket != null;

    public ILocator Locator => _locator;

    /// <summary>True once the page may enter field time. Derived boards may override this.</summary>
    public virtual bool MayEnterTime => true;

    /// <summary>Shown when <see cref="MayEnterTime"/> refuses.</summary>
    public virtual string DeniedMessage => "Time tickets are entered by departments 1-10.";

    protected user? SignedInUser() => _locator.Current.CurrentUser();

    /// <summary>
    /// Load the employees master file once (<c>DepartmentEmployees(true)</c>). Does nothing when the list is
    /// already filled; a failure only shows a warning.
    /// </summary>
    protected virtual async Task LoadEmployeesAsync()
    {
        // A failed load leaves the list empty, so the next LoadAsync retries it.
        if (EmployeesList.Count > 0)
        {
            return;
        }

        try
        {
            EmployeesList = (await EmployeeService.DepartmentEmployees(true)).ToList();
        }
        catch (Exception)
        {
            Snackbar.Add("Could not load the employee list.", Severity.Warning);
        }
    }

    /// <summary>
    /// Switch the page to the week of the chosen date, refreshing its tickets. Clears the open ticket.
    /// </summary>
    public async Task SetWeekEndingAsync(DateTime? date)
    {
        if (date is not DateTime pick)
        {
            return;
        }

        var newWeek = FieldTicketWeek.WeekEnding(pick);
        // Re-selecting the week this page already shows is a no-op once it has loaded; before the first load
        // the load still runs.
        if (newWeek == WeekEndingDate && HasLoaded)
        {
            return;
        }
        WeekEndingDate = newWeek;
        // The open ticket doesn't carry across weeks.
        SelectedTicket = null;
        Notify();
        await LoadAsync();
    }

    /// <summary>Step one week forward, reload.</summary>
    public Task NextWeekAsync() => SetWeekEndingAsync(FieldTicketWeek.Next(WeekEndingDate));

    /// <summary>Step one week back, reload.</summary>
    public Task PrevWeekAsync() => SetWeekEndingAsync(FieldTicketWeek.Previous(WeekEndingDate));

    /// <summary>
    /// Load the week's time tickets and the employees list. A generation guard keeps a superseded load from
    /// installing its result after a newer one.
    /// </summary>
    public async Task LoadAsync()
    {
        // The generation is taken before entering the busy scope, so a later call supersedes this
        // one even while it waits.
        int generation = ++_loadGeneration;
        await _busy.While(async () =>
        {
            if (!MayEnterTime)
            {
                // A denied board still counts as loaded, so SetWeekEndingAsync treats re-selecting
                // this week as a no-op.
                _tickets = new List<TimeTicket>();
                HasLoaded = true;
                Snackbar.Add(DeniedMessage, Severity.Warning);
                Notify();
                return;
            }
            try
            {
                var week = WeekEndingDate.ToLong();
                // The week's rows already in the repository are used as they are; only a week with none is queried.
                var tickets = CachedWeek(week);
                if (tickets.Count == 0)
                {
                    var fetched = await QueryWeekAsync(week);
                    if (generation != _loadGeneration)
                    {
                        // A later load owns the board now; drop this stale result.
                        return;
                    }
                    // Release the old week before storing the new one, so the new rows are held
                    // only by this load while the old week's holds are dropped. Unsaved rows from
                    // the old week are held again inside ReleaseOtherWeek.
                    ReleaseOtherWeek(week);
                    // Storing inside the lease's Enter scope ties the stored rows to this board's
                    // lease rather than leaving them as plain repository items.
                    using (_cacheLease.Enter())
                    {
                        tickets = StoreWeek(fetched);
                    }
                }
                else
                {
                    ReleaseOtherWeek(week);
                }
                // Hold before the second generation check. A stale load has already released and
                // stored, so its rows are still held until the next ReleaseOtherWeek or
                // ReleaseCacheHolds.
                HoldTickets(tickets);
                // HoldTickets is synchronous, but the cached branch never awaits, so this check
                // only matters after QueryWeekAsync. It is repeated here so both branches install
                // under the same rule.
                if (generation != _loadGeneration)
                {
                    return;
                }

                _tickets = tickets;
                HasLoaded = true;
                Notify();
            }
            catch (Exception ex)
            {
                Snackbar.Add("Error loading time tickets: " + ex.Message, Severity.Error);
            }
            // Runs inside the busy scope even after an error or a stale return from the try. A
            // stale return exits the lambda, so only the newest load reaches this line.
            await LoadEmployeesAsync();
        });
    }

    /// <summary>
    /// This week's tickets already loaded in the repository.
    /// </summary>
    protected virtual List<TimeTicket> CachedWeek(int weekEnding) =>
        _locator.Repository().Items<TimeTicket>().Where(t => t.WeekEndingDate == weekEnding).ToList();

    /// <summary>Query the week's tickets.</summary>
    protected virtual async Task<IReadOnlyList<TimeTicket>> QueryWeekAsync(int weekEnding) =>
        (await EmployeeService.Query<TimeTicket>().Add("WeekEndingDate", weekEnding).Execute()).ToList();

    /// <summary>
    /// Store the queried week in the repository, returning the stored rows.
    /// </summary>
    protected virtual List<TimeTicket> StoreWeek(IReadOnlyList<TimeTicket> fetched) =>
        _locator.Repository().StoreItems(fetched).Where(t => t != null).ToList();

    /// <summary>Hold the given tickets on this board's cache lease.</summary>
    protected virtual void HoldTickets(IEnumerable<TimeTicket> tickets) =>
        _cacheLease.Hold(_locator.Repository(), tickets);

    /// <summary>This board's unsaved documents — new tickets and edited ones.</summary>
    protected virtual List<TimeTicket> PendingTickets(IRepository repository) =>
        repository.NewItems<TimeTicket>().Concat(repository.Items<TimeTicket>().Where(t => t.HasChanges()))
            .Distinct().ToList();

    /// <summary>Create a brand-new ticket for the displayed week, defaulting hours to 8 and the date worked.</summary>
    public TimeTicket NewTicket() => CreateTicket();

    protected Calteto.Repository.CacheLease CacheLease => _cacheLease;

    protected virtual TimeTicket CreateTicket()
    {
        TimeTicket nt = new();
        nt.SetNewId();
        nt.Hours = 8.0M;
        nt.CompanyId = _locator.GetCompanyId();
        nt.WeekEndingDate = WeekEndingDate.ToLong();
        nt.TimeIn = TimeTicketWeek.DefaultDateWorked(WeekEndingDate, DateTime.Now);
        return nt;
    }

    private TimeTicket? _copiedTicket;

    /// <summary>Remember the selected ticket as the clipboard source.</summary>
    public void CopyShift()
    {
        var src = SelectedTicket;
        if (src != null)
        {
            // This stores a reference, not a snapshot. Edits made to the source after copying
            // appear in the next paste, and a later delete does not clear it.
            _copiedTicket = src;
            Notify();
        }
    }

    /// <summary>Paste the copied ticket as a brand-new ticket carrying its data onto the displayed week.</summary>
    public TimeTicket? PasteTicket()
    {
        var copied = _copiedTicket;
        if (copied == null)
        {
            return null;
        }

        return CopyTicket(copied);
    }

    /// <summary>Build a new ticket carrying a copy of <paramref name="copied"/>'s typed data onto the displayed week.</summary>
    protected virtual TimeTicket CopyTicket(TimeTicket copied)
    {
        TimeTicket tt = new()
        {
            Job = copied.Job,
            Code = copied.Code,
            Hours = copied.Hours,
            HoursType = copied.HoursType,
            TimeIn = copied.TimeIn,
            Travel = copied.Travel,
            Subs = copied.Subs,
            ShowUp = copied.ShowUp,
            TnM = copied.TnM,
            Description = copied.Description
        };
        // The copy takes the displayed week and the current company, not the source's. TimeIn is
        // copied, so a paste onto a later week can land outside it and appear in MiscTickets.
        tt.SetNewId();
        tt.CompanyId = _locator.GetCompanyId();
        tt.WeekEndingDate = WeekEndingDate.ToLong();
        foreach (var entry in copied.EmployeeTickets)
        {
            // Entries get fresh Ids, so the pasted ticket shares no entry identity with its
            // source. Employee is not copied and is resolved later by PrepareForEditAsync.
            TimeTicketEnrty nt = new TimeTicketEnrty
            {
                EmployeeId = entry.EmployeeId,
                Name = entry.Name,
                Department = entry.Department,
                Hours = entry.Hours,
                HoursType = entry.HoursType,
                Travel = entry.Travel,
                Travel_X2 = entry.Travel_X2,
                Subs = entry.Subs,
                Foreman = entry.Foreman,
            };
            nt.SetNewId();
            tt.AddEntry(nt);
        }

        return tt;
    }

    /// <summary>Register and hold a brand-new ticket, show it when it belongs to the displayed week, select it, notify.</summary>
    public void StoreNew(TimeTicket ticket)
    {
        using (_cacheLease.Enter())
        {
            _locator.Repository().StoreNew(ticket);
        }
        HoldTickets([ticket]);
        // A ticket for another week is stored and held but kept off the board. It still appears in
        // PendingTickets and is saved with the board.
        if (ticket.WeekEndingDate == WeekEndingDate.ToLong() && !_tickets.Contains(ticket))
        {
            // A new list is built instead of adding in place, because Tickets exposes _tickets and
            // callers may be enumerating the old list.
            _tickets = [.. _tickets, ticket];
        }

        SelectedTicket = ticket;
        Notify();
    }

    /// <summary>Delete the selected ticket and drop it from the board.</summary>
    public void RemoveTicket()
    {
        TimeTicket? ticket = SelectedTicket;
        if (ticket == null)
        {
            return;
        }
        _locator.Repository().Delete(ticket);
        _tickets = _tickets.Where(t => t != ticket).ToList();
        SelectedTicket = null;
        Notify();
    }

    /// <summary>Move a (dragged) ticket to another day in place and select it.</summary>
    public void MoveTicket(TimeTicket ticket, DateTime day)
    {
        // Only the date changes; the ticket stays the same instance. WeekEndingDate is not touched
        // here, so a move outside the displayed week shows up in MiscTickets.
        ticket.TimeIn = day.Date.Add(ticket.TimeIn.TimeOfDay);
        SelectedTicket = ticket;
        Notify();
    }

    /// <summary>
    /// Resolve each entry's <c>Employee</c> before the ticket opens for editing, from the loaded list or,
    /// failing that, from the employee service.
    /// </summary>
    public async Task PrepareForEditAsync(TimeTicket ticket)
    {
        foreach (var entry in ticket.EmployeeTickets)
        {
            // Skips entries with no employee and entries whose resolved Employee already matches
            // the Id.
            if (string.IsNullOrEmpty(entry.EmployeeId) || entry.Employee?.Id == entry.EmployeeId)
            {
                continue;
            }
            var emp = EmployeesList.FirstOrDefault(e => e.Id == entry.EmployeeId);
            if (emp == null)
            {
                try
                {
                    emp = await EmployeeService.LoadAsync(entry.EmployeeId);
                }
                catch (Exception)
                {
                    Snackbar.Add("Could not load employee " + entry.Name + ".", Severity.Warning);
                }
            }
            if (emp != null)
            {
                entry.Employee = emp;
            }
        }
    }

    /// <summary>Save the whole board, gated on the pending tickets' entry check: any error refuses the save
    /// (naming the first bad ticket, nothing saved). Busy wrapped.</summary>
    public async Task SaveAsync()
    {
        // Validation runs outside the busy scope and before any save, so a refused save never
        // touches the repository.
        var errors = PendingSaveErrors();
        if (errors.Count > 0)
        {
            var (bad, why) = errors[0];
            // Only the first error is described; the rest are counted. For example, 3 errors add "
            // (2 more)".
            var more = errors.Count > 1 ? $" ({errors.Count - 1} more)" : string.Empty;
            Snackbar.Add($"Not saved. {TimeTicketWeek.Describe(bad, why)}{more}", Severity.Error);
            Notify();
            return;
        }
        // The whole board lives in the repository change tracker, so one save persists everything.
        await _busy.While(async () =>
        {
            try
            {
                await ManagerSaveLogic.SaveRepositoryAsync(_locator.Repository());
                Snackbar.Add("Saved.", Severity.Success);
            }
            catch (Exception ex)
            {
                Snackbar.Add("Save failed: " + ex.Message, Severity.Error);
            }
        });
        // Notify runs after the busy scope ends so the view sees IsBusy cleared.
        Notify();
    }

    /// <summary>This board has unsaved work in the repository tracker.</summary>
    public bool HasChanges => ShellDocumentClose.HasUnsavedChanges(_locator.Repository());

    bool IShellCloseable.HasUnsavedChanges => HasChanges;
    string IShellCloseable.DisplayName => Title;

    Task<bool> IShellCloseable.SaveAsync() => ShellDocumentClose.SaveAsync(_locator.Repository(), SaveAsync);

    /// <summary>Prompt (Save / Don't Save / Cancel); <c>false</c> cancels the leave.</summary>
    public async Task<bool> ConfirmCloseAsync(Func<Task<bool?>> prompt)
    {
        if (!HasChanges)
        {
            return true;
        }

        // A null result from the prompt means Cancel and returns false below. True saves and false
        // discards.
        if (await prompt() is { } save)
        {
            if (save)
            {
                // The close goes ahead only if the shell helper reports that the save succeeded.
                return await ShellDocumentClose.SaveAsync(_locator.Repository(), SaveAsync);
            }
            DiscardChanges();
            return true;
        }
        return false;
    }

    /// <summary>Discard the pending ticket changes and empty the in-memory board.</summary>
    public virtual void DiscardChanges()
    {
        DiscardPending<TimeTicket>();
        ResetBoard();
    }

    /// <summary>Empty the in-memory board (after a discard).</summary>
    protected void ResetBoard()
    {
        _tickets = new List<TimeTicket>();
        SelectedTicket = null;
        HasLoaded = false;
        Notify();
    }

    /// <summary>Entry errors of the pending tickets, each with its ticket and reason.</summary>
    protected virtual IReadOnlyList<(TimeTicket ticket, string what)> PendingSaveErrors() => TimeTicketWeek.PendingErrors(_locator.Repository());

    /// <summary>
    /// Discard this board's unsaved documents — new, edited and deleted rows — by evicting them and every loaded
    /// row of the weeks they touch (plus the displayed week) from the repository, and dropping the new and edited
    /// rows from the type's item cache.
    /// </summary>
    protected void DiscardPending<T>() where T : TimeTicket
    {
        var repository = _locator.Repository();
        var news = repository.NewItems<T>().ToList();
        // Except(news) keeps a new ticket that also reports changes from being counted twice.
        var edited = repository.Items<T>().Where(t => t.HasChanges()).Except(news).ToList();
        var pending = news.Concat(edited).Concat(repository.DeletedItems<T>()).ToList();
        var weeks = pending.Select(t => t.WeekEndingDate).ToHashSet();
        // The displayed week is evicted too.
        weeks.Add(WeekEndingDate.ToLong());
        // Evict all loaded rows on those weeks, committed and pending.
        foreach (var t in pending.Concat(repository.Items<T>().Where(t => weeks.Contains(t.WeekEndingDate))).ToList())
        {
            repository.Remove(t);
        }
        // Also drop discarded rows from the type's item cache so a later load doesn't show them again.
        if (_locator.Current.GetService(typeof(ITypeCache<T>)) is ITypeCache<T> cache)
        {
            foreach (var d in news.Concat(edited))
            {
                // Delete only when the cache still maps the Id to this same instance. Another
                // instance under that Id is left in place.
                if (cache.Find(d.Id) == d)
                {
                    cache.Delete(d);
                }
            }
        }
    }

    protected void Notify() => OnChange?.Invoke();

    /// <summary>Release all of this board's cache holds and forget the held week; returns the lease's count.</summary>
    public int ReleaseCacheHolds()
    {
        _heldWeek = null;
        return _cacheLease.ReleaseAll();
    }

    /// <summary>Week this board holds (null until the first load).</summary>
    private long? _heldWeek;

    /// <summary>When the week changes, release the previous week's holds while keeping the unsaved rows held.</summary>
    private void ReleaseOtherWeek(long weekEnding)
    {
        // The first load only records the week. The lease is released only when a different week
        // was previously held.
        if (_heldWeek is long held && held != weekEnding)
        {
            // The unsaved rows are re-held after the release.
            var pending = PendingTickets(_locator.Repository());
            _cacheLease.ReleaseAll();
            HoldTickets(pending);
        }
        _heldWeek = weekEnding;
    }

    public void Dispose()
    {
        _busy.OnChange -= Notify;
        _cacheLease.Dispose();
    }
}

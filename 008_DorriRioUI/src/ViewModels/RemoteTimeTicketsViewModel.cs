using Cards.Documents;
using Cards.Services;
using MudBlazor;
using Calteto.Blazor;
using Calteto.Repository;
using Calteto.Tools;

namespace Dorririo.UI.ViewModels;

/// <summary>
/// The Remote Time Ticket board for employees: each remote employee enters their <b>own</b> time,
/// so it reuses <see cref="TimeTicketsViewModel"/>'s whole editing board but hosts it differently
/// from the manager board:
/// <list type="bullet">
/// <item>only this user's tickets are visible (<see cref="RemoteTimeTicket.OwnerUserId"/> matches the
///   signed-in user's id); and</item>
/// <item>every ticket is stamped as theirs (<see cref="RemoteTimeTicketAccess.Stamp"/>).</item>
/// </list>
/// </summary>
public class RemoteTimeTicketsViewModel : TimeTicketsViewModel
{
    public RemoteTimeTicketsViewModel(EmployeeService employeeService, BusyService busy, ISnackbar snackbar,
        ILocator locator)
        : base(employeeService, busy, snackbar, locator)
    {
    }

    protected override string PageTitle => "My Time";

    public override string ToolbarLabel => "My time actions";

    public override bool MayEnterTime => RemoteTimeTicketAccess.HasPermission(SignedInUser());

    public override string DeniedMessage =>
        "You need the Remote Time Ticket permission (Create/Modify) to enter your time.";

    // ---------- the signed-in user's own tickets ----------

    /// <summary>
    /// This user's tickets already held in the repository, filtered by week ending.
    /// </summary>
    protected override List<TimeTicket> CachedWeek(int weekEnding)
    {
        // With no signed-in user id there is no owner to match, so the board shows nothing rather
        // than every cached remote ticket.
        var owner = SignedInUser()?.Id;
        if (string.IsNullOrEmpty(owner))
            return [];
        return Locator!.Repository().Items<RemoteTimeTicket>()
            .Where(t => t.WeekEndingDate == weekEnding && t.OwnerUserId == owner)
            .Cast<TimeTicket>().ToList();
    }

    /// <summary>
    /// One employee's own tickets for a week straight from the server, instead of loading the whole
    /// table and filtering in memory. The <see cref="RemoteTimeTicket.OwnerUserId"/> filter is defence
    /// in depth: a misconfigured query must never load another employee's rows into an employee's board.
    /// </summary>
    protected override async Task<IReadOnlyList<TimeTicket>> QueryWeekAsync(int weekEnding)
    {
        // A missing user id becomes an empty owner filter, so the query can only match tickets
        // stamped with an empty owner, never another employee's.
        var owner = SignedInUser()?.Id ?? string.Empty;
        var cards = (IEnumerable<RemoteTimeTicket>)await EmployeeService!.Query<RemoteTimeTicket>()
            .Add(nameof(RemoteTimeTicket.WeekEndingDate), weekEnding,
                Cards.Documents.OperationType.Equals)
            .Add(nameof(RemoteTimeTicket.OwnerUserId), owner, Cards.Documents.OperationType.Equals)
            .Execute();
        // The owner check is repeated in memory, so rows the server returns for another owner are
        // dropped before they reach the board.
        return cards.Where(t => t.OwnerUserId == owner).Cast<TimeTicket>().ToList();
    }

    /// <summary>
    /// Only remote tickets are stored; StoreItems may hand back null entries, and those are dropped
    /// so the board never holds a null row.
    /// </summary>
    protected override List<TimeTicket> StoreWeek(IReadOnlyList<TimeTicket> fetched) =>
        Locator.Repository().StoreItems(fetched.OfType<RemoteTimeTicket>().ToList())
            .Where(t => t is not null).Cast<TimeTicket>().ToList();

    /// <summary>
    /// The lease covers only the remote tickets in the set, so other ticket kinds are never held in
    /// the repository.
    /// </summary>
    protected override void HoldTickets(IEnumerable<TimeTicket> tickets) =>
        CacheLease.Hold(Locator!.Repository(), tickets.OfType<RemoteTimeTicket>());

    /// <summary>
    /// A new ticket that also reports changes would appear in both sources, so Distinct keeps each
    /// ticket once.
    /// </summary>
    protected override List<TimeTicket> PendingTickets(IRepository repository) =>
        repository.NewItems<RemoteTimeTicket>().Concat(repository.Items<RemoteTimeTicket>().Where(t => t.HasChanges()))
            .Distinct().Cast<TimeTicket>().ToList();

    /// <summary>
    /// Loads the signed-in employee's own record so their timecards attach to it — never the whole
    /// employees table. A failed lookup only warns rather than blocking the time board.
    /// </summary>
    protected override async Task LoadEmployeesAsync()
    {
        // An already loaded list is kept, so repeated loads never call the server again.
        if (EmployeesList.Count > 0)
            return;
        try
        {
            var currentEmployee = await EmployeeService!.Me();
            // A null result leaves the list as it was; it is not cleared.
            if (currentEmployee is not null)
                // Replace, never append.
                EmployeesList = [currentEmployee];
        }
        catch (Exception)
        {
            Snackbar.Add("Could not load your employee record.", Severity.Warning);
        }
    }

    // ---------- stamping the signed-in user's tickets ----------

    /// <summary>
    /// A new remote ticket for the current week, eight hours by default, stamped as the signed-in
    /// employee's via <see cref="RemoteTimeTicketAccess.Stamp"/>.
    /// </summary>
    protected override TimeTicket CreateTicket()
    {
        var ticket = new RemoteTimeTicket();
        ticket.SetNewId();
        // New tickets start at eight hours, which the employee can change.
        ticket.Hours = 8m;
        ticket.CompanyId = Locator!.GetCompanyId();
        ticket.WeekEndingDate = WeekEndingDate.ToLong();
        // The date worked is derived from the week ending and the current time, so a new ticket
        // lands inside the board's week.
        ticket.TimeIn = TimeTicketWeek.DefaultDateWorked(WeekEndingDate, DateTime.Now);
        // Stamping comes last, after every field is set, so the owner is the final value written.
        Stamp(ticket);
        return ticket;
    }

    /// <summary>
    /// Copies the time-and-cost fields — job, cost code, hours, start time, travel, subs, show-up,
    /// T&amp;M, description — and the employee entries, then stamps the copy with the signed-in user
    /// (this board stamps tickets as its own rather than keeping the copied owner).
    /// </summary>
    protected override TimeTicket CopyTicket(TimeTicket copied)
    {
        var ticket = new RemoteTimeTicket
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
        // The copy gets its own id, company and the board's current week, so it never overwrites
        // the source or stays in the source's week.
        ticket.SetNewId();
        ticket.CompanyId = Locator!.GetCompanyId();
        ticket.WeekEndingDate = WeekEndingDate.ToLong();
        foreach (var entry in copied.EmployeeTickets)
        {
            var copy = new TimeTicketEnrty
            {
                EmployeeId = entry.EmployeeId,
                Name = entry.Name,
                Department = entry.Department,
                Hours = entry.Hours,
                HoursType = entry.HoursType,
                Travel = entry.Travel,
                Travel_X2 = entry.Travel_X2,
                Subs = entry.Subs,
                Foreman = entry.Foreman
            };
            // Each copied entry also needs a fresh id, or it would share its identity with the
            // source entry.
            copy.SetNewId();
            ticket.AddEntry(copy);
        }
        // The copy is stamped with the signed-in user, never the owner of the ticket it came from.
        Stamp(ticket);
        return ticket;
    }

    /// <summary>Stamps <paramref name="ticket"/> as the signed-in user's (<see cref="RemoteTimeTicketAccess.Stamp"/>),
    /// so it routes to their own records; nothing is stamped when no user is signed in.</summary>
    private void Stamp(RemoteTimeTicket ticket)
    {
        var user = SignedInUser();
        // With no user signed in the ticket stays unstamped rather than failing.
        if (user is not null)
            RemoteTimeTicketAccess.Stamp(user, ticket);
    }

    /// <summary>
    /// Discards edits to this user's tickets and rebuilds the board.
    /// </summary>
    public override void DiscardChanges()
    {
        // Pending edits are dropped before the board is rebuilt, so the rebuild shows only the
        // stored state.
        this.DiscardPending<RemoteTimeTicket>();
        ResetBoard();
    }

    /// <summary>Every pending remote ticket that fails <c>TimeTicketWeek.Validate</c>, with its complaint,
    /// so the error names each bad row instead of only the first. Tickets pending deletion are skipped and
    /// each ticket is counted once.</summary>
    protected override IReadOnlyList<(TimeTicket ticket, string what)> PendingSaveErrors()
    {
        var repository = Locator!.Repository();
        // Ids are compared ordinally, so two ids that differ only in letter case count as
        // different tickets.
        var deleted = repository.DeletedItems<RemoteTimeTicket>().Select(t => t.Id)
            .ToHashSet(StringComparer.Ordinal);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var errors = new List<(TimeTicket Ticket, string Complaint)>();
        foreach (var t in repository.NewItems<RemoteTimeTicket>().Concat(repository.Items<RemoteTimeTicket>().Where(t => t.HasChanges())))
        {
            if (t is not RemoteTimeTicket remote)
                continue;
            // `remote.Id` is nullable while `deleted` holds non-null ids — a ticket with no Id can never
            // match a deleted one, so it still takes the checks below.
            if (deleted.Contains(remote.Id ?? string.Empty))
                continue;    // a deletion is no longer pending; nothing can be saved
            // A ticket without an id is always checked; only a repeated id is skipped.
            if (!string.IsNullOrEmpty(remote.Id) && !seen.Add(remote.Id))
                continue;    // counted once
            if (TimeTicketWeek.Validate(remote) is { } complaint)
                errors.Add((remote, complaint));
        }
        return errors;
    }
}

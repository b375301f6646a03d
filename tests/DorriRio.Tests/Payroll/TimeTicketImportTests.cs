/*
 * Runs TimeTicketImport.Build offline, on a repository locator with a fake save service, an admin
 * user and two stored employees, for the week ending Saturday March 7. Ticket builds a ticket on
 * job 2601, code 100, and gives each of its rows an id. Row links an employee by id and name.
 * Import passes the existing cards, so feeding back a run's own output shows what counts as
 * already imported. SignIn can be called again inside a test to change whose permissions apply.
 */
using Calteto.Repository;
using Calteto.Tools;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Payroll;

/// <summary>Field time tickets posted to time cards: TimeTicketImport over TicketCardPool and TimeCardAutoImport.</summary>
public class TimeTicketImportTests
{
    static readonly DateTime Wednesday = new(2026, 3, 4);
    static readonly DateTime Saturday = new(2026, 3, 7);

    readonly ILocator _loc;
    readonly employee _ann = Employee("Ann", "Field");
    readonly employee _bob = Employee("Bob", "Rivera");

    public TimeTicketImportTests()
    {
        // A new locator for every test instance, so stored employees and the signed-in user never
        // carry over between tests.
        _loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService(), s => s.LoadModule<DocumentModule>());
        SignIn(new user { Id = "user~1", IsActive = true, UserType = UserType.ADMIN });
        _loc.Repository().StoreItem(_ann);
        _loc.Repository().StoreItem(_bob);
    }

    void SignIn(user u) => _loc.Current.GetRequiredService<ActiveData>().SetUser(u);

    static employee Employee(string first, string last)
    {
        var e = new employee { FirstName = first, LastName = last, Department = "SHOP", IsActive = true };
        e.SetNewId();
        return e;
    }

    static TimeTicket Ticket(decimal hours, DateTime timeIn, params TimeTicketEnrty[] rows)
    {
        var t = new TimeTicket { Job = "2601", Code = "100", Hours = hours, TimeIn = timeIn, WeekEndingDate = Saturday.ToLong() };
        t.SetNewId();
        foreach (var row in rows)
        {
            row.SetNewId();
            t.AddEntry(row);
        }
        return t;
    }

    static TimeTicketEnrty Row(employee e, decimal? hours = null) => new() { EmployeeId = e.Id, Name = e.Name, Hours = hours };

    /// <summary>
    /// The company id is stamped on every card, and both employees are the candidates that rows are
    /// matched against.
    /// </summary>
    TimeTicketImportResult Import(IEnumerable<timecard> existing, params TimeTicket[] tickets) =>
        TimeTicketImport.Build(_loc, "Company~1", Saturday, tickets, [_ann, _bob], existing);

    [Fact]
    public void A_crew_ticket_gives_each_row_a_linked_ticket_card_and_a_second_import_finds_them()
    {
        // The first row has no hours of its own and takes the ticket's 8; the second row gives 6.
        var ticket = Ticket(8m, Wednesday.AddHours(7), Row(_ann), Row(_bob, 6m));
        ticket.ShowUp = 40m;
        ticket.Travel = 25m;
        ticket.Subs = 50m;
        // Travel with Travel_X2 doubles the ticket's 25 to 50 on the first row's card; Subs puts
        // 50 on the second row's card only.
        ticket.EmployeeTickets[0].Travel = true;
        ticket.EmployeeTickets[0].Travel_X2 = true;
        ticket.EmployeeTickets[1].Subs = true;

        var first = Import([], ticket);

        Assert.Equal((1, 0), (first.Tickets, first.AlreadyImported));
        var ann = first.Cards.Where(c => c.EmployeeId == _ann.Id).ToList();
        var worked = Assert.Single(ann, c => !c.IsShowUp);
        Assert.Equal(("2601", "100", "Company~1", true, ticket.Id, ticket.EmployeeTickets[0].Id), (worked.Job, worked.Code, worked.CompanyId, worked.Ticket, worked.TicketId, worked.TicketEntryId));
        Assert.Equal((8m, 8m, Wednesday, Saturday.ToLong()), (worked.TicketHours, worked.Hours, worked.TimeIn.Date, worked.WeekEndingDate));
        Assert.Equal((50m, 0m), (worked.Travel, worked.Subs));
        // Show-up pay becomes a separate card whose Cost is the ticket's 40, so there are four
        // cards in all: two worked and two show-up.
        Assert.Equal(40m, Assert.Single(ann, c => c.IsShowUp).Cost);
        var bob = Assert.Single(first.Cards, c => c.EmployeeId == _bob.Id && !c.IsShowUp);
        Assert.Equal((6m, 0m, 50m), (bob.Hours, bob.Travel, bob.Subs));
        Assert.Equal(4, first.Cards.Count);

        // Fed its own cards back, the import finds both rows already imported and counts no new
        // ticket.
        var again = Import(first.Cards, ticket);

        Assert.Empty(again.Cards);
        Assert.Equal((0, 2), (again.Tickets, again.AlreadyImported));
    }

    [Fact]
    public void Legacy_ticket_cards_without_ids_count_as_imported_each_paired_with_the_closest_hours()
    {
        var ticket = Ticket(8m, Wednesday.AddHours(7), Row(_ann), Row(_ann, 6m));
        timecard Legacy(decimal hours)
        {
            // Cards made this way carry no TicketId or TicketEntryId.
            var c = timecard.Create(_loc, Wednesday.AddHours(7), Saturday, hours, _ann, "100");
            c.Job = "2601";
            c.Ticket = true;
            c.TicketHours = hours;
            return c;
        }
        var other = Legacy(8m);
        // Same hours but another job, so this card cannot stand for the ticket.
        other.Job = "2602";

        // The two legacy cards on the right job cover the two rows, so both rows count as imported
        // even though 7.5 matches neither row's hours.
        var result = Import([Legacy(6m), Legacy(7.5m), other], ticket);

        Assert.Equal(2, result.AlreadyImported);
        Assert.Empty(result.Cards);
        // Claim gives a row the unclaimed card nearest its hours: the 6-hour row takes 6, the
        // 8-hour row takes the remaining 7.5, and a third claim finds nothing.
        var pool = new TicketCardPool([Legacy(7.5m), Legacy(6m)], [ticket]);
        Assert.Equal(6m, pool.Claim(_ann.Id, ticket, ticket.EmployeeTickets[1], false)!.TicketHours);
        Assert.Equal(7.5m, pool.Claim(_ann.Id, ticket, ticket.EmployeeTickets[0], false)!.TicketHours);
        Assert.Null(pool.Claim(_ann.Id, ticket, ticket.EmployeeTickets[0], false));
    }

    [Fact]
    public void Rows_are_matched_by_id_then_by_a_unique_active_name_others_are_reported_or_skipped()
    {
        // Extra spaces and case in the name are ignored when matching the one active employee with
        // that name.
        var byName = new TimeTicketEnrty { Name = "  bob   rivera " };
        var stranger = new TimeTicketEnrty { Name = "Carl Nobody" };
        // An unknown id and a row dated a week earlier are skipped without a report; only the
        // unmatched name goes into Unlinked.
        var unknownId = new TimeTicketEnrty { EmployeeId = "employee~gone" };
        var lastWeek = Row(_ann);
        lastWeek.TimeIn = Wednesday.AddDays(-7);
        var ticket = Ticket(8m, Wednesday.AddHours(7), byName, stranger, unknownId, lastWeek);

        var result = Import([], ticket);

        Assert.Equal(_bob.Id, Assert.Single(result.Cards).EmployeeId);
        Assert.Equal(["Carl Nobody"], result.Unlinked);
    }

    [Fact]
    public void Only_employees_whose_time_cards_the_user_may_edit_get_cards()
    {
        // A CLAIMS user tied to an employee gets no cards built, not even for that employee.
        SignIn(new user { Id = "user~2", IsActive = true, UserType = UserType.CLAIMS, EmployeeId = _ann.Id });

        Assert.Empty(Import([], Ticket(8m, Wednesday.AddHours(7), Row(_ann), Row(_bob))).Cards);
    }

    [Fact]
    public void A_show_up_only_row_gets_just_a_show_up_card_unless_one_already_stands_for_it()
    {
        var ticket = Ticket(0m, Wednesday.AddHours(7), Row(_ann));
        ticket.ShowUp = 40m;

        var first = Import([], ticket);
        var card = Assert.Single(first.Cards);
        Assert.True(card.IsShowUp);
        Assert.Equal((40m, 0m), (card.Cost, card.Hours));

        // The existing show-up card stands for the row, so a second run adds nothing.
        Assert.Empty(Import(first.Cards, ticket).Cards);
    }

    [Fact]
    public void Ticket_hours_split_by_the_hours_type_and_auto_shop_time_goes_to_overtime_after_eight()
    {
        // With the default hours type, 10 hours split as 8 regular and 2 OT.
        var auto = Ticket(10m, Wednesday.AddHours(7), Row(_ann));
        var ot = Ticket(3m, Wednesday.AddHours(18), Row(_bob));
        // HoursType OT puts all 3 hours into overtime.
        ot.HoursType = HoursType.OT;

        var cards = Import([], auto, ot).Cards;

        var a = Assert.Single(cards, c => c.EmployeeId == _ann.Id);
        Assert.Equal((8m, 2m, 0m), (a.Hours, a.OtHours, a.DtHours));
        var b = Assert.Single(cards, c => c.EmployeeId == _bob.Id);
        Assert.Equal((0m, 3m), (b.Hours, b.OtHours));
    }

    [Fact]
    public void A_ticket_week_runs_sunday_to_saturday_and_rows_without_time_go_by_the_stored_week_ending()
    {
        var week = TimeTicketImport.Week(Wednesday);
        Assert.Equal((new DateTime(2026, 3, 1), Saturday), (week.WeekStartSunday, week.WeekEndingSaturday));
        // The week endings queried are the week before, the week itself and the week after, as
        // yyyyMMdd numbers.
        Assert.Equal([20260228, 20260307, 20260314], TimeTicketImport.WeekEndingsToQuery(Wednesday));

        // With no TimeIn on the ticket or the row, the ticket's stored week ending decides the
        // week.
        var undated = Ticket(8m, default, Row(_ann));
        Assert.True(TimeTicketImport.InWeek(undated, undated.EmployeeTickets[0], week));
        undated.WeekEndingDate = 20260314;
        Assert.False(TimeTicketImport.InWeek(undated, undated.EmployeeTickets[0], week));

        var ticket = Ticket(8m, Wednesday.AddHours(7), Row(_ann));
        Assert.Null(TimeTicketWeek.Validate(ticket));
        // Moving the row past Saturday fails validation with a message that names the week ending.
        ticket.EmployeeTickets[0].TimeIn = Saturday.AddDays(1);
        Assert.Equal("Date must be in the week ending 3/7/2026", TimeTicketWeek.Validate(ticket));
        // A week ending that is not a Saturday is reported instead of the date message, even
        // though the row is still outside the week.
        ticket.WeekEndingDate = 20260306;
        Assert.Equal("Week ending 20260306 is not a Saturday", TimeTicketWeek.Validate(ticket));
    }
}

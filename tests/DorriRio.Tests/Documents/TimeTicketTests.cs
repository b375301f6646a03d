/*
 * Checks that copying a time ticket gives an independent new ticket: a fresh Id, no ETag, the same
 * job, code, hours, week-ending date and start time, and new entry objects with their own Ids for
 * the same employees and hours, while the original keeps its single entry.
 */
using Calteto.Repository;
using Cards.Documents;
using DorriRio.Payroll;

namespace DorriRio.Tests.Documents;

public class TimeTicketTests
{
    [Fact]
    public void Copying_a_ticket_gives_a_new_ticket_with_new_entries_for_the_same_employees()
    {
        var ticket = new TimeTicket { Job = "2601", Code = "100", Hours = 8m, WeekEndingDate = 20260307, TimeIn = new DateTime(2026, 3, 4, 7, 0, 0) };
        ticket.SetNewId();
        // An ETag is set so the test can show that the copy starts without one.
        ticket.ETag = "etag";
        var entry = new TimeTicketEnrty { EmployeeId = "employee~1", Hours = 6m };
        entry.SetNewId();
        ticket.AddEntry(entry);

        var copy = ticket.Copy();

        Assert.NotEqual(ticket.Id, copy.Id);
        Assert.True(string.IsNullOrEmpty(copy.ETag));
        Assert.Equal((ticket.Job, ticket.Code, ticket.Hours, ticket.WeekEndingDate, ticket.TimeIn), (copy.Job, copy.Code, copy.Hours, copy.WeekEndingDate, copy.TimeIn));
        var copied = Assert.Single(copy.EmployeeTickets);
        // The entry is rebuilt, not shared, so changing the copy's entry leaves the original's
        // alone.
        Assert.NotSame(entry, copied);
        Assert.NotEqual(entry.Id, copied.Id);
        Assert.Equal(("employee~1", 6m), (copied.EmployeeId, copied.Hours));
        Assert.Single(ticket.EmployeeTickets);
    }
}

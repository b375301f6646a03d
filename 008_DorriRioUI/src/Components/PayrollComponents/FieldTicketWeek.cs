using System.Globalization;
using Cards.Documents;
using Calteto.Tools;

namespace Dorririo.UI.Components.PayrollComponents;

/// <summary>
/// Week math and display formatting for the field-ticket week calendar. Week runs Sunday through Saturday with the
/// week-ending Saturday as its identity. All formatting is pinned to en-US regardless of the machine's culture.
/// </summary>
public static class FieldTicketWeek
{
    private static readonly CultureInfo Us = CultureInfo.GetCultureInfo("en-US");

    // -- Week math ----------------------------------------------------------------

    /// <summary>The Saturday that ends the week containing <paramref name="date" />.</summary>
    public static DateTime WeekEnding(DateTime date) => date.Date.NextSaturday();

    /// <summary>The week ending one week after the given one.</summary>
    public static DateTime Next(DateTime weekEnding) => weekEnding.Date.NextWeek();

    /// <summary>The week ending one week before the given one.</summary>
    public static DateTime Previous(DateTime weekEnding) => weekEnding.Date.PreviousSaturday();

    /// <summary>Sunday through Saturday of the week ending on the given date.</summary>
    public static IReadOnlyList<DateTime> Days(DateTime weekEnding)
    {
        // The week is the seven days ending on the given date, so a non-Saturday input still
        // yields seven consecutive days ending there; e.g. Saturday 6/14 gives Sunday 6/8 through
        // 6/14.
        var sunday = weekEnding.Date.AddDays(-6);
        return Enumerable.Range(0, 7).Select(i => sunday.AddDays(i)).ToList();
    }

    /// <summary>Tickets whose shift starts on the given day, ordered by job name.</summary>
    public static IReadOnlyList<TimeTicket> On(IEnumerable<TimeTicket> tickets, DateTime day) =>
        tickets.Where(t => t.TimeIn.Date == day.Date).OrderBy(t => t.Job, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>Tickets whose shift start falls outside Sunday..Saturday, soonest first.</summary>
    public static IReadOnlyList<TimeTicket> OutsideWeek(IEnumerable<TimeTicket> tickets, DateTime weekEnding)
    {
        // Same Sunday bound as Days, so a ticket lands either on one of the seven day columns or
        // here, never both.
        var sunday = weekEnding.Date.AddDays(-6);
        var saturday = weekEnding.Date;
        return tickets
            .Where(t => t.TimeIn.Date < sunday || t.TimeIn.Date > saturday)
            .OrderBy(t => t.TimeIn)
            .ThenBy(t => t.Job, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>Crew sorted by name for display (entries are never reordered in storage).</summary>
    public static IReadOnlyList<TimeTicketEnrty> Crew(TimeTicket ticket) =>
        ticket.EmployeeTickets.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase).ToList();

    // -- Formatting ---------------------------------------------------------------

    public static string WeekDay(DateTime day) => day.ToString("dddd", Us);

    public static string ShortDate(DateTime day) => day.ToString("M/d/yyyy", Us);

    /// <summary>
    /// N2 keeps group separators and two decimals, e.g. 1234.5 shows as 1,234.50.
    /// </summary>
    public static string Hours(decimal hours) => hours.ToString("N2", Us);

    /// <summary>
    /// "#.00" drops the leading zero and thousands separators, e.g. 0.5 shows as .50 and 0 shows as
    /// .00; null shows blank.
    /// </summary>
    public static string CrewHours(decimal? hours) => hours is { } h ? h.ToString("#.00", Us) : "";

    /// <summary>Shift start as m/d/yyyy h:mm tt, or blank for the unset date sentinel.</summary>
    public static string DateWorked(DateTime timeIn) => timeIn == default ? "" : timeIn.ToString("M/d/yyyy h:mm tt", Us);

    /// <summary>
    /// Up to two decimals with trailing zeros dropped, e.g. 3.50 shows as 3.5 and 2.00 as 2.
    /// </summary>
    public static string Count(decimal value) => value.ToString("0.##", Us);
}

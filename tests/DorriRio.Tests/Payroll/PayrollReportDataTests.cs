/*
 * Runs the payroll report queries of TimeCardService and LaborService against the shared live API,
 * over made-up cards. Employee and Card build and store the documents. Every card is for a SHOP
 * employee at rate 20 and starts at 7 a.m. By default a card falls in the week ending Saturday
 * March 7 with pay date Friday March 13, both stored in the long form ToLong gives. Each test then
 * shifts the dates or the job on a few cards, so the query under test must leave those cards out.
 */
using Calteto.Tools;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Services;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.Payroll;

/// <summary>
/// The data the payroll reports (002 DTS, time cards, WC, WC recap, union labor, labor summary: WPF
/// ReportBase, so not run here) load through TimeCardService, and the figures their layouts read from
/// the cards, from a week of made-up time cards in the API replacement; and the job labor screen's hours
/// (LaborService).
/// </summary>
[Collection(ApiTests.Collection)]
public class PayrollReportDataTests(LiveApi api) : SignedInServicesTests(api), IClassFixture<LiveApi>
{
    static readonly DateTime Monday = new(2026, 3, 2), Saturday = new(2026, 3, 7), PayFriday = new(2026, 3, 13);

    Task<employee> Employee(string first) => Saved(new employee { FirstName = first, LastName = "Field", Department = "SHOP", IsActive = true });

    Task<timecard> Card(employee e, DateTime day, decimal hours, decimal ot = 0m, string job = "26-001", string code = "100",
        DateTime? weekEnding = null, DateTime? payDate = null, decimal travel = 0m) =>
        Saved(new timecard
        {
            EmployeeId = e.Id, Department = e.Department, Job = job, Code = code, Rate = 20m, Travel = travel,
            TimeIn = day.AddHours(7), Hours = hours, OtHours = ot,
            WeekEndingDate = (weekEnding ?? Saturday).ToLong(), PayDate = (payDate ?? PayFriday).ToLong(),
        });

    [Fact]
    public async Task The_weeks_reports_take_the_cards_of_that_week_and_pay_date_with_their_employees_and_figures()
    {
        var ann = await Employee("Ann");
        var bob = await Employee("Bob");
        var cy = await Employee("Cy");
        await Card(ann, Monday, 8m);
        await Card(ann, Monday.AddDays(1), 8m, ot: 2m);
        await Card(ann, Monday.AddDays(2), 8m, code: "1001");
        await Card(bob, Monday.AddDays(2), 8m, travel: 25m);
        // The third employee's two cards each miss on one key, week ending or pay date, so that
        // employee is absent from the result.
        await Card(cy, Monday.AddDays(7), 8m, weekEnding: Saturday.AddDays(7));
        await Card(cy, Monday.AddDays(3), 8m, payDate: PayFriday.AddDays(7));

        var (employees, cards) = await Get<TimeCardService>().DataByWeekEndingDatePayDate(Saturday.ToLong(), PayFriday.ToLong());
        var time = cards.ToList();

        Assert.Equal(new[] { "Ann", "Bob" }, employees.Select(e => e.FirstName).Order());
        Assert.Equal(4, time.Count);
        // Hours land in weekday columns by TimeIn. Wednesday's regular column sums to 8 from two
        // 8-hour cards because the card coded 1001 counts as vacation.
        Assert.Equal((8m, 8m, 8m), (time.Sum(t => t.MondayHours), time.Sum(t => t.TuesdayHours), time.Sum(t => t.WednesdayHours)));
        Assert.Equal((2m, 8m), (time.Sum(t => t.TuesdayOtHours), time.Sum(t => t.WednesdayVac)));
        // WC pay is all hours times the rate plus travel: 8 + (8 + 2 OT) + 8 vacation + 8 = 34
        // hours at 20, plus 25.
        Assert.Equal(34m * 20m + 25m, time.Sum(t => t.WCPay));
    }

    [Fact]
    public async Task The_pay_date_range_reports_take_both_ends_and_the_labor_summary_the_years_jobs_to_its_date()
    {
        var ann = await Employee("Ann");
        await Card(ann, Monday, 8m);
        await Card(ann, Monday.AddDays(7), 6m, payDate: PayFriday.AddDays(7));
        await Card(ann, Monday.AddDays(14), 4m, payDate: PayFriday.AddDays(14));
        await Card(ann, Monday.AddDays(1), 3m, job: "YIW");
        await Card(ann, new DateTime(2025, 12, 29), 5m, job: "25-090", payDate: new DateTime(2026, 1, 2));

        var (_, range) = await Get<TimeCardService>().DataByPayDateRange(PayFriday.ToLong(), PayFriday.AddDays(7).ToLong());
        // Both ends of the range are included: pay date March 13 (8 and 3 hours) and March 20 (6)
        // are in, while March 27 (4) is out.
        Assert.Equal(new[] { 3m, 6m, 8m }, range.Select(t => t.Hours).Order());

        // Jobs with a card this year up to the date, not YIW; then every card of those jobs.
        var (emps, wip) = await Get<TimeCardService>().WorkInProgress(Monday.AddDays(1));
        // Only job 26-001 has a card this year up to March 3, and all of its cards come back,
        // later ones too; the YIW card and last year's 25-090 card are left out.
        Assert.Equal(new[] { 4m, 6m, 8m }, wip.Select(t => t.Hours).Order());
        Assert.Equal("Ann", Assert.Single(emps).FirstName);
    }

    [Fact]
    public async Task Job_labor_finds_a_jobs_hours_over_whole_days_of_its_date_range()
    {
        var ann = await Employee("Ann");
        await Card(ann, Monday, 8m, ot: 1.5m, job: "26-001");
        await Card(ann, Monday.AddDays(4), 6m, job: "26-001");
        await Card(ann, Monday.AddDays(5), 4m, job: "26-001");
        await Card(ann, Monday.AddDays(1), 7m, job: "26-014");
        var labor = Get<LaborService>();
        // The end is Friday March 6 at midnight, yet the Friday card at 7 a.m. is found because
        // whole days are taken; the Saturday card is not.
        var week = new DateRange { Start = Monday, End = Monday.AddDays(4), Type = DateRangeType.RANGE };

        var rows = (await labor.LoadJobLabor(week, "26-001")).ToList();

        Assert.Equal(new[] { 6m, 8m }, rows.Select(r => r.Hours).Order());
        Assert.Equal(1.5m, rows.Sum(r => r.OtHours));
        // Without a job, every job's cards in the range count: two for 26-001 and one for 26-014.
        Assert.Equal(3, (await labor.LoadJobLabor(week)).Count());
        // A null range with a blank job yields nothing.
        Assert.Empty(await labor.LoadJobLabor(null!, " "));
    }
}

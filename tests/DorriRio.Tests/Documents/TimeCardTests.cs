/*
 * Tests time card rules: punches rounded to quarter hours, lunch taken out, and worked time split
 * into regular, overtime and double time by department, weekday and earlier hours. It also covers
 * a rate looked up by job code. Card copies the employee's id and department and fixes the rate at
 * 20. ShopEmployee also stores the employee in a repository, and its locator is what
 * TimeCardProcessor and Rate are given. The days are fixed dates, so the weekday rules are checked
 * on a known Wednesday, Saturday and Sunday.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.Extensions;
using Cards.Documents.Payroll;
using DorriRio.Tests.Repository;

namespace DorriRio.Tests.Documents;

public class TimeCardTests
{
    static readonly DateTime Wednesday = new(2026, 3, 4);

    static (ILocator loc, employee emp) ShopEmployee()
    {
        var loc = RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService());
        // Lunch falls at noon for 30 minutes, inside the day tested below.
        var emp = new employee { Department = "SHOP", LunchTime = new TimeSpan(12, 0, 0), LunchLength = TimeSpan.FromMinutes(30) };
        emp.SetNewId();
        loc.Repository().StoreItem(emp);
        return (loc, emp);
    }

    static timecard Card(employee emp, DateTime timeIn, DateTime? timeOut) => new()
    {
        EmployeeId = emp.Id,
        Department = emp.Department,
        TimeIn = timeIn,
        TimeOut = timeOut,
        Rate = 20m,
    };

    [Fact]
    public void A_shop_day_is_rounded_to_the_quarter_hour_loses_lunch_and_splits_into_regular_and_overtime()
    {
        var (loc, emp) = ShopEmployee();
        // Punches at 6:58 and 17:37 round to 7:00 and 17:30. The 10.5 hours less the 0.5 lunch
        // leave 10 hours: 8 regular and 2 overtime.
        var card = new timecardVM(Card(emp, Wednesday.AddHours(6).AddMinutes(58), Wednesday.AddHours(17).AddMinutes(37)), loc);

        new TimeCardProcessor(loc).AdjustShop(emp, new[] { card });

        Assert.Equal(Wednesday.AddHours(7), card.TimeIn);
        Assert.Equal(Wednesday.AddHours(17).AddMinutes(30), card.TimeOut);
        Assert.Equal(0.5m, card.Lunch);
        Assert.Equal(8m, card.AdjustedHours);     // the lunch is taken out of regular time
        Assert.Equal(2m, card.AdjustedOtHours);
        Assert.Equal(0m, card.AdjustedDtHours);
    }

    [Fact]
    public void Punches_round_to_the_nearest_quarter_with_eight_minutes_rounding_down()
    {
        var emp = new employee();
        // 8 minutes past the hour still rounds down, and RoundStart reports true for this card.
        var start = Card(emp, Wednesday.AddHours(7).AddMinutes(8), null);
        Assert.True(start.RoundStart());
        Assert.Equal(Wednesday.AddHours(7), start.TimeIn);

        // 9 minutes past rounds up to the quarter, on both the in and out punch.
        var late = Card(emp, Wednesday.AddHours(7).AddMinutes(9), Wednesday.AddHours(15).AddMinutes(9));
        late.RoundStart();
        late.RoundEnd();
        Assert.Equal(Wednesday.AddHours(7).AddMinutes(15), late.TimeIn);
        Assert.Equal(Wednesday.AddHours(15).AddMinutes(15), late.TimeOut);
    }

    [Fact]
    public void A_card_that_rounds_to_nothing_is_marked_deleted()
    {
        // The card is made with in at 7:01 and out at 7:05, and then the in punch is moved to
        // 7:03.
        var card = Card(new employee(), Wednesday.AddHours(7).AddMinutes(1), Wednesday.AddHours(7).AddMinutes(5));
        card.TimeIn = Wednesday.AddHours(7).AddMinutes(3);

        // The 7:05 out punch rounds down to 7:00, which is not after the 7:03 in punch, so the
        // card has no time left.
        Assert.False(card.RoundEnd());
        Assert.True(card.IsDeleted);
    }

    [Fact]
    public void Overtime_starts_after_eight_hours_and_double_time_after_twelve()
    {
        // Trace: 5:00 to 18:00 is 13 hours. Regular time runs to 13:00, overtime from 13:00 to
        // 17:00, and the last hour is double.
        var card = Card(new employee { Department = "SHOP" }, Wednesday.AddHours(5), Wednesday.AddHours(18));

        card.DoCalculation();

        Assert.Equal(Wednesday.AddHours(13), card.OtTimeIn);
        Assert.Equal(Wednesday.AddHours(17), card.DtTimeIn);
        Assert.Equal((8m, 4m, 1m), (card.Hours, card.OtHours, card.DtHours));
    }

    [Fact]
    public void Field_double_time_starts_at_ten_hours_and_hours_before_this_card_count_toward_overtime()
    {
        var card = Card(new employee { Department = "FIELD" }, Wednesday.AddHours(12), Wednesday.AddHours(18));

        // The 6 earlier hours leave only 2 regular hours on this card, then 2 hours of overtime up
        // to 10 hours, then 2 hours double.
        card.DoCalculation(previousMinutes: 6 * 60);

        Assert.Equal((2m, 2m, 2m), (card.Hours, card.OtHours, card.DtHours));
    }

    [Fact]
    public void Saturday_is_overtime_from_the_start_and_double_after_eight_hours()
    {
        var saturday = new DateTime(2026, 3, 7);
        // 6:00 to 16:00 on a Saturday: the first 8 hours are overtime and the last 2 are double.
        var card = Card(new employee { Department = "SHOP" }, saturday.AddHours(6), saturday.AddHours(16));

        card.DoCalculation();

        Assert.Equal((0m, 8m, 2m), (card.Hours, card.OtHours, card.DtHours));
    }

    [Fact]
    public void Double_time_starts_after_the_lunch_like_overtime()
    {
        var card = Card(new employee { Department = "SHOP" }, Wednesday.AddHours(5), Wednesday.AddHours(18).AddMinutes(30));
        // With 13.5 hours and a half-hour lunch, the 12-hour double-time mark moves 30 minutes
        // later, to 17:30.
        card.Lunch = 0.5m;

        card.DoCalculation();

        Assert.Equal(Wednesday.AddHours(17).AddMinutes(30), card.DtTimeIn);
        Assert.Equal((8m, 4m, 1m), (card.AdjustedHours, card.OtHours, card.DtHours));
    }

    /// <summary>
    /// Has no out punch; the hours come from TicketHours, starting at 7:00.
    /// </summary>
    static timecard AutoTicket(DateTime day, decimal hours) => new()
    {
        Department = "SHOP", Ticket = true, HoursType = HoursType.AUTO, TicketHours = hours, TimeIn = day.AddHours(7),
    };

    [Fact]
    public void An_auto_ticket_splits_only_its_own_minutes_past_earlier_hours_and_sunday_is_all_double()
    {
        var late = AutoTicket(Wednesday, 4m);
        // The 10 earlier hours are already past 8, so the ticket's first 2 hours are overtime. Its
        // last 2 hours, past 12, are double.
        late.DoCalculation(previousMinutes: 10 * 60);
        Assert.Equal((0m, 2m, 2m), (late.Hours, late.OtHours, late.DtHours));

        // This date is a Sunday, so all 5 ticket hours are double.
        var sunday = AutoTicket(new DateTime(2026, 3, 8), 5m);
        sunday.DoCalculation();
        Assert.Equal((0m, 0m, 5m), (sunday.Hours, sunday.OtHours, sunday.DtHours));
    }

    [Fact]
    public void A_code_with_no_rate_of_its_own_pays_the_default_rate_plus_its_offset()
    {
        var (loc, emp) = ShopEmployee();
        // The default rate takes effect a week before the day asked about. WELD has no rate of its
        // own, so it pays 20 + 2.
        emp.DefaultRates.Add(new rate { ChangedOn = Wednesday.AddDays(-7), Rate = 20m });
        emp.Jobcodes.Add(new jobcode { Code = "WELD", RateOffset = 2m });

        Assert.Equal(22m, emp.Rate(loc, "WELD", Wednesday));
    }
}

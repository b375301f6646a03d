/*
 * Applies the static ClockPunchEdits rules to one clock-in stamped Wednesday March 4 at 7:02. A
 * manual punch may change its date within the week ending Saturday March 7, its time and its
 * action. A real-time punch accepts only a job change. A void records only the first user who
 * makes it.
 */
using Cards.Documents;
using Dorririo.UI.Components;

namespace DorriRio.Tests.Payroll;

/// <summary>Edits of a week's clock punches as the punch screens make them (ClockPunchEdits).</summary>
public class ClockPunchWeekTests
{
    /// <summary>
    /// The week end passed to SetDate; the week it closes runs from Sunday March 1 to Saturday
    /// March 7, so March 8 is refused.
    /// </summary>
    static readonly DateTime Saturday = new(2026, 3, 7);

    static ClockOperation Punch(bool manual) => new() { Manual = manual, TimeStamp = new DateTime(2026, 3, 4, 7, 2, 0), Action = ClockAction.CLOCKIN };

    [Fact]
    public void A_manual_punch_moves_only_within_its_week_and_keeps_its_time_of_day()
    {
        var op = Punch(manual: true);

        Assert.True(ClockPunchEdits.SetDate(op, new DateTime(2026, 3, 1), Saturday));
        Assert.False(ClockPunchEdits.SetDate(op, new DateTime(2026, 3, 8), Saturday));
        // SetTime keeps the date set just above, so the stamp becomes March 1 at 6:30.
        Assert.True(ClockPunchEdits.SetTime(op, new TimeSpan(6, 30, 0)));
        Assert.Equal(new DateTime(2026, 3, 1, 6, 30, 0), op.TimeStamp);
        Assert.True(ClockPunchEdits.SetAction(op, ClockAction.CLOCKOUT));
    }

    [Fact]
    public void A_realtime_punch_keeps_its_time_and_action_and_a_void_keeps_the_first_deleter()
    {
        var op = Punch(manual: false);

        Assert.False(ClockPunchEdits.SetTime(op, new TimeSpan(6, 0, 0)));
        Assert.False(ClockPunchEdits.SetDate(op, new DateTime(2026, 3, 3), Saturday));
        Assert.False(ClockPunchEdits.SetAction(op, ClockAction.CLOCKOUT));
        Assert.True(ClockPunchEdits.SetJob(op, "2601"));
        Assert.Equal((new DateTime(2026, 3, 4, 7, 2, 0), ClockAction.CLOCKIN), (op.TimeStamp, op.Action));

        Assert.True(ClockPunchEdits.TryVoid(op, "ann@example.com"));
        // A second void by another user is refused, and DeletedBy keeps the first user.
        Assert.False(ClockPunchEdits.TryVoid(op, "bob@example.com"));
        Assert.Equal((true, "ann@example.com"), (op.Void, op.DeletedBy));
    }
}

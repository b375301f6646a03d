/*
 * Builds a daily timesheet summary from timecards by totaling their per-day hours into one row per
 * rate and hours type. Build skips null and deleted cards and rounds each card's rate to two
 * places. It then hands each of the five hour categories to Add, which accumulates seven day
 * buckets in one dictionary keyed by (rate, type). The filled buckets become rows ordered by rate
 * and then by REG, OT, DT, VAC, HOL.
 */
namespace Cards.Documents.Payroll;

/// <summary>
///     One row of a daily timesheet summary: an hours type + pay rate, with
///     hours totaled for each day of the work week (Sunday through Saturday).
/// </summary>
public sealed class DailyTimeSheetRow
{
    public decimal Rate { get; init; }
    public string HoursType { get; init; } = DailyTimeSheetSummary.Reg;

    public decimal Sunday { get; init; }
    public decimal Monday { get; init; }
    public decimal Tuesday { get; init; }
    public decimal Wednesday { get; init; }
    public decimal Thursday { get; init; }
    public decimal Friday { get; init; }
    public decimal Saturday { get; init; }

    /// <summary>
    /// Computed from the seven day values on each read, not stored.
    /// </summary>
    public decimal Total => Sunday + Monday + Tuesday + Wednesday + Thursday + Friday + Saturday;
}

public static class DailyTimeSheetSummary
{
    public const string Reg = "REG";
    public const string Ot = "OT";
    public const string Dt = "DT";
    public const string Vac = "VAC";
    public const string Hol = "HOL";

    /// <summary>
    ///     Sort order for Hours Type within the same Rate bucket (REG, OT, DT,
    ///     VAC, HOL).
    /// </summary>
    private static readonly string[] TypeOrder = { Reg, Ot, Dt, Vac, Hol };

    public static IReadOnlyList<DailyTimeSheetRow> Build(IEnumerable<ITimecard> cards)
    {
        // Null input gives an empty list instead of an exception.
        if (cards == null)
        {
            return Array.Empty<DailyTimeSheetRow>();
        }

        var totals = new Dictionary<(decimal Rate, string HoursType), decimal[]>();

        foreach (var card in cards)
        {
            if (card == null || card.IsDeleted)
            {
                continue;
            }

            // The rounded rate is part of the bucket key, so cards whose rates round to the same
            // value share rows.
            var rate = Calteto.Tools.MathExt.RoundTo(card.Rate, 2);

            Add(totals, rate, Reg,
                card.SundayHours, card.MondayHours, card.TuesdayHours,
                card.WednesdayHours, card.ThursdayHours, card.FridayHours, card.SaturdayHours);
            Add(totals, rate, Ot,
                card.SundayOtHours, card.MondayOtHours, card.TuesdayOtHours,
                card.WednesdayOtHours, card.ThursdayOtHours, card.FridayOtHours, card.SaturdayOtHours);
            Add(totals, rate, Dt,
                card.SundayDtHours, card.MondayDtHours, card.TuesdayDtHours,
                card.WednesdayDtHours, card.ThursdayDtHours, card.FridayDtHours, card.SaturdayDtHours);
            Add(totals, rate, Vac,
                card.SundayVac, card.MondayVac, card.TuesdayVac,
                card.WednesdayVac, card.ThursdayVac, card.FridayVac, card.SaturdayVac);
            Add(totals, rate, Hol,
                card.SundayHol, card.MondayHol, card.TuesdayHol,
                card.WednesdayHol, card.ThursdayHol, card.FridayHol, card.SaturdayHol);
        }

        // Rows whose seven buckets are all zero are dropped; this catches keys where hours
        // cancelled out, e.g. +4 and -4 on the same Monday from two cards.
        return totals
            .Where(pair => pair.Value.Any(hours => hours != 0))
            .OrderBy(pair => pair.Key.Rate)
            .ThenBy(pair => System.Array.IndexOf(TypeOrder, pair.Key.HoursType))
            .Select(pair => new DailyTimeSheetRow
            {
                Rate = pair.Key.Rate,
                HoursType = pair.Key.HoursType,
                Sunday = pair.Value[0],
                Monday = pair.Value[1],
                Tuesday = pair.Value[2],
                Wednesday = pair.Value[3],
                Thursday = pair.Value[4],
                Friday = pair.Value[5],
                Saturday = pair.Value[6]
            })
            .ToList();
    }

    private static void Add(
        Dictionary<(decimal Rate, string HoursType), decimal[]> totals,
        decimal rate,
        string hoursType,
        decimal sunday, decimal monday, decimal tuesday,
        decimal wednesday, decimal thursday, decimal friday, decimal saturday)
    {
        // A category with no hours on any day creates no key, so empty combinations never enter
        // the dictionary.
        if (sunday == 0 && monday == 0 && tuesday == 0 && wednesday == 0
            && thursday == 0 && friday == 0 && saturday == 0)
        {
            return;
        }

        var key = (rate, hoursType);
        // The array is created once per key and then changed in place, so later cards with the
        // same rate and type add into it; index 0 is Sunday through 6 for Saturday.
        if (!totals.TryGetValue(key, out var buckets))
        {
            buckets = new decimal[7];
            totals[key] = buckets;
        }

        buckets[0] += sunday;
        buckets[1] += monday;
        buckets[2] += tuesday;
        buckets[3] += wednesday;
        buckets[4] += thursday;
        buckets[5] += friday;
        buckets[6] += saturday;
    }
}

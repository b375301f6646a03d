/*
 * Helpers that build a DateRange from two optional dates and test whether a date falls inside one.
 */
namespace Cards.Documents;

public static class DateRangeEX
{
    public static DateRange? FromStartEnd(DateTime? start, DateTime? end)
    {
        if (!start.HasValue && !end.HasValue)
        {
            return null;
        }

        // The initializer assigns Start and End before Type, so the explicit Type replaces
        // whatever the setters inferred.
        return new DateRange
        {
            Start = start,
            End = end,
            Type = start.HasValue && end.HasValue ? DateRangeType.RANGE : start.HasValue ? DateRangeType.FROM : DateRangeType.TO
        };
    }

    public static bool NotEmpty(this DateRange? r) => r?.HasValue ?? false;

    /// <summary>
    /// The RANGE, FROM and TO bounds are inclusive and compare full date-times; only EXACT compares
    /// calendar days. A type that disagrees with the dates returns false.
    /// </summary>
    public static bool InRange(this DateRange? r, DateTime? date)
    {
        if (r is null || !r.HasValue || !date.HasValue)
        {
            return false;
        }

        if (r.IsRange)
        {
            return date >= r.Start && date <= r.End;
        }

        if (r.IsFrom)
        {
            return date >= r.Exact;
        }

        if (r.IsTo)
        {
            return date <= r.Exact;
        }
        
        if (r.IsExact)
        {
            return date.Value.Date == r.Exact!.Value.Date;
        }

        return false;
    }
}

/*
 * Keeps a date and a time of day as two DateTime values, which the implicit conversions merge into
 * one DateTime and split back; AddHours goes through them.
 */
using System;

namespace Calteto.Tools;

public struct DateAndTime
{
    private DateTime date;
    private DateTime time;

    public DateTime Date
    {
        get => date;
        set => date = value;
    }

    public DateTime Time
    {
        get => time;
        set => time = value;
    }

    public DateAndTime AddHours(double hrs)
    {
        return (DateAndTime)((DateTime)this).AddHours(hrs);
    }

    public static implicit operator DateTime(DateAndTime d)
    {
        // Takes the day from date and the clock from time, losing sub-millisecond ticks.
        return new DateTime(
            d.date.Year, d.date.Month, d.date.Day,
            d.time.Hour, d.time.Minute, d.time.Second, d.time.Millisecond
        );
    }

    public static implicit operator DateAndTime(DateTime d)
    {
        return new DateAndTime
        {
            date = d,
            time = d
        };
    }
}

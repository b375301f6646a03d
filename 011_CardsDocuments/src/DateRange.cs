/*
 * Holds an optional start date, end date and DateRangeType, and keeps the three consistent for
 * bound views. The Start and End setters pass DateChanged to Set. DateChanged re-announces every
 * derived property and then lets UpdateType infer the type from which dates are present. SetMode
 * works the other way: it moves the single date into the slot the chosen type needs while
 * inference is off, then assigns Type itself. ToString and ValueString show text only when the
 * dates and the type agree.
 */
namespace Cards.Documents;

using System;
using Calteto.Documents;

public class DateRange : PropertyChangedBase
{
    private DateTime? _start;

    public DateTime? Start
    {
        get => _start;
        set => Set(ref _start, value, DateChanged);
    }

    /// <summary>
    /// Every derived flag, value and the display string depend on the dates, so all of them are
    /// re-announced before Type is inferred again.
    /// </summary>
    private void DateChanged(string? arg1, DateTime? arg2)
    {
        RaisePropertyChanged(nameof(HasBoth));
        RaisePropertyChanged(nameof(OnlyStart));
        RaisePropertyChanged(nameof(OnlyEnd));

        RaisePropertyChanged(nameof(IsRange));
        RaisePropertyChanged(nameof(IsFrom));
        RaisePropertyChanged(nameof(IsTo));
        RaisePropertyChanged(nameof(IsExact));

        RaisePropertyChanged(nameof(From));
        RaisePropertyChanged(nameof(To));
        RaisePropertyChanged(nameof(Exact));
        RaisePropertyChanged(nameof(ValueString));

        UpdateType();
    }

    /// <summary>
    /// Two dates make RANGE and no dates clear Type. A single date keeps FROM or TO only if it
    /// already sits in the matching slot; otherwise it becomes EXACT. Example: Type RANGE with both
    /// dates, then End set to null leaves only Start; IsFrom is false, so Type becomes EXACT.
    /// </summary>
    private void UpdateType()
    {
        if (_suppressTypeUpdate)
        {
            return;
        }

        if (HasBoth)
        {
            Type = DateRangeType.RANGE;
            return;
        }

        if (!HasValue)
        {
            Type = null;
            return;
        }

        if (HasValue && !IsFrom && !IsTo)
        {
            Type = DateRangeType.EXACT;
        }
    }

    private DateTime? _end;

    public DateTime? End
    {
        get => _end;
        set => Set(ref _end, value, DateChanged);
    }

    private DateRangeType? _type;

    /// <summary>
    /// True only inside SetMode, so its intermediate date moves do not infer a Type.
    /// </summary>
    private bool _suppressTypeUpdate;

    public DateRangeType? Type
    {
        get => _type;
        set => Set(ref _type, value, TypeChanged);
    }

    /// <summary>
    /// FROM and EXACT gather the date into Start, and TO gathers it into End. The date is captured
    /// before the other slot is cleared, so it survives the move; with both dates set, FROM and
    /// EXACT keep Start and TO keeps End. RANGE has no case, so its dates are left alone. Example:
    /// Start 1 Mar, End 5 Mar, SetMode(TO) clears Start, keeps End 5 Mar and sets Type to TO.
    /// </summary>
    public void SetMode(DateRangeType type)
    {
        _suppressTypeUpdate = true;
        try
        {
            switch (type)
            {
                case DateRangeType.FROM:
                {
                    var date = Start ?? End;
                    if (End.HasValue)
                    {
                        End = null;
                    }

                    if (Start != date)
                    {
                        Start = date;
                    }

                    break;
                }

                case DateRangeType.TO:
                {
                    var date = End ?? Start;
                    if (Start.HasValue)
                    {
                        Start = null;
                    }

                    if (End != date)
                    {
                        End = date;
                    }

                    break;
                }

                case DateRangeType.EXACT:
                {
                    var date = Start ?? End;
                    if (End.HasValue)
                    {
                        End = null;
                    }

                    if (Start != date)
                    {
                        Start = date;
                    }

                    break;
                }
            }
        }
        finally
        {
            // Reset even if a setter throws; otherwise later date edits would never update Type.
            _suppressTypeUpdate = false;
        }

        Type = type;
    }

    private void TypeChanged(string? arg1, DateRangeType? arg2)
    {
        RaisePropertyChanged(nameof(IsRange));
        RaisePropertyChanged(nameof(IsFrom));
        RaisePropertyChanged(nameof(IsTo));
        RaisePropertyChanged(nameof(IsExact));
        RaisePropertyChanged(nameof(ValueString));
    }


    public bool HasBoth => Start.HasValue && End.HasValue;
    public bool HasValue => Start.HasValue || End.HasValue;
    public bool OnlyStart => Start.HasValue && !End.HasValue;
    public bool OnlyEnd => End.HasValue && !Start.HasValue;


    /// <summary>
    /// Each flag needs both the type and a matching set of dates, so a type left over from earlier
    /// dates reads false until the dates agree.
    /// </summary>
    public bool IsRange => Type == DateRangeType.RANGE && HasBoth;
    public bool IsFrom => Type == DateRangeType.FROM && OnlyStart;
    public bool IsTo => Type == DateRangeType.TO && OnlyEnd;

    public bool IsExact => Type == DateRangeType.EXACT && (OnlyStart || OnlyEnd);

    public DateTime? From => Start;

    public DateTime? To => End ?? Start;

    public DateTime? Exact => Start ?? End;

    /// <summary>
    /// The dates are cleared first and Type last, so the range ends empty whatever the intermediate
    /// inference set.
    /// </summary>
    public void Clear()
    {
        Start = null;
        End = null;
        Type = null;
    }

    /// <summary>
    /// Null dates stay null, and each shifted date goes through its setter, so notification and
    /// type inference run as for any edit.
    /// </summary>
    public void ShiftDates(double days)
    {
        Start = Start?.AddDays(days);
        End = End?.AddDays(days);
    }

    /// <summary>
    /// Two dates print as a range whatever Type holds. A single date prints with the type name for
    /// FROM or TO, or alone for EXACT, and is empty for a null or RANGE type. Dates use the current
    /// culture's short date format.
    /// </summary>
    public override string ToString()
    {
        if (HasBoth)
        {
            return $"{Start:d} to {End:d}";
        }

        if (!HasValue)
        {
            return "";
        }

        if (HasValue && (Type == DateRangeType.FROM || Type == DateRangeType.TO))
        {
            return $"{Type}: {Start ?? End:d}";
        }

        if (OnlyStart && Type == DateRangeType.EXACT)
        {
            return $"{Start:d}";
        }

        if (OnlyEnd && Type == DateRangeType.EXACT)
        {
            return $"{End:d}";
        }

        return "";
    }

    public string ValueString => ToString();
}

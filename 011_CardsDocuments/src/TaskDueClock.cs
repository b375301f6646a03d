using System;
using System.Globalization;
using System.Linq;

namespace Cards.Documents;

/// <summary>
/// The zone half of the due-date rule: conversion of stored due values between the home
/// zone, the viewer zone and UTC, parsing of pasted due stamps and due-date windows.
/// </summary>
public static class TaskDueClock
{
    /// <summary>The home zone.</summary>
    public const string HomeId = "America/Los_Angeles";

    /// <summary>
    /// Resolved once at type load; if the home zone is missing, FindHome throws and the whole class
    /// becomes unusable.
    /// </summary>
    public static TimeZoneInfo Home { get; } = FindHome();

    /// <summary>
    /// The zone of the person viewing. Defaults to the machine's own zone.
    /// </summary>
    public static TimeZoneInfo Viewer { get; private set; } = TimeZoneInfo.Local;

    public static bool TryUseViewer(string timeZoneId, out string error)
    {
        if (!TryFindZone(timeZoneId, out var zone)) { error = UnknownZoneMessage(timeZoneId); return false; }
        Viewer = zone;
        error = null;
        return true;
    }

    public static bool TryResolveZone(string timeZoneId, out TimeZoneInfo zone, out string error)
    {
        // An empty id means the home zone, not an error.
        if (string.IsNullOrWhiteSpace(timeZoneId)) { zone = Home; error = null; return true; }
        if (!TryFindZone(timeZoneId, out zone)) { error = UnknownZoneMessage(timeZoneId); return false; }
        error = null;
        return true;
    }

    public static string UnknownZoneMessage(string timeZoneId)
        => $"Unknown time zone '{timeZoneId?.Trim()}'. Use an IANA id such as America/Denver, or a Windows id such as Pacific Standard Time.";

    /* -------------------------------------------------------------------- conversion */

    /// <summary>
    /// The UTC instant of a stored value: a Utc value is returned as is, a Local value is
    /// converted to universal time, and an Unspecified value is read as a home-zone wall.
    /// </summary>
    public static DateTime ToUtcInstant(DateTime stored)
    {
        if (stored.Kind == DateTimeKind.Utc) return stored;
        // ToUniversalTime already yields a Utc kind; SpecifyKind keeps the result's kind fixed as
        // Utc.
        if (stored.Kind == DateTimeKind.Local) return DateTime.SpecifyKind(stored.ToUniversalTime(), DateTimeKind.Utc);
        // Unspecified values are taken as home-zone wall time, so a date-only stamp read this way
        // sits at home midnight.
        return WallToUtc(stored, Home);
    }

    /// <summary>The calendar day of a stored value: its own date when date-only, else the
    /// date of its instant in <paramref name="zone"/>.</summary>
    public static DateTime CalendarDay(DateTime stored, bool dueTimeSet, TimeZoneInfo zone)
        => dueTimeSet ? TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(ToUtcInstant(stored), DateTimeKind.Utc), zone).Date : stored.Date;

    /// <summary>
    /// Map one stored <c>DateDue</c> onto the viewer's wall clock. Date-only keeps its bare
    /// date; a value with a time is converted through its UTC instant.
    /// </summary>
    public static DateTime ToViewer(DateTime stored, bool dueTimeSet, TimeZoneInfo viewer)
    {
        // Date-only values are never shifted across zones, or a due day would move for viewers
        // west or east of home.
        if (!dueTimeSet) return DateTime.SpecifyKind(stored, DateTimeKind.Unspecified);
        if (stored.Kind == DateTimeKind.Utc)
            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(stored, DateTimeKind.Utc), viewer), DateTimeKind.Unspecified);
        return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(ToUtcInstant(stored), DateTimeKind.Utc), viewer), DateTimeKind.Unspecified);
    }

    /// <summary>
    /// Map one viewer wall value to the stored value: date-only stays an unstamped wall,
    /// a value with a time becomes its UTC instant.
    /// </summary>
    public static DateTime FromViewer(DateTime viewerWall, bool dueTimeSet, TimeZoneInfo viewer)
    {
        var wall = DateTime.SpecifyKind(viewerWall, DateTimeKind.Unspecified);
        // Date-only stays a bare wall date; only timed values become UTC instants.
        if (!dueTimeSet) return wall;
        return WallToUtc(wall, viewer);
    }

    /// <summary>
    /// Write a viewer wall value to the task. Null clears it; an unchanged value is left alone
    /// unless a different flag is asked for.
    /// </summary>
    public static void WriteViewer(TaskItem task, DateTime? viewerWall, bool? dueTimeSet)
    {
        if (viewerWall == null) { TaskDue.Clear(task); return; }
        var viewer = Viewer;
        // Compares in the viewer's wall clock so an unchanged edit made in another zone is not
        // seen as a change.
        var current = task.DateDue == null ? (DateTime?)null : ToViewer(task.DateDue.Value, task.DueTimeSet, viewer);
        var flag = dueTimeSet ?? TaskDue.KeepOrMarkTime(current, task.DueTimeSet, viewerWall.Value);
        // An unchanged value with no flag requested writes nothing, so DueTimeSetFor keeps its old
        // value.
        if (current == viewerWall.Value && dueTimeSet == null) return;
        if (current == viewerWall.Value && flag == task.DueTimeSet) return;
        TaskDue.Write(task, FromViewer(viewerWall.Value, flag, viewer), flag);
    }

    /// <summary>
    /// Is a stored deadline overdue at <paramref name="now"/>? Date-only compares the viewer's
    /// day with the stored day; a value with a time compares instants.
    /// </summary>
    public static bool IsOverdueStored(DateTime? stored, bool dueTimeSet, DateTime now, TimeZoneInfo viewer)
    {
        if (stored == null) return false;
        // Date-only is late only once the viewer's date is past the stored date: due the 5th is
        // overdue from the 6th.
        if (!dueTimeSet) return ObserverDate(now, viewer) > stored.Value.Date;
        var due = ToUtcInstant(stored.Value);
        // The stored kind picks the zone for a zone-less now, so an Unspecified now is read in the
        // zone the deadline was written for.
        return ObserverInstant(now, viewer, stored.Value.Kind) > due;
    }

    /// <summary>
    /// Overdue for a value already on the viewer's wall clock. Date-only compares wall day to
    /// wall day; a value with a time is mapped through the viewer zone and compared as an instant.
    /// </summary>
    public static bool IsOverdueWall(DateTime? viewerWall, bool dueTimeSet, DateTime now, TimeZoneInfo viewer)
    {
        if (viewerWall == null) return false;
        if (!dueTimeSet) return ObserverDate(now, viewer) > viewerWall.Value.Date;
        var dueInstant = WallToUtc(viewerWall.Value, viewer);
        // An Unspecified now is read as viewer wall time, matching viewerWall.
        var nowInstant = now.Kind switch
        {
            DateTimeKind.Utc => DateTime.SpecifyKind(now, DateTimeKind.Utc),
            DateTimeKind.Local => DateTime.SpecifyKind(now.ToUniversalTime(), DateTimeKind.Utc),
            _ => WallToUtc(now, viewer),
        };
        return nowInstant > dueInstant;
    }

    /// <summary>
    /// The viewer's day for <paramref name="now"/>: a Utc or Local value is converted into the
    /// viewer zone, an Unspecified value keeps its own date.
    /// </summary>
    public static DateTime ObserverDate(DateTime now, TimeZoneInfo viewer)
    {
        if (now.Kind == DateTimeKind.Utc)
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(now, DateTimeKind.Utc), viewer).Date;
        if (now.Kind == DateTimeKind.Local)
            return TimeZoneInfo.ConvertTime(now, TimeZoneInfo.Local, viewer).Date;
        // An Unspecified now is taken as already being on the viewer's clock.
        return now.Date;
    }

    /* -------------------------------------------------------------------- paste parsing */

    /// <summary>
    /// Read one pasted due stamp into the stored shape.
    /// <list type="bullet">
    /// <item>With an explicit offset, a value with a time is stored as its UTC instant and a
    /// date-only value as the wall at that offset.</item>
    /// <item>Without an offset, the value is read as a wall in the zone named by
    /// <paramref name="timeZoneId"/> (the home zone when empty); a value with a time is
    /// converted to UTC.</item>
    /// </list>
    /// Without an explicit <paramref name="dueTimeSet"/> the flag comes from the text.
    /// </summary>
    /// <returns>False on failure with <paramref name="error"/> naming what the user typed.</returns>
    public static bool TryParseDue(string text, string timeZoneId, bool? dueTimeSet,
        out DateTime stored, out bool timeSet, out string error)
    {
        stored = default; timeSet = false;
        if (string.IsNullOrWhiteSpace(text)) { error = "dateDue is empty."; return false; }
        if (!TryResolveZone(timeZoneId, out var zone, out error)) return false;

        var stamp = text.Trim();
        // The offset check comes before wall parsing so "...-07:00" is not read in the named zone.
        if (HasExplicitOffset(stamp))
        {
            if (!TryReadOffset(stamp, out var offset))
            { error = $"Cannot read dateDue '{stamp}'."; return false; }
            var wallAtOffset = DateTime.SpecifyKind(offset.DateTime, DateTimeKind.Unspecified);
            var portable = DateTime.SpecifyKind(offset.UtcDateTime, DateTimeKind.Utc);
            // Time detection uses the wall at the offset, since its UTC form could show a
            // non-midnight time for a date-only stamp.
            timeSet = dueTimeSet ?? TaskDue.TimeWasGiven(stamp, wallAtOffset);
            // A timed stamp stores a UTC instant; a date-only one stores the date as written,
            // ignoring the offset.
            stored = timeSet ? portable : wallAtOffset;
            error = null;
            return true;
        }

        if (!TryReadWall(stamp, out var wall))
        { error = $"Cannot read dateDue '{stamp}'."; return false; }
        wall = DateTime.SpecifyKind(wall, DateTimeKind.Unspecified);

        timeSet = dueTimeSet ?? TaskDue.TimeWasGiven(stamp, wall);
        if (!timeSet) { stored = wall; error = null; return true; }

        // A time that falls in a spring-forward gap is rejected here instead of being nudged by
        // WallToUtc, so the user sees the error.
        if (zone.IsInvalidTime(wall))
        { error = $"'{stamp}' is not a valid local time in {zone.Id}."; return false; }
        stored = WallToUtc(wall, zone);
        error = null;
        return true;
    }

    /// <summary>
    /// Resolve a filter window. <paramref name="exact"/> gives both bounds; otherwise
    /// <paramref name="from"/> and <paramref name="to"/> are inclusive day bounds. An explicit
    /// offset in a bound makes the window use that fixed offset, else the resolved zone.
    /// </summary>
    public static bool TryReadDueWindow(string from, string to, string exact, string timeZoneId,
        out DueDayWindow window, out TimeZoneInfo displayZone, out string error)
    {
        window = null; displayZone = null;
        // displayZone stays null when no id is given, so FormatIso then prints UTC; zone falls
        // back to home for membership.
        if (!string.IsNullOrWhiteSpace(timeZoneId) && !TryResolveZone(timeZoneId, out displayZone, out error)) return false;
        if (!TryResolveZone(timeZoneId, out var zone, out error)) return false;

        if (!string.IsNullOrWhiteSpace(exact))
        {
            if (!TryParseBound(exact, out var day, out var exactOffset, out error)) return false;
            // An explicit offset in the bound fixes the window to that offset instead of the
            // resolved zone.
            window = new DueDayWindow(day, day, exactOffset is { } o ? FixedOffset(o) : zone);
            return true;
        }

        DateTime? fromDay = null, toDay = null;
        TimeSpan? offset = null;
        if (!string.IsNullOrWhiteSpace(from))
        {
            if (!TryParseBound(from, out var d, out var o, out error)) return false;
            fromDay = d; offset = o;
        }
        if (!string.IsNullOrWhiteSpace(to))
        {
            if (!TryParseBound(to, out var d, out var o, out error)) return false;
            // The from bound's offset wins; the to bound's offset is used only when from had none.
            toDay = d; offset ??= o;
        }
        // With no bounds, success returns a null window, which means no filter.
        if (fromDay == null && toDay == null) { error = null; return true; }

        window = new DueDayWindow(fromDay, toDay, offset is { } fo ? FixedOffset(fo) : zone);
        error = null;
        return true;
    }

    /// <summary>
    /// The value as ISO text: a value with a time prints its instant with
    /// <paramref name="displayZone"/>'s offset (UTC when none); date-only prints its calendar day.
    /// </summary>
    public static string FormatIso(DateTime? stored, bool dueTimeSet, TimeZoneInfo displayZone)
    {
        if (stored == null) return null;
        if (!dueTimeSet) return stored.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        var utc = DateTime.SpecifyKind(ToUtcInstant(stored.Value), DateTimeKind.Utc);
        // The offset is taken at the instant itself, so daylight and standard times print
        // different offsets in the same zone.
        var offset = (displayZone ?? TimeZoneInfo.Utc).GetUtcOffset(utc);
        var local = DateTime.SpecifyKind(utc + offset, DateTimeKind.Unspecified);
        return new DateTimeOffset(local, offset).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
    }

    public static DateTime WallToUtc(DateTime wall, TimeZoneInfo zone)
    {
        var local = DateTime.SpecifyKind(wall, DateTimeKind.Unspecified);
        if (zone.IsInvalidTime(local))
        {
            var nudged = local;
            // Moves a gap time forward by whole hours, at most four tries; for example 02:30 on
            // spring-forward day becomes 03:30.
            for (int n = 0; n < 4 && zone.IsInvalidTime(nudged); n++) nudged = nudged.AddHours(1);
            local = nudged;
        }
        if (zone.IsAmbiguousTime(local))
        {
            var offsets = zone.GetAmbiguousTimeOffsets(local);
            // For a repeated hour the largest offset gives the earlier instant; for example 01:30
            // at -7 or -8 becomes 08:30 UTC.
            var later = offsets[0];
            for (int i = 1; i < offsets.Length; i++) if (offsets[i] > later) later = offsets[i];
            return DateTime.SpecifyKind(local - later, DateTimeKind.Utc);
        }
        return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeToUtc(local, zone), DateTimeKind.Utc);
    }

    /// <summary>
    /// The UTC instant of an observation. A zone-less observation is read in the viewer zone
    /// when the stored value is Utc, else in the home zone.
    /// </summary>
    private static DateTime ObserverInstant(DateTime now, TimeZoneInfo viewer, DateTimeKind storedKind)
    {
        if (now.Kind == DateTimeKind.Utc) return DateTime.SpecifyKind(now, DateTimeKind.Utc);
        if (now.Kind == DateTimeKind.Local) return DateTime.SpecifyKind(now.ToUniversalTime(), DateTimeKind.Utc);
        // Utc-stored values were written from a viewer, while Unspecified ones are home walls, so
        // the now is read to match.
        var zone = storedKind == DateTimeKind.Utc ? viewer : Home;
        return WallToUtc(now, zone);
    }

    /// <summary>
    /// Finds a zone by its id, else by the id converted between Windows and IANA forms.
    /// Returns false rather than throwing so a wrong name becomes a message.
    /// </summary>
    private static bool TryFindZone(string timeZoneId, out TimeZoneInfo zone)
    {
        zone = null;
        if (string.IsNullOrWhiteSpace(timeZoneId)) return false;
        var want = timeZoneId.Trim();
        // Ids are tried as given, then converted Windows to IANA and IANA to Windows, so either
        // form works on any platform.
        if (TimeZoneInfo.TryFindSystemTimeZoneById(want, out zone)) return true;
        if (TimeZoneInfo.TryConvertWindowsIdToIanaId(want, out var iana)
            && TimeZoneInfo.TryFindSystemTimeZoneById(iana, out zone)) return true;
        if (TimeZoneInfo.TryConvertIanaIdToWindowsId(want, out var w)
            && TimeZoneInfo.TryFindSystemTimeZoneById(w, out zone)) return true;
        return false;
    }

    /// <summary>
    /// Resolves the home zone; throws when it cannot be found.
    /// </summary>
    private static TimeZoneInfo FindHome()
    {
        if (TryFindZone(HomeId, out var zone)) return zone;
        throw new TimeZoneNotFoundException($"Cannot resolve the home time zone {HomeId}.");
    }

    /// <summary>A constant-offset zone for display of an explicit ISO bound.</summary>
    private static TimeZoneInfo FixedOffset(TimeSpan offset)
    {
        var sign = offset < TimeSpan.Zero ? "-" : "+";
        // Id shaped like "UTC-07:00"; Duration drops the sign so the format string accepts
        // negative offsets.
        var id = "UTC" + sign + offset.Duration().ToString("hh\\:mm", CultureInfo.InvariantCulture);
        return TimeZoneInfo.CreateCustomTimeZone(id, offset, id, id);
    }

    /// <summary>An offset rides the value's time half: after the 'T', or after the last space.</summary>
    internal static bool HasExplicitOffset(string text)
    {
        var t = text.Trim();
        // A trailing Z marks UTC.
        if (t.EndsWith('Z') || t.EndsWith('z')) return true;
        var sep = t.LastIndexOf('T');
        // Without a 'T', the part after the last space is checked, so the dashes in a date-only
        // "2024-05-01" are not taken as an offset.
        if (sep < 0) sep = t.LastIndexOf(' ');
        if (sep < 0) return false;
        var tail = t[(sep + 1)..];
        return tail.IndexOf('+') >= 0 || tail.IndexOf('-') >= 0;
    }

    private static bool TryParseBound(string text, out DateTime day, out TimeSpan? offset, out string error)
    {
        day = default; offset = null;
        var t = text.Trim();
        if (HasExplicitOffset(t))
        {
            if (!TryReadOffset(t, out var o)) { error = $"Cannot read due date '{t}'."; return false; }
            // The bound's day is its date at its own offset, not at UTC.
            day = o.Date; offset = o.Offset; error = null;
            return true;
        }
        if (!TryReadWall(t, out var wall)) { error = $"Cannot read due date '{t}'."; return false; }
        day = wall.Date; error = null;
        return true;
    }

    private static bool TryReadOffset(string text, out DateTimeOffset value)
        => DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value)
        || DateTimeOffset.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.RoundtripKind, out value);

    private static bool TryReadWall(string text, out DateTime value)
        => DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value)
        || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out value);
}

/// <summary>
/// An inclusive day window with zone-aware membership. <c>Superset()</c> builds a wider
/// date range (one day before, two days after) for querying; callers re-filter with
/// <c>Includes</c>.
/// </summary>
public sealed class DueDayWindow
{
    public DueDayWindow(DateTime? fromDay, DateTime? toDay, TimeZoneInfo zone)
    {
        FromDay = fromDay?.Date;
        ToDay = toDay?.Date;
        Zone = zone;
    }

    public DateTime? FromDay { get; }
    public DateTime? ToDay { get; }
    public TimeZoneInfo Zone { get; }

    public bool Includes(DateTime? stored, bool dueTimeSet)
    {
        if (stored == null) return false;
        var day = TaskDueClock.CalendarDay(stored.Value, dueTimeSet, Zone);
        if (FromDay != null && day < FromDay.Value) return false;
        if (ToDay != null && day > ToDay.Value) return false;
        return true;
    }

    /// <summary>
    /// The range is widened because a timed value stored as UTC can land on a neighbouring day in
    /// the window's zone; Includes then trims the extra.
    /// </summary>
    public DateRange Superset()
        => DateRangeEX.FromStartEnd(FromDay?.AddDays(-1), ToDay?.AddDays(2));
}

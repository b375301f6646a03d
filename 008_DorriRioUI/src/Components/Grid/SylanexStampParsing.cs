using System.Globalization;
using System.Text.RegularExpressions;

namespace Dorririo.UI.Components.Grid;

/// <summary>
/// Pure date and time parsing for stamp cells: dates in month/day/year form,
/// and times in military, standard, or decimal-hour form.
/// </summary>
public static partial class SylanexStampParsing
{
    public const string InvalidDateMessage = "Invalid date";

    public const string InvalidTimeMessage = "Invalid time";

    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>A date as MM/dd/yyyy, M/d/yyyy, or any invariant or current-culture date; false when unparseable.</summary>
    public static bool TryParseDate(string? text, out DateTime date)
    {
        date = default;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var source = text.Trim();
        // Exact month/day/year forms are tried first, so 03/04/2025 reads as March 4 even where
        // the current culture is day-first.
        return DateTime.TryParseExact(source, "MM/dd/yyyy", Invariant, DateTimeStyles.None, out date)
            || DateTime.TryParseExact(source, "M/d/yyyy", Invariant, DateTimeStyles.None, out date)
            || DateTime.TryParse(source, Invariant, DateTimeStyles.AllowWhiteSpaces, out date)
            || DateTime.TryParse(source, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out date);
    }

    /// <summary>
    /// A time as three or four military digits, h:mm, or h.ff (hundredths of an
    /// hour), the last two 24-hour or with am/pm.
    /// 800 -> 08:00, 1:30pm -> 13:30, 10.50pm -> 22:30.
    /// </summary>
    public static bool TryParseTime(string? text, out TimeSpan time)
    {
        time = default;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var source = text.Trim();
        // Military form is tried first, so 1230 is 12:30 and not read as a clock time.
        if (MilitaryTime().IsMatch(source) && TryParseMilitary(source, out time))
        {
            return true;
        }

        if (StandardTime().IsMatch(source) && TryParseStandard(source, out time))
        {
            return true;
        }

        if (DecimalTime().IsMatch(source) && TryParseDecimal(source, out time))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Military time: the last two digits are the minute (0–59), the digits
    /// before them the hour (0–23). When only three digits are given, the first is the hour.
    ///
    /// 1205 -> 12:05, 0415 -> 04:15, 800 -> 08:00.
    /// </summary>
    private static bool TryParseMilitary(string text, out TimeSpan time)
    {
        time = default;
        var normalized = text.Trim();
        var length = normalized.Length;
        if (length < 3 || length > 4)
        {
            return false;
        }

        // Three digits take one hour digit: 930 is 09:30; four take two: 2359 is 23:59.
        var hourDigits = length == 3 ? normalized[..1] : normalized[..2];
        var minute = normalized[^2..];

        if (!int.TryParse(hourDigits, NumberStyles.None, Invariant, out var hour)
            || !int.TryParse(minute, NumberStyles.None, Invariant, out var minutes))
        {
            return false;
        }

        // 2460 or 975 fail here rather than rolling into the next hour.
        if (hour is < 0 or > 23 || minutes is < 0 or > 59)
        {
            return false;
        }

        time = new TimeSpan(hour, minutes, 0);
        return true;
    }

    private static bool TryParseStandard(string text, out TimeSpan time)
    {
        time = default;
        // The hour is only the digits directly before the colon; the match above already proved
        // the whole text's shape.
        var hourMatch = Regex.Match(text, @"((1[0-9]|2[0-3])|(0?[1-9]))[\s]*(?=:)", RegexOptions.CultureInvariant);
        var minuteMatch = Regex.Match(text, @"(?<=:)[\s]*([0-5][0-9])", RegexOptions.CultureInvariant);
        var clockMatch = Regex.Match(text, "[aApP][mM]?", RegexOptions.CultureInvariant);

        if (!hourMatch.Success)
        {
            return false;
        }

        var hour = ParseHour(hourMatch.Value);
        var minute = minuteMatch.Success ? ParseMinute(minuteMatch.Value) : 0;
        // Without am/pm, hours 12 to 23 count as pm so 12:15 stays noon and 14:00 stays 14:00.
        var pm = IsPm(hour, clockMatch.Value);

        return TryBuildTime(hour, minute, pm, out time);
    }

    private static bool TryParseDecimal(string text, out TimeSpan time)
    {
        time = default;
        var hourMatch = Regex.Match(text, @"((1[0-9]|2[0-3])|(0?[1-9]))[\s]*(?=\.)", RegexOptions.CultureInvariant);
        var fractionMatch = Regex.Match(text, @"(?<=\.)([0-9]?[0-9])", RegexOptions.CultureInvariant);
        var clockMatch = Regex.Match(text, "[aApP][mM]?", RegexOptions.CultureInvariant);

        if (!hourMatch.Success)
        {
            return false;
        }

        var hour = ParseHour(hourMatch.Value);
        var fraction = fractionMatch.Success ? ParseDecimalMinute(fractionMatch.Value) : 0;
        var pm = IsPm(hour, clockMatch.Value);

        return TryBuildTime(hour, fraction, pm, out time);
    }

    /// <summary>
    /// Callers pass only regex-matched digits, so Parse cannot meet a non-number here.
    /// </summary>
    private static int ParseHour(string hour) => int.Parse(hour.Trim(), Invariant);

    private static int ParseMinute(string minute)
    {
        if (string.IsNullOrEmpty(minute))
        {
            return 0;
        }

        // A single digit is a tens digit: 3 means 30, not 3.
        if (minute.Length == 1)
        {
            minute += "0";
        }

        return int.Parse(minute, Invariant);
    }

    /// <summary>
    /// The digits after the period are hundredths of an hour (a single digit
    /// is tenths), converted to whole minutes.
    /// </summary>
    private static int ParseDecimalMinute(string minute) => ParseMinute(minute) * 3 / 5;

    private static bool IsPm(int hour, string? ampm)
    {
        if (string.IsNullOrEmpty(ampm))
        {
            return hour >= 12;
        }

        return Regex.IsMatch(ampm, "[pP]", RegexOptions.CultureInvariant);
    }

    private static bool TryBuildTime(int hour, int minute, bool pm, out TimeSpan time)
    {
        time = default;
        try
        {
            // An explicit pm adds 12 only to 1 to 11: 1:30pm is 13:30, 13:30pm stays 13:30.
            var adjusted = pm && hour < 12 ? hour + 12 : hour;
            // 12 with am is midnight, 00:xx; 12 with no suffix is treated as pm above, so it stays
            // noon.
            if (hour == 12 && !pm)
            {
                adjusted = 0;
            }

            // 0 with am cannot reach this since hour patterns start at 1, but minutes from input
            // are rechecked here.
            if (adjusted is < 0 or > 23 || minute is < 0 or > 59)
            {
                return false;
            }

            time = new TimeSpan(adjusted, minute, 0);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Minutes are optional after the colon, so 3: parses as 03:00; one minute digit is not
    /// accepted here.
    /// </summary>
    [GeneratedRegex(@"^\s*((1[0-9]|2[0-3])|(0?[1-9]))[\s]*:[\s]*([0-5][0-9])?\s*([aApP][mM]?)?\s*$", RegexOptions.CultureInvariant)]
    private static partial Regex StandardTime();

    /// <summary>
    /// One or two digits after the period, or none: 10. is 10:00.
    /// </summary>
    [GeneratedRegex(@"^\s*((1[0-9]|2[0-3])|(0?[1-9]))[\s]*\.([0-9]?[0-9])?\s*([aApP][mM]?)?\s*$", RegexOptions.CultureInvariant)]
    private static partial Regex DecimalTime();

    [GeneratedRegex(@"^\s*(\d{3,4})\s*$", RegexOptions.CultureInvariant)]
    private static partial Regex MilitaryTime();
}
